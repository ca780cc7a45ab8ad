/*
 * Reuses instances of one prefab: GetPooledObject reactivates the first inactive pooled object, or
 * instantiates and records a new one.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pooler : MonoBehaviour
{
    public GameObject prefab;
    List<GameObject> pool = new List<GameObject>();
    public GameObject GetPooledObject()
    {
        foreach (var item in pool)
        {
            if (!item.activeInHierarchy)
            {
                item.SetActive(true);
                return item;
            }
        }
        var obj = Instantiate(prefab);
        pool.Add(obj);
        return obj;
    }
    public void ReturnToPool(GameObject obj)
    {
        // Returned objects must carry CatalogModel; its loading panel is shown again before the
        // object is deactivated.
        obj.GetComponent<CatalogModel>().loadingPanel.SetActive(true);
        obj.SetActive(false);
    }
}
