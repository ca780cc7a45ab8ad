/*
 * Instantiates a prefab at a position as an undoable step and turns it to face the player
 * horizontally; Undo destroys the instance and Redo only logs.
 */
using UnityEngine;

namespace LandaDex
{
    public class SpawnPrefabCommand : NewICommand
    {
        private GameObject objectToSpawn;
        private GameObject spawnedObject;
        private Vector3 targetPos;

        public SpawnPrefabCommand(GameObject toObjectToSpawn)
        {
            objectToSpawn = toObjectToSpawn;
            // Five units along world forward (+Z) from the main camera, whichever way the camera
            // faces.
            targetPos = Camera.main.transform.position + Vector3.forward * 5;
        }
        public SpawnPrefabCommand(GameObject toObjectToSpawn , Vector3 targetPos)
        {
            objectToSpawn = toObjectToSpawn;
            this.targetPos = targetPos;
        }
        public void Execute()
        {
            // Each call creates a new instance and overwrites spawnedObject, so Undo removes only
            // the latest one.
            spawnedObject = GameObject.Instantiate(objectToSpawn, targetPos, Quaternion.identity);
            LookAtPlayer();
        }

        public void Undo()
        {
            GameObject.Destroy(spawnedObject);
        }

        public void Redo()
        {
            Debug.Log(this.GetType().Name + " redo is not integrated");
        }

        private void LookAtPlayer()
        {
            // A PlayerSingleton must exist, since its Instance position is read.
            Vector3 dir = PlayerSingleton.Instance.transform.position - spawnedObject.transform.position;
            dir.y = 0; // keep only the horizontal direction
            spawnedObject.transform.rotation = Quaternion.LookRotation(dir , Vector3.up);
        }
    }
}
