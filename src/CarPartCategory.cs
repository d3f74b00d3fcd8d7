/*
 * Tags its GameObject with one part category, readable and writable through Category.
 */
using UnityEngine;

public class CarPartCategory : MonoBehaviour 
{
    public CarDB.PART_CATEGORY _category;
    public CarDB.PART_CATEGORY Category
    {
        get { return _category; }
        set { _category = value; }    
    }
}
