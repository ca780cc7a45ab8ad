/*
 * Keeps track of loaded product models in a name-keyed map, where the first model stored under a
 * name stays, and in a list without repeats. ClearAllModels re-activates the download parent,
 * clears the product list buttons and empties only the map, leaving loadedModels unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProductManager : SingletonMonoBehaviour<ProductManager>
{
    #region Variables
    public Dictionary<string, GameObject> loadedModelSafezone = new Dictionary<string, GameObject>();
    public List<GameObject> loadedModels = new List<GameObject>();
    #endregion

    public void AddModelSafezone(string modelName, GameObject model)
    {
        loadedModelSafezone.TryAdd(modelName, model);
    }

    public void AddLoadedModel(GameObject newModel)
    {
        if(!loadedModels.Contains(newModel))
        {
            loadedModels.Add(newModel);
        }
    }

    public void ClearAllModels()
    {
        SingletonMonoBehaviour<ProductApi>.instance.downloadedModelsParent.SetActive(true);
        SingletonMonoBehaviour<CatalogModelImport>.instance.ClearAllProductListButtons();
        
        loadedModelSafezone.Clear();
        Debug.LogWarning("All models cleared");
    }
}
