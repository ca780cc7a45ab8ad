/*
 * When the configured key goes down, this wraps the assigned prefab in a SpawnPrefabCommand and
 * hands it to NewCommandManager.instance instead of instantiating it directly.
 */
using UnityEngine;

namespace LandaDex
{
    public class SpawnObjectCommandTest : MonoBehaviour
    {
        public GameObject prefabToSpawn;
        public KeyCode SpawnKey;

        void Update()
        {
            if (Input.GetKeyDown(SpawnKey))
            {
                SpawnObject();
            }
        }

        void SpawnObject()
        {

            NewCommandManager.instance.AddCommand(new SpawnPrefabCommand(prefabToSpawn));

        }
    }
}
