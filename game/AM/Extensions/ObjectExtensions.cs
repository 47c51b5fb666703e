/*
 * Compares two objects structurally by recursion. Sequences are compared element by element, value
 * types with Equals, and class instances by their public properties and fields.
 */
#region

using System.Collections;
using System.Reflection;

#endregion

namespace AM.Extensions
{
    public static class ObjectExtensions
    {
        public static bool EqualsDeep(this object obj, object another)
        {
            if (obj == another) // Returns true if both references are null
                return true;
            if (obj == null || another == null)
                return false;

            // Sequences are checked before type equality, so a List<int> and an int[] holding the
            // same elements compare equal. Strings also take this path, character by character.
            if (obj is IEnumerable && another is IEnumerable)
            {
                IEnumerator enumerator1 = ((IEnumerable) obj).GetEnumerator();
                IEnumerator enumerator2 = ((IEnumerable) another).GetEnumerator();

                bool hasNext1, hasNext2;
                // The non-short-circuit & advances both enumerators on every step, which lets the
                // length check below see whether either has items left. For [1,2] against [1,2,3]
                // the result is false.
                while ((hasNext1 = enumerator1.MoveNext()) & (hasNext2 = enumerator2.MoveNext()))
                    if (!EqualsDeep(enumerator1.Current, enumerator2.Current))
                        return false;

                return !hasNext1 && !hasNext2;
            }

            if (obj.GetType() != another.GetType())
                return false;

            // Value types skip member reflection and use their own Equals.
            if (!obj.GetType().IsClass) // don't compare references of not class types
                return obj.Equals(another);

            // GetProperties and GetFields with no flags return only public instance members.
            // Private state is not compared.
            foreach (PropertyInfo pi in obj.GetType().GetProperties())
            {
                object objValue = pi.GetValue(obj);
                object anotherValue = pi.GetValue(another);
                if (!EqualsDeep(objValue, anotherValue))
                    return false;
            }

            foreach (FieldInfo fi in obj.GetType().GetFields())
            {
                object objValue = fi.GetValue(obj);
                object anotherValue = fi.GetValue(another);
                if (!EqualsDeep(objValue, anotherValue))
                    return false;
            }

            return true;
        }
    }
}
