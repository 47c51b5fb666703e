/*
 * Unity components that show a meta object held by a MetaContext on the same GameObject. MetaView
 * forwards object, link and property calls to that context and exposes empty virtual hooks, which
 * code in the assembly fires through the internal Call methods. MetaView<T> narrows it to one
 * object type: AcceptsObject admits only T or null, and GetObject returns the context's object
 * cast to T.
 */
using UnityEngine;

namespace AM.MetaSystem
{
    public abstract class MetaView<T> : MetaView where T : MetaObject
    {
        /// <summary>
        /// Hides the base GetObject; a call through a MetaView reference still returns the uncast
        /// MetaObject. Null when the object is not a T.
        /// </summary>
        public new T GetObject()
        {
            return base.GetObject() as T;
        }

        public override bool AcceptsObject(MetaObject value)
        {
            // Null is admitted, so a typed view can still be cleared.
            return value == null || value is T;
        }
    }

    /// <summary>
    /// RequireComponent makes Unity add a MetaContext when this view is attached, so Context
    /// normally finds one.
    /// </summary>
    [RequireComponent(typeof(MetaContext))]
    public abstract class MetaView : MonoBehaviour
    {
        private MetaContext m_context;

        /// <summary>
        /// A view that names no type shows any object (or none).
        /// </summary>
        public virtual bool AcceptsObject(MetaObject value)
        {
            return true;
        }

        public MetaContext Context
        {
            get
            {
                // Unity's overloaded == also treats a destroyed component as null, so the lookup
                // reruns once the context is destroyed.
                if (m_context == null)
                {
                    m_context = GetComponent<MetaContext>();
                }

                return m_context;
            }
            // Lets assembly code assign the context directly, bypassing the GetComponent lookup.
            internal set => m_context = value;
        }

        public bool InitialChange => Context.InitialChange;

        public bool SetLink(MetaLink value, bool initialChange = false)
        {
            return Context.SetLink(value, initialChange);
        }

        public bool SetObject(MetaObject value, bool initialChange = false)
        {
            return Context.SetObject(value, initialChange);
        }

        public MetaObject GetObject()
        {
            return Context.GetObject();
        }

        /// <summary>
        /// The context's object as a T; null when it is another type.
        /// </summary>
        public T GetObject<T>() where T : MetaObject
        {
            return Context.GetObject() as T;
        }

        /// <summary>
        /// Shows the object on this view (null clears it); false when the view's context refuses it.
        /// </summary>
        public bool SetMetaViewObject(MetaObject value)
        {
            return SetObject(value);
        }

        public bool HasObject()
        {
            return Context.HasObject();
        }

        public void AddProperty<T>(MetaProperty<T> metaProperty, T value)
        {
            Context.AddProperty(metaProperty, value);
        }

        public void RemoveProperty(MetaProperty metaProperty)
        {
            Context.RemoveProperty(metaProperty);
        }

        public bool HasProperty(MetaProperty metaProperty)
        {
            return Context.HasProperty(metaProperty);
        }

        public T GetProperty<T>(MetaProperty<T> metaProperty)
        {
            return Context.GetProperty(metaProperty);
        }

        public bool SetProperty<T>(MetaProperty<T> metaProperty, T value)
        {
            return Context.SetProperty(metaProperty, value);
        }

        public bool SetOrAddProperty<T>(MetaProperty<T> metaProperty, T value)
        {
            return Context.SetOrAddProperty(metaProperty, value);
        }

        public object ResolveKey(string key)
        {
            return Context.ResolveKey(key);
        }

        /// <summary>
        /// Empty by default; subclasses override only the hooks they need.
        /// </summary>
        protected virtual void OnObjectChanged()
        {
        }

        protected virtual void OnObjectReset()
        {
        }

        protected virtual void OnChanged()
        {
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnFinalize()
        {
        }

        /// <summary>
        /// Internal bridges so code in the same assembly can invoke the protected hooks without
        /// making them public.
        /// </summary>
        internal void CallOnObjectChanged()
        {
            OnObjectChanged();
        }

        internal void CallOnObjectReset()
        {
            OnObjectReset();
        }

        internal  void CallOnChanged()
        {
            OnChanged();
        }

        internal void CallOnInitialize()
        {
            OnInitialize();
        }

        internal void CallOnFinalize()
        {
            OnFinalize();
        }
    }
}
