using UnityEngine;

// An oncoming traffic car; how it comes at the player decides which way the player must swerve.
public class TaxiCarController : MonoBehaviour
{
    public enum COLLISION_TYPE
    {
        T_BONE_PLAYER_CAR
    }
}
