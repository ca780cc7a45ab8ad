/*
 * Exposes the player object through Instance; SpawnPrefabCommand turns new objects toward it.
 */
using UnityEngine;

namespace LandaDex
{
    public class PlayerSingleton : SingletonMonoBehaviour<PlayerSingleton>
    {
        
    }
}
