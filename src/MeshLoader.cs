// Adds a product's safezone meshes (downloaded from the product service by ProductApi) under the product's
// safezone object, for products the service lists as having one.
using UnityEngine;

public class MeshLoader : Singleton<MeshLoader>
{
    public void LoadWantedMesh(string modelName, Transform parent)
    {
        ProductApi productApi = SingletonMonoBehaviour<ProductApi>.instance;
        if (productApi.safezoneCheked && !productApi.availableSafezones.ContainsValue(modelName))
        {
            return;
        }

        productApi.GetWantedSafeZone(modelName, parent);
    }
}
