/*
 * Keeps a transform's child views in step with a set of MetaObject or MetaLink values, one
 * MetaContext per entry, held in m_contents in sibling order. Assign replaces the whole set,
 * reusing views whose Compare reports Same and returning the rest, while Add appends new views and
 * Remove and Clear take them away. Each view comes from CreateView, which picks the first
 * accepting prefab, takes an instance from MetaContextPool or instantiates it, then binds the
 * object or link; Return unbinds a view and hands it to Pool. Assign, Add and Clear raise
 * OnContentChanged once per call, Remove only when it removed something, and AddContent not at
 * all.
 */
namespace AM.MetaSystem
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class MetaContainer : MonoBehaviour
    {
        /*************************************************************************/
        /*  Serialized Properties                                                */
        /*************************************************************************/
        [SerializeField]
        [FormerlySerializedAs("cacheEnabled")]
        private bool m_usePool = true;

        /// <summary>
        /// Searched in order by PickPrefab, so when several prefabs accept the same object the
        /// earliest entry wins.
        /// </summary>
        [SerializeField]
        private MetaContext[] m_prefabs = null;

        /*************************************************************************/
        /*  Private Members                                                      */
        /*************************************************************************/
        private List<MetaContext> m_contents = new List<MetaContext>();
        /// <summary>
        /// Scratch list swapped with m_contents by the list Assign overloads; it is cleared at the
        /// end of each such call, so it is empty between calls and the swap starts m_contents
        /// empty.
        /// </summary>
        private List<MetaContext> m_contentsCache = new List<MetaContext>();

        /*************************************************************************/
        /*  Getters                                                              */
        /*************************************************************************/
        public IList<MetaContext> Contents { get { return m_contents; } }

        /*************************************************************************/
        /*  Events                                                               */
        /*************************************************************************/
        public event Action OnContentChanged;

        /*************************************************************************/
        /*  Public Methods                                                       */
        /*************************************************************************/
        public void Assign(MetaObject metaObject, bool initialChange = false)
        {
            // Walks backwards and keeps only the first view found that compares Same; every other
            // view, including further matches, is returned. A kept view only has InitialChange
            // updated, while a new one is bound by CreateView.
            MetaContext compatibleMetaContext = null;

            for (int i = m_contents.Count - 1; i >= 0; i--)
            {
                var metaContext = m_contents[i];

                if (compatibleMetaContext == null && metaContext.Compare(metaObject) == MetaCompareResult.Same)
                {                    
                    compatibleMetaContext = metaContext;
                }
                else
                {
                    Return(metaContext);
                }
            }

            m_contents.Clear();

            if (compatibleMetaContext == null)
            {
                compatibleMetaContext = CreateView(metaObject);
            }
            else
            {
                compatibleMetaContext.InitialChange = initialChange;
            }

            m_contents.Add(compatibleMetaContext);

            OnContentChanged?.Invoke();
        }

        /// <summary>
        /// Matches by position-independent search: with old views [A,B,C] and input [C,D,A], C and
        /// A are reused, B is returned, D is created, and the result is [C,D,A] with sibling
        /// indices 0, 1, 2.
        /// </summary>
        public void Assign<T>(IList<T> metaObjects, bool initialChange = false) where T : MetaObject
        {
            // Swap so the previous views become the search pool and the new list is built from
            // empty.
            var oldContents = m_contentsCache;
            m_contentsCache = m_contents;
            m_contents = oldContents;

            for (int i = 0; i < metaObjects.Count; i++)
            {
                T metaObject = metaObjects[i];

                // Null slots are views already claimed earlier in this call, so equal inputs never
                // share one view.
                int index = m_contentsCache.FindIndex(0, (v) => v != null && v.Compare(metaObject) == MetaCompareResult.Same);
                if (index >= 0)
                {
                    var compatibleMetaContext = m_contentsCache[index];
                    compatibleMetaContext.InitialChange = initialChange;
                    m_contents.Add(compatibleMetaContext);
                    // Claiming the slot stops it being reused and keeps it out of the return loop
                    // below.
                    m_contentsCache[index] = null;
                }
                else
                {
                    // Placeholder keeps m_contents index-aligned with metaObjects so the later
                    // pass can create the right view.
                    m_contents.Add(null);
                }
            }

            // Anything still in the old list matched no input and goes back to the pool.
            for (int i = 0; i < m_contentsCache.Count; i++)
            {
                var metaContext = m_contentsCache[i];
                if (metaContext != null)
                    Return(metaContext);
            }

            for (int i = 0; i < m_contents.Count; i++)
            {
                var metaContext = m_contents[i];
                if (metaContext == null)
                {
                    // New views are created only after leftovers are returned, so the pool can
                    // hand a returned view straight back.
                    metaContext = CreateView(metaObjects[i]);
                    m_contents[i] = metaContext;
                }

                // Reordering siblings makes the transform order follow the input order.
                metaContext.transform.SetSiblingIndex(i);
            }

            // Empties the scratch list for the next swap.
            m_contentsCache.Clear();

            OnContentChanged?.Invoke();
        }

        public void Assign(MetaLink metaLink, bool initialChange = false)
        {
            MetaContext compatibleMetaContext = null;

            // Same reuse rule as the MetaObject overload, comparing against the link instead.
            for (int i = m_contents.Count - 1; i >= 0; i--)
            {
                var metaContext = m_contents[i];

                if (compatibleMetaContext == null && metaContext.Compare(metaLink) == MetaCompareResult.Same)
                {
                    compatibleMetaContext = metaContext;
                }
                else
                {
                    Return(metaContext);
                }
            }

            m_contents.Clear();

            if (compatibleMetaContext == null)
            {
                compatibleMetaContext = CreateView(metaLink);
            }
            else
            {
                compatibleMetaContext.InitialChange = initialChange;
            }

            m_contents.Add(compatibleMetaContext);

            OnContentChanged?.Invoke();
        }

        /// <summary>
        /// Same swap-and-match pass as the generic list overload, using links and SetLink-bound
        /// views.
        /// </summary>
        public void Assign(IList<MetaLink> metaLinks, bool initialChange = false)
        {
            var oldContents = m_contentsCache;
            m_contentsCache = m_contents;
            m_contents = oldContents;

            for (int i = 0; i < metaLinks.Count; i++)
            {
                MetaLink link = metaLinks[i];

                // The link is copied into a local so the lambda captures this iteration's value.
                int index = m_contentsCache.FindIndex(0, (v) => v != null && v.Compare(link) == MetaCompareResult.Same);
                if (index >= 0)
                {
                    var compatibleMetaContext = m_contentsCache[index];
                    compatibleMetaContext.InitialChange = initialChange;
                    m_contents.Add(compatibleMetaContext);
                    m_contentsCache[index] = null;
                }
                else
                {
                    m_contents.Add(null);
                }
            }

            for (int i = 0; i < m_contentsCache.Count; i++)
            {
                var metaContext = m_contentsCache[i];
                if (metaContext != null)
                    Return(metaContext);
            }

            for (int i = 0; i < m_contents.Count; i++)
            {
                var metaContext = m_contents[i];
                if (metaContext == null)
                {
                    metaContext = CreateView(metaLinks[i]);
                    m_contents[i] = metaContext;
                }

                metaContext.transform.SetSiblingIndex(i);
            }

            m_contentsCache.Clear();

            OnContentChanged?.Invoke();
        }

        /// <summary>
        /// Appends without reuse; a view is always created even if an equal one is already present.
        /// </summary>
        public void Add(MetaObject metaObject)
        {
            AddContent(metaObject);

            OnContentChanged?.Invoke();
        }

        /// <summary>
        /// Raises OnContentChanged once for the whole batch rather than per item.
        /// </summary>
        public void Add<T>(IList<T> metaObjects) where T : MetaObject
        {
            for (int i = 0; i < metaObjects.Count; i++)
                AddContent(metaObjects[i]);

            OnContentChanged?.Invoke();
        }

        public void Add(MetaLink metaLink)
        {
            AddContent(metaLink);

            OnContentChanged?.Invoke();
        }

        /// <summary>
        /// initialChange is accepted but not passed on; AddContent always creates views with
        /// InitialChange set.
        /// </summary>
        public void Add(IList<MetaLink> metaLinks, bool initialChange = false)
        {
            for (int i = 0; i < metaLinks.Count; i++)
            {
                AddContent(metaLinks[i]);
            }

            OnContentChanged?.Invoke();
        }

        /// <summary>
        /// Only the first matching view is removed, and listeners are told only when one was found.
        /// </summary>
        public void Remove(MetaObject metaObject)
        {
            bool changed = RemoveContent(metaObject);

            if (changed)
                OnContentChanged?.Invoke();
        }

        public void Remove<T>(IList<T> metaObjects) where T : MetaObject
        {
            bool changed = false;
            for (int i = 0; i < metaObjects.Count; i++)
            {
                // Uses |= rather than || so every item is still processed after the first success.
                changed |= RemoveContent(metaObjects[i]);
            }

            if (changed)
                OnContentChanged?.Invoke();
        }

        public void Clear()
        {
            // Returns every view before clearing so none stay bound or out of the pool.
            for (int i = 0; i < m_contents.Count; i++)
                Return(m_contents[i]);

            m_contents.Clear();

            OnContentChanged?.Invoke();
        }

        /// <summary>
        /// Does not raise OnContentChanged; callers batching several additions raise it themselves.
        /// </summary>
        public void AddContent(MetaObject metaObject)
        {
            MetaContext view = CreateView(metaObject);
            // Placing the view after the current count puts it at the end of the list's sibling
            // order.
            view.transform.SetSiblingIndex(m_contents.Count);
            m_contents.Add(view);
        }

        public void AddContent(MetaLink metaLink)
        {
            MetaContext view = CreateView(metaLink);
            view.transform.SetSiblingIndex(m_contents.Count);
            m_contents.Add(view);
        }

        protected bool RemoveContent(MetaObject metaObject)
        {
            // Finds the first view whose bound object equals the argument with ==.
            int index = m_contents.FindIndex(view => view.GetObject() == metaObject);
            if (index < 0)
                return false;

            Return(m_contents[index]);
            m_contents.RemoveAt(index);
            return true;
        }

        protected MetaContext PickPrefab(MetaObject metaObject)
        {
            // Array.Find returns null when no prefab accepts the object, which CreateViewInstance
            // turns into an exception.
            return Array.Find(m_prefabs, p => p.AcceptsObject(metaObject));
        }

        protected MetaContext CreateViewInstance(MetaObject metaObject)
        {
            // Null objects and objects without a matching prefab both throw instead of producing a
            // view.
            if (metaObject == null)
                throw new ArgumentNullException("metaObject");

            MetaContext prefab = PickPrefab(metaObject);
            if (prefab == null)
                throw new ArgumentException(string.Format("Unable to find prefab for {0} '{1}'", metaObject.GetType(), metaObject.MetaID));

            MetaContext instance = null;

            if (m_usePool)
            {
                instance = MetaContextPool.FindOrCreatePoolAndGet(prefab, transform, false);
            }
            else
            {
                instance = Instantiate(prefab, transform);
            }
            // Initialize runs for pooled and freshly instantiated views alike, before any object
            // is bound.
            instance.Initialize();
            return instance;
        }

        protected MetaContext CreateView(MetaObject metaObject)
        {
            MetaContext instance = CreateViewInstance(metaObject);
            if (instance == null)
                return null;
            instance.SetObject(metaObject, true);
            return instance;
        }

        protected MetaContext CreateView(MetaLink metaLink)
        {
            // The prefab is chosen from the link's MetaObject, but the view is bound to the link
            // itself.
            MetaContext instance = CreateViewInstance(metaLink.MetaObject);
            if (instance == null)
                return null;
            instance.SetLink(metaLink, true);
            return instance;
        }

        protected void Return(MetaContext context)
        {
            // Unbinds the view before it goes back to the pool, so a reused instance starts
            // without an object.
            context.SetObject(null);
            Pool.Return(context);
        }
    }
}
