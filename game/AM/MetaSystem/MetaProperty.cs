/*
 * Defines named, typed keys for MetaObject properties and a single Invoke entry point that changes
 * a property's value on a given MetaObject. The abstract base stores the name and its string hash,
 * and orders properties by that hash. MetaProperty<T> first checks that the object has the
 * property. It then works out the new value for Inc, Dec or Set, casts it to T and writes it back
 * through SetProperty, returning the result of that call.
 */
using System;


namespace AM.MetaSystem
{
    /// <summary>
    /// Type that generic MetaObject property.
    /// Can be subclassed by user to create his own properties.
    /// If property shouldn't be limited to one MetaObject, make it static.
    /// </summary>
    public abstract class MetaProperty : IComparable, IComparable<MetaProperty>
    {
        /// <summary>
        /// Cached hash of the name, used only for ordering; two properties with equal hashes
        /// compare as equal even if their names differ.
        /// </summary>
        private int m_hash;

        public string Name { get; private set; }
        public abstract Type UnderlyingType { get; }


        public MetaProperty(string name)
        {
            Name = name;
            m_hash = name.GetHashCode();
        }

        /// <summary>
        /// Manipulate value of this property. If MetaObject does not have this property, will return false, else the result of setting the value.
        /// </summary>
        /// <param name="metaObject">Object to alter</param>
        /// <param name="actionType">Type of action</param>
        /// <param name="value">'Value' </param>
        public abstract bool Invoke(MetaObject metaObject, MetaActionType actionType, object value);

        /// <summary>
        /// Non-generic comparison for sorting APIs; a null argument or one that is not a
        /// MetaProperty throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            var metaProperty = obj as MetaProperty;
            if (metaProperty == null)
            {
                throw new ArgumentException("Argument is not MetaProperty");
            }

            return CompareTo(metaProperty);
        }

        public int CompareTo(MetaProperty other)
        {
            return m_hash.CompareTo(other.m_hash);
        }
    }

    /// <summary>
    /// Fixes the property's value type to T, which UnderlyingType reports.
    /// </summary>
    public class MetaProperty<T> : MetaProperty
    {
        public override Type UnderlyingType
        {
            get
            {
                return typeof(T);
            }
        }


        public MetaProperty(string name) : base(name) { }
    
        /// <summary>
        /// Returns false without touching the object if it lacks this property. Inc and Dec read
        /// the current value and combine it with value, while Set passes value through unchanged;
        /// for example, an int property at 5 with Inc and 3 is stored as 8.
        /// </summary>
        public override bool Invoke(MetaObject metaObject, MetaActionType actionType, object value)
        {
            if (!metaObject.HasProperty(this)) return false;

            object correctedValue = null;
            if (actionType == MetaActionType.Inc)
                correctedValue = Inc(metaObject.GetProperty<T>(this), value);
            else if (actionType == MetaActionType.Dec)
                correctedValue = Dec(metaObject.GetProperty<T>(this), value);
            else if (actionType == MetaActionType.Set)
                correctedValue = value;

            return metaObject.SetProperty<T>(this, (T)correctedValue);
        }

        /// <summary>
        /// Both operands must have exactly the same runtime type, so incrementing an int property
        /// by a float throws. A bool is returned unchanged, and any other type throws.
        /// </summary>
        private static object Inc(object a, object b)
        {
            Type aType = a.GetType();
            Type bType = b.GetType();

            if (aType != bType)
            {
                throw new Exception("Cannot add '" + aType + "' to '" + bType + "'");
            }

            if (aType == typeof(float))
            {
                float correctedA = (float)a;
                float correctedB = (float)b;

                return correctedA + correctedB;
            }
            else if (aType == typeof(int))
            {
                int correctedA = (int)a;
                int correctedB = (int)b;

                return correctedA + correctedB;
            }
            else
            {
                if (aType == typeof(bool)) return (bool)a;

                throw new Exception("Cannot add '" + aType + "' to '" + bType + "'");
            }
        }

        /// <summary>
        /// Follows the same rules as Inc for float and int, but every other type throws, bool
        /// included.
        /// </summary>
        private static object Dec(object a, object b)
        {
            Type aType = a.GetType();
            Type bType = b.GetType();

            if (aType != bType)
            {
                throw new Exception("Cannot add '" + aType + "' to '" + bType + "'");
            }

            if (aType == typeof(float))
            {
                float correctedA = (float)a;
                float correctedB = (float)b;

                return correctedA - correctedB;
            }
            else if (aType == typeof(int))
            {
                int correctedA = (int)a;
                int correctedB = (int)b;

                return correctedA - correctedB;
            }
            else
            {
                throw new Exception("Cannot sub '" + aType + "' from '" + bType + "'");
            }
        }
    }
}
