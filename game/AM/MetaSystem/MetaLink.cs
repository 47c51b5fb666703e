/*
 * Pairs one MetaObject with its own dictionary of property values that sits over the object's
 * values. Lookups through GetProperty and HasProperty check the local dictionary first and then
 * fall back to the object. Every constructor throws if the object it receives tests false, so a
 * link never starts without an object. Invoke pushes each stored value onto the object through its
 * property, and the Compare overloads pass both sides' object and dictionary to MetaComparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AM.MetaSystem
{
    public class MetaLink : IEnumerable<KeyValuePair<MetaProperty, object>>
    {
        public MetaObject MetaObject { get; private set; } 

        public int Count { get { return m_properties.Count; } }

        /// <summary>
        /// Starts with the empty dictionary from the field initializer.
        /// </summary>
        public MetaLink(MetaObject metaObject)
        {
            if (!metaObject)
            {
                throw new InvalidOperationException("MetaLink created with empty or destroyed MetaObject!");
            }
            MetaObject = metaObject;
        }

        /// <summary>
        /// Replaces the field-initialized dictionary with one built from the source link's values.
        /// </summary>
        public MetaLink(MetaLink link)
        {
            if (!link.MetaObject)
            {
                throw new InvalidOperationException("MetaLink created with empty or destroyed MetaObject!");
            }
            MetaObject = link.MetaObject;
            m_properties = new MetaPropertyDictionary(link.m_properties);
        }

        /// <summary>
        /// Takes both the object and the property values from the context, with the same check on
        /// the object.
        /// </summary>
        public MetaLink(MetaContext context)
        {
            if (!context.GetObject())
            {
                throw new InvalidOperationException("MetaLink created with empty or destroyed MetaObject!");
            }
            MetaObject = context.GetObject();
            m_properties = new MetaPropertyDictionary(context.GetProperties());
        }

        public void Add<T>(MetaProperty<T> metaProperty, T value)
        {
            m_properties.Add(metaProperty, value);
        }

        public void Remove(MetaProperty metaProperty)
        {
            m_properties.Remove(metaProperty);
        }

        public bool Contains(MetaProperty metaProperty)
        {
            return m_properties.Contains(metaProperty);
        }

        /// <summary>
        /// Reads only the local values: when the property is absent it returns default(T), without
        /// consulting MetaObject.
        /// </summary>
        public T Get<T>(MetaProperty<T> metaProperty)
        {
            object result = null;
            if (m_properties.TryGetValue(metaProperty, out result)) { return (T)result; }
            return default(T);
        }

        public bool HasProperty(MetaProperty metaProperty)
        {
            if (m_properties.Contains(metaProperty)) { return true; }
            return MetaObject.HasProperty(metaProperty);
        }

        /// <summary>
        /// A locally stored value overrides the object's own value; only when it is absent is the
        /// MetaObject asked.
        /// </summary>
        public T GetProperty<T>(MetaProperty<T> metaProperty)
        {
            object result = null;
            if (m_properties.TryGetValue(metaProperty, out result)) { return (T)result; }
            return MetaObject.GetProperty(metaProperty);
        }

        /// <summary>
        /// Calls each stored property with the object, the action type and the stored value, in the
        /// dictionary's enumeration order.
        /// </summary>
        public void Invoke(MetaActionType actionType)
        {
            foreach (var pair in m_properties)
            {
                pair.Key.Invoke(MetaObject, actionType, pair.Value);
            }
        }

        public MetaCompareResult Compare(MetaObject value)
        {
            return MetaComparer.Compare(MetaObject, m_properties, value, null);
        }

        /// <summary>
        /// A null link returns DifferentOrNull before value.MetaObject is read.
        /// </summary>
        public MetaCompareResult Compare(MetaLink value)
        {
            if (value == null) { return MetaCompareResult.DifferentOrNull; }
            return MetaComparer.Compare(MetaObject, m_properties, value.MetaObject, value.m_properties);
        }

        public MetaCompareResult Compare(MetaContext value)
        {
            if (value == null) { return MetaCompareResult.DifferentOrNull; }
            return MetaComparer.Compare(MetaObject, m_properties, value.GetObject(), value.GetProperties());
        }

        internal MetaPropertyDictionary GetProperties()
        {
            return m_properties;
        }

        public IEnumerator<KeyValuePair<MetaProperty, object>> GetEnumerator()
        {
            return m_properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_properties.GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MetaLink);
        }

        /// <summary>
        /// Two links count as equal exactly when their hash codes match.
        /// </summary>
        public bool Equals(MetaLink other)
        {
            if (other == null) { return false; }
            return GetHashCode() == other.GetHashCode();
        }

        /// <summary>
        /// Mixes the object's hash and the dictionary's hash; unchecked lets the multiplications
        /// wrap on overflow, and a null side contributes zero.
        /// </summary>
        public override int GetHashCode()
        {
            return unchecked((-2128829225 * 16778917 ^ (MetaObject != null ? MetaObject.GetHashCode() : 0)) * 16778917 ^ (m_properties != null ? m_properties.GetHashCode() : 0));
        }

        private readonly MetaPropertyDictionary m_properties = new MetaPropertyDictionary();
    }
}
