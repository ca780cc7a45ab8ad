// Stand-in for Unity Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.AsyncOperations).
// No content catalogue exists here: every load or instantiate completes on the next frame with Status Failed and
// a null Result (OperationException says why), firing Completed as the real package does on failure.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.StandIn;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None, Succeeded, Failed
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;
        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : (IsDone ? 1f : 0f);
    }

    // The shared state behind the handles: finishes at the start of the next frame.
    internal sealed class AddressableOperation
    {
        private static readonly List<AddressableOperation> pending = new List<AddressableOperation>();
        private static bool hooked;
        private readonly TaskCompletionSource<object> task = new TaskCompletionSource<object>();

        internal readonly object key;
        internal AsyncOperationStatus status;
        internal object result;
        internal Exception exception;
        internal bool released;
        internal event Action<AddressableOperation> done;

        internal AddressableOperation(object key)
        {
            this.key = key;
            if (!hooked)
            {
                hooked = true;
                Player.FrameStart += Tick;
            }
            pending.Add(this);
        }

        internal bool IsDone => status != AsyncOperationStatus.None;
        internal Task<object> Task => task.Task;

        internal void OnDone(Action<AddressableOperation> callback)
        {
            if (IsDone)
            {
                callback(this);
            }
            else
            {
                done += callback;
            }
        }

        private static void Tick()
        {
            foreach (var op in pending.ToArray())
            {
                pending.Remove(op);
                op.exception = new InvalidOperationException(
                    $"Addressables: no content catalogue in this build, so '{op.key}' cannot be loaded.");
                op.status = AsyncOperationStatus.Failed;
                Debug.LogWarning(op.exception.Message);
                op.task.TrySetResult(null);
                op.done?.Invoke(op);
            }
        }
    }

    public struct AsyncOperationHandle
    {
        internal readonly AddressableOperation op;

        internal AsyncOperationHandle(AddressableOperation op) => this.op = op;

        public bool IsDone => op == null || op.IsDone;
        public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
        public object Result => op?.result;
        public Exception OperationException => op?.exception;
        /// <summary>
        /// Progress here only jumps from 0 to 1, unlike Addressables, which reports intermediate
        /// progress while an operation runs.
        /// </summary>
        public float PercentComplete => IsDone ? 1f : 0f;
        public Task<object> Task => op?.Task ?? System.Threading.Tasks.Task.FromResult<object>(null);
        public bool IsValid() => op != null && !op.released;
        /// <summary>
        /// The byte counts stay at zero in this stub, unlike Addressables, which fills them in
        /// during a download.
        /// </summary>
        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = IsDone };

        public event Action<AsyncOperationHandle> Completed
        {
            add
            {
                var self = this;
                op?.OnDone(_ => value(self));
            }
            // Removing a handler does nothing here, unlike Addressables, which unsubscribes it.
            remove { }
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly AddressableOperation op;

        internal AsyncOperationHandle(AddressableOperation op) => this.op = op;

        public bool IsDone => op == null || op.IsDone;
        public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
        public TObject Result => op?.result is TObject t ? t : default;
        public Exception OperationException => op?.exception;
        public float PercentComplete => IsDone ? 1f : 0f;
        public Task<TObject> Task => op == null ? System.Threading.Tasks.Task.FromResult<TObject>(default)
            : op.Task.ContinueWith(t => t.Result is TObject r ? r : default, TaskContinuationOptions.ExecuteSynchronously);
        public bool IsValid() => op != null && !op.released;
        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = IsDone };

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var self = this;
                op?.OnDone(_ => value(self));
            }
            // Removing a handler does nothing here, unlike Addressables, which unsubscribes it.
            remove { }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.op);
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>(new AddressableOperation(key));

        /// <summary>
        /// The parent and instantiateInWorldSpace arguments are ignored in this stub, and no object
        /// is ever created.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false) =>
            new AsyncOperationHandle<GameObject>(new AddressableOperation(key));

        /// <summary>
        /// Release only marks the operation released, so IsValid turns false; unlike Addressables,
        /// no reference count drops and nothing is unloaded.
        /// </summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (handle.op != null)
            {
                handle.op.released = true;
            }
        }

        public static void Release(AsyncOperationHandle handle)
        {
            if (handle.op != null)
            {
                handle.op.released = true;
            }
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] protected string m_AssetGUID = "";

        public AssetReference()
        {
        }

        public AssetReference(string guid) => m_AssetGUID = guid;

        public string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID;
        public AsyncOperationHandle OperationHandle { get; private set; }
        public bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            var handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            OperationHandle = handle;
            return handle;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false) =>
            Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);

        public virtual void ReleaseAsset()
        {
            Addressables.Release(OperationHandle);
            OperationHandle = default;
        }

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT()
        {
        }

        public AssetReferenceT(string guid) : base(guid)
        {
        }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject()
        {
        }

        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }
    }
}
