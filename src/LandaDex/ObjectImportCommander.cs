/*
 * Prepares a freshly loaded model for the configurator by attaching the components that make it
 * priced, selectable, movable and rotatable. The loaded object gets ParkEquipment with data looked
 * up by its name. The layer0 object gets a SafeZone, a frozen gravity-free Rigidbody setup, a
 * disabled trigger BoxCollider and its mesh from MeshLoader. Existing components are kept, except
 * SafeZone, which is added on every call, and onComplete runs last.
 */
using System;
using UnityEngine;

namespace LandaDex
{
    public class ObjectImportCommander : SingletonMonoBehaviour<ObjectImportCommander>
    {
        public void AddComponentsToLayerNew(GameObject layer0, GameObject _loadedGameObject ,Action onComplete , bool shouldBeUnDoable)
        {
            // The local rotation of layer0 is zeroed while ParkEquipment is set up and restored
            // right after, before the layer0 components are added.
            Quaternion originalRotation = layer0.transform.localRotation;

            // Set the rotation to identity for adding components
            layer0.transform.localRotation = Quaternion.Euler(Vector3.zero);

            if (!_loadedGameObject.TryGetComponent(out ParkEquipment _))
            {
                ParkEquipment parkEquipment = _loadedGameObject.AddComponent<ParkEquipment>();
                
                // Integer Random.Range returns 800 to 1999, so after the 0.8 factor and truncation
                // the price lies between 640 and 1599; for example, 1000 becomes 800.
                int randomPrice = (int)(UnityEngine.Random.Range(800, 2000) * 0.8f);
                ProductData prod = AlvobexFilterApi.instance.GetProductData(_loadedGameObject.name);
                // With product data, the model also gets age, drop height, safety area and id, and
                // gotAllData is true; otherwise only code and price are filled.
                if (prod != null)
                {
                    parkEquipment.modelData = new ModelData
                    {
                        code = _loadedGameObject.name,
                        price = randomPrice,
                        age = prod.age,
                        drop_height = prod.drop_height,
                        security_area = prod.security_area,
                        id = prod.id
                    };
                    parkEquipment.gotAllData = true;
                }
                else
                {
                    parkEquipment.modelData = new ModelData
                    {
                        code = _loadedGameObject.name,
                        price = randomPrice,
                    };
                    parkEquipment.gotAllData = false;
                }

            }
            // Restore the original rotation after adding components
            layer0.transform.localRotation = originalRotation;

            layer0.AddComponent<SafeZone>();
            // layer0 must already carry a Rigidbody, since GetComponent is used here without a
            // check.
            layer0.GetComponent<Rigidbody>().useGravity = false;
            layer0.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;

            // The bit for the ConfiguratorObject layer goes into excludeLayers, so the trigger
            // ignores contacts with objects on that layer.
            int layerMask = 1 << LayerMask.NameToLayer("ConfiguratorObject");
            if (!layer0.TryGetComponent(out BoxCollider _))
            {
                BoxCollider boxCollider = layer0.AddComponent<BoxCollider>();
                boxCollider.isTrigger = true;
                boxCollider.excludeLayers = layerMask;
                boxCollider.enabled = false;
            }
            
            Singleton<MeshLoader>.instance.LoadWantedMesh(_loadedGameObject.name, layer0.transform);
            if (!layer0.TryGetComponent(out SelectableObject _))
            {
                SelectableObject selectableObject = layer0.AddComponent<SelectableObject>();
                selectableObject.onSelect = new();
                selectableObject.onDeselect = new();   
            }
            if (!layer0.TryGetComponent(out MoveableObject _))
            {
                MoveableObject moveableObject = layer0.AddComponent<MoveableObject>();
                moveableObject.onMovementStart = new();
                moveableObject.onMovementDone = new();
            }

            if (!layer0.TryGetComponent(out RotatableObject _))
            {
                RotatableObject rotatableObject = layer0.AddComponent<RotatableObject>();
                rotatableObject.onRotatingStart = new();
                rotatableObject.onRotatingDone = new();
            }
            if(onComplete != null)
                onComplete();
        }
         
    }
}
