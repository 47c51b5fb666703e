using System;
using System.Collections.Generic;

namespace AM
{
    /// <summary>
    /// Finds types by the names kept in serialized fields (see TypePropertyAttribute).
    /// </summary>
    public static class Reflection
    {
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        /// <summary>
        /// The type with this full or assembly-qualified name from any loaded assembly, or null
        /// for an empty or unknown name. Found types are remembered.
        /// </summary>
        public static Type GetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            Type type;
            if (s_types.TryGetValue(typeName, out type))
            {
                return type;
            }

            type = Type.GetType(typeName, false);
            if (type == null)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName, false);
                    if (type != null)
                    {
                        break;
                    }
                }
            }

            if (type != null)
            {
                s_types[typeName] = type;
            }
            return type;
        }
    }
}
