/*
 * Director component that adds nothing to the EB.Director.Component base.
 */
using UnityEngine;
using EB.Director;

public class Director : EB.Director.Component
{
}
