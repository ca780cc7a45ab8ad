/*
 * Holds the prefab chosen for spawning and places it at a given point through a SpawnPrefabCommand
 * recorded in NewCommandManager, so each spawn can be undone.
 */
using UnityEngine;

namespace LandaDex
{
    public class PrefabSpawnCommander : SingletonMonoBehaviour<PrefabSpawnCommander>
    {
        public GameObject prefabToSpawn;

        public void SpawnAtCommand(Vector3 targetPos)
        {
            NewCommandManager.instance.AddCommand(new SpawnPrefabCommand(prefabToSpawn,targetPos));
        }

        public void ChangePrefabToSpawn(GameObject targetPrefab)
        {
            prefabToSpawn = targetPrefab;
        }

    }


}
