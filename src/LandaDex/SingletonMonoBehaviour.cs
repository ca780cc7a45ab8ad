/*
 * Gives each derived component a static Instance set in Awake. A later duplicate logs an error and
 * destroys only itself as a component, leaving the first instance registered.
 */
using UnityEngine;

namespace LandaDex
{
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            if(Instance != null && Instance != this)
            {
                Debug.LogError($"Found multiple instances of {typeof(T)} ! Destroying this! ");
                Destroy(this);
                return;
            }

            Instance = this as T;
        }
    }
}
