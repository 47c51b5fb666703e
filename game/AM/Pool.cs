/*
 * Keeps one object pool per prefab. The non-generic base holds the shared "[Pools]" container
 * lookups and the static Return entry point. The generic subclass registers each pool in a static
 * dictionary keyed by prefab, adding it in Awake and removing it in OnDestroy. Get takes an idle
 * instance from the queue, or instantiates a new one, then reparents it, activates it and records
 * it as assigned. Each created instance carries a PoolObject linking it back to its pool.
 * Returning goes through that PoolObject, so the pool moves the instance back to the queue, parks
 * it inactive under itself and resets its transform from the prefab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AM
{
    public abstract class Pool : MonoBehaviour
    {
        public abstract PoolMode Mode { get; internal set; }

        public const string ContainerName = "[Pools]";

        public static Transform SceneContainer
        {
            get
            {
                // The scene and persistent containers share one name and differ only in their
                // cache field and the boolean passed to StaticContainer.
                return StaticContainer.GetContainer(ref s_SceneContainer, ContainerName, false);
            }
        }

        public static Transform PersistentContainer
        {
            get
            {
                return StaticContainer.GetContainer(ref s_PersistentContainer, ContainerName, true);
            }
        }

        /// <summary>
        /// An object with no PoolObject was not made by a pool, so it is destroyed instead.
        /// DestroyImmediate is used outside play mode because Destroy cannot be used in edit mode.
        /// </summary>
        public static void Return(GameObject instance)
        {
            PoolObject poolObject = instance.GetComponent<PoolObject>();
            if (poolObject != null)
            {
                poolObject.Return();
            }
            else
            {
                if (Application.isPlaying)
                {
                    Destroy(instance);
                }
                else
                {
                    DestroyImmediate(instance);
                }
            }
        }

        /// <summary>
        /// Same as the GameObject overload, but on the fallback path it destroys the component's
        /// whole GameObject, not just the component.
        /// </summary>
        public static void Return(Component instance)
        {
            PoolObject poolObject = instance.GetComponent<PoolObject>();
            if (poolObject != null)
            {
                poolObject.Return();
            }
            else
            {
                if (Application.isPlaying)
                {
                    Destroy(instance.gameObject);
                }
                else
                {
                    DestroyImmediate(instance.gameObject);
                }
            }
        }

        /// <summary>
        /// Called by PoolObject when an instance is destroyed or returned, so the concrete pool can
        /// update its bookkeeping.
        /// </summary>
        internal abstract void NotifyDestroyed(PoolObject obj);
        internal abstract void NotifyReturned(PoolObject obj);

        static Transform s_SceneContainer;
        static Transform s_PersistentContainer;
    }

    /// <summary>
    /// PoolType is the concrete subclass itself, so the static helpers can create, register and
    /// return the concrete pool type.
    /// </summary>
    public abstract class Pool<T, PoolType> : Pool
        where T : Component
        where PoolType : Pool<T, PoolType>
    {
        public override PoolMode Mode
        {
            get { return m_mode; }
            internal set { m_mode = value; }
        }

        public T Prefab
        {
            get { return m_prefab; }
            internal set { m_prefab = value; }
        }

        public Transform Container
        {
            get
            {
                // Any mode other than PoolMode.Scene uses the persistent container.
                return Mode == PoolMode.Scene ? SceneContainer : PersistentContainer;
            }
        }

        /// <summary>
        /// The object stays inactive while the component is added, so Awake is deferred until
        /// Prefab is set. Awake removes a pool that has no prefab and registers one that has.
        /// Reactivating the object then runs Awake.
        /// </summary>
        static PoolType CreatePool(T prefab)
        {
            GameObject obj = new GameObject(prefab.name);
            obj.SetActive(false);
            PoolType pool = obj.AddComponent<PoolType>();
            pool.Prefab = prefab;
            obj.SetActive(true);
            return pool;
        }

        public static PoolType FindOrCreatePool(T prefab)
        {
            if (prefab == null)
            {
                return null;
            }

            PoolType pool;
            // A new pool is not added here; it registers itself in s_pools during its own Awake.
            if (s_pools.TryGetValue(prefab, out pool))
            {
                return pool;
            }

            return CreatePool(prefab);
        }

        /// <summary>
        /// Returns null for a null prefab; otherwise it takes an instance from the existing or
        /// newly created pool.
        /// </summary>
        public static T FindOrCreatePoolAndGet(T prefab, Transform newParent, bool worldPositionStays)
        {
            if (prefab == null)
            {
                return null;
            }

            PoolType pool = FindOrCreatePool(prefab);
            if (pool == null)
            {
                return null;
            }

            return pool.Get(newParent, worldPositionStays);
        }

        protected virtual void Awake()
        {
            if (m_prefab == null)
            {
                // Removes only this component, not its GameObject, when no prefab is assigned.
                DestroyImmediate(this);
                return;
            }

            name = m_prefab.name;
            if (transform.parent != Container)
            {
                transform.SetParent(Container);
            }

            m_available = new Queue<T>();
            m_assigned = new List<T>();
            // With m_initialInCoroutine true (the default), the initial instances are spread over
            // frames instead of being created at once.
            EnsureCapacity(m_initialCapacity, m_initialInCoroutine);

            // Dictionary.Add throws if a pool for this prefab is already registered, so each
            // prefab can have at most one pool per PoolType.
            s_pools.Add(m_prefab, (PoolType)this);
        }

        protected virtual void OnDestroy()
        {
            // Unregistering lets a later FindOrCreatePool call for this prefab build a new pool.
            s_pools.Remove(m_prefab);
        }

        public void EnsureCapacity(int capacity, bool coroutine)
        {
            // Any running fill is stopped first, so at most one fill coroutine runs at a time.
            if (m_fillCoroutine != null)
            {
                StopCoroutine(m_fillCoroutine);
            }

            if (coroutine)
            {
                m_fillCoroutine = StartCoroutine(FillCoroutine(capacity));
            }
            else
            {
                // Capacity counts idle and assigned instances together and never shrinks the pool.
                // For example, with 3 idle and 2 assigned, a capacity of 8 creates 3 more, while a
                // capacity of 4 creates none.
                int currentCapacity = m_available.Count + m_assigned.Count;
                for (int i = currentCapacity; i < capacity; ++i)
                {
                    T item = Create();
                    m_available.Enqueue(item);
                }
            }
        }

        public T Get(Transform newParent, bool worldPositionStays)
        {
            T instance;
            // When the queue is empty the pool grows by one instance instead of failing.
            if (m_available.Count > 0)
            {
                instance = m_available.Dequeue();
            }
            else
            {
                instance = Create();
            }

            // Reparenting happens before activation, so the instance is already under its new
            // parent when it becomes active.
            instance.transform.SetParent(newParent, worldPositionStays);
            instance.gameObject.SetActive(true);

            m_assigned.Add(instance);

            return instance;
        }

        public void ForceReturnAll()
        {
            // The loop runs backward because each return removes the instance from m_assigned. The
            // bounds check skips indices left past the end when one return removes more than one
            // entry, for example through OnReturnToPool receivers.
            for (int i = m_assigned.Count; i > 0; --i)
            {
                if (i <= m_assigned.Count)
                {
                    Pool.Return(m_assigned[i - 1]);
                }
            }
        }

        internal override void NotifyDestroyed(PoolObject obj)
        {
            T instance = (T)obj.Instance;
            m_assigned.Remove(instance);
        }

        internal override void NotifyReturned(PoolObject obj)
        {
            T instance = (T)obj.Instance;

            m_assigned.Remove(instance);
            // The Contains check stops an instance that is returned twice from being queued twice.
            if (!m_available.Contains(instance))
            {
                m_available.Enqueue(instance);
            }
            // The instance is parked under the pool with worldPositionStays false, so its local
            // values can then be reset to match the prefab.
            instance.transform.SetParent(transform, false);
            instance.gameObject.SetActive(false);

            ResetInstanceTransform(instance.gameObject);
        }

        T Create()
        {
            // Each instance is a child of the pool and gets a PoolObject, so later returns and
            // destruction report back here. It starts inactive until Get hands it out.
            T instance = Instantiate(m_prefab, transform);
            PoolObject poolObject = instance.gameObject.AddComponent<PoolObject>();
            poolObject.Pool = this;
            poolObject.Instance = instance;
            instance.gameObject.SetActive(false);
            return instance;
        }

        IEnumerator FillCoroutine(int capacity)
        {
            // The fill waits one frame, then creates one instance every two frames. It rechecks
            // the total each time, so instances made by Get meanwhile also count. For example,
            // filling an empty pool to 4 takes about 8 frames.
            yield return null;
            while (m_available.Count + m_assigned.Count < capacity)
            {
                T item = Create();
                m_available.Enqueue(item);

                yield return null;
                yield return null;
            }
        }

        void ResetInstanceTransform(GameObject instanceObj)
        {
            // For UI prefabs, the RectTransform layout is copied as well as position, rotation and
            // scale.
            if (m_prefab.transform is RectTransform)
            {
                RectTransform prefabRect = m_prefab.transform as RectTransform;
                RectTransform instanceRect = instanceObj.transform as RectTransform;

                instanceRect.anchoredPosition = prefabRect.anchoredPosition;
                instanceRect.anchorMax = prefabRect.anchorMax;
                instanceRect.anchorMin = prefabRect.anchorMin;
                instanceRect.offsetMax = prefabRect.offsetMax;
                instanceRect.offsetMin = prefabRect.offsetMin;
                instanceRect.pivot = prefabRect.pivot;
                instanceRect.sizeDelta = prefabRect.sizeDelta;
            }
            instanceObj.transform.localPosition = m_prefab.transform.localPosition;
            instanceObj.transform.localRotation = m_prefab.transform.localRotation;
            instanceObj.transform.localScale = m_prefab.transform.localScale;
        }

        [SerializeField] private T m_prefab;
        [SerializeField] private PoolMode m_mode;
        [SerializeField] private int m_initialCapacity;
        [SerializeField] private bool m_initialInCoroutine = true;

        Queue<T> m_available;
        List<T> m_assigned;

        Coroutine m_fillCoroutine;

        /// <summary>
        /// This static is separate for each closed generic type, so each pool subclass has its own
        /// registry.
        /// </summary>
        static readonly Dictionary<T, PoolType> s_pools = new Dictionary<T, PoolType>();
    }

    /// <summary>
    /// Added by Pool.Create to every pooled instance; it routes returns and destruction back to the
    /// owning pool.
    /// </summary>
    public sealed class PoolObject : MonoBehaviour
    {
        #region Properties

        public Pool Pool { get; internal set; }
        public Component Instance { get; internal set; }

        #endregion

        public const string OnReturnToPoolMessage = "OnReturnToPool";

        #region Public functions

        /// <summary>
        /// A disabled or destroyed pool cannot take the object back, so it is destroyed instead.
        /// OnReturnToPool goes to receivers while the object is still active, as inactive objects
        /// get no messages.
        /// </summary>
        public void Return()
        {
            if (this.Pool != null && this.Pool.isActiveAndEnabled)
            {
                SendMessage(OnReturnToPoolMessage, SendMessageOptions.DontRequireReceiver);
                this.Pool.NotifyReturned(this);
            }
            else
            {
                if (Application.isPlaying)
                {
                    Destroy(gameObject);
                }
                else
                {
                    DestroyImmediate(gameObject);
                }
            }
        }

        #endregion

        #region Unity's functions

        /// <summary>
        /// Removes the instance from the pool's assigned list, so destroying an instance that is in
        /// use leaves no stale entry there.
        /// </summary>
        private void OnDestroy()
        {
            if (Pool != null)
            {
                Pool.NotifyDestroyed(this);
            }
        }

        #endregion
    }
}
