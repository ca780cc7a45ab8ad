/*
 * Generic singleton base: the first component of each type to wake becomes instance, and later
 * ones destroy their own GameObject. The execution order of -1 makes this Awake run before scripts
 * at the default order.
 */
using UnityEngine;

[DefaultExecutionOrder(-1)]
public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T instance { get; private set; }
    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = this as T;
        }
        else
        {
            Debug.LogWarning("Multiple Instances Found! , Destroying This!", this);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Uses the same first-wins rule as Awake, for callers that need the instance set without
    /// waiting for Awake.
    /// </summary>
    public void InitializeSingleton()
    {
        if (instance == null)
        {
            instance = this as T;
        }
        else if (instance != this)
        {
            Debug.LogWarning("Multiple Instances Found! , Destroying This!", this);
            Destroy(gameObject);
        }
    }
}
