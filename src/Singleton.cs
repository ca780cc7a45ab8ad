/*
 * Generic singleton base whose Awake stores the first instance in a public static field. The type
 * parameter must be the subclass itself, so instance is typed as that subclass.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T instance;

    void Awake()
    {
        // Check for an existing instance of this singleton
        if (instance == null)
        {
            instance = this as T;
        }
        else
        {
            Destroy(this); // an instance already exists, so this newer one goes: no 2 instances exist at the same time.
        }
    }
}
