/*
 * Holds objects through weak references, so membership never keeps them alive. Each live object is
 * held at most once. Because T is only constrained to class, == in the lambdas compares
 * references, never overloaded equality. Dead entries stay in the list until Remove or Cleanup
 * drops them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AM
{
    public class WeakReferenceSet<T> where T : class
    {
        private readonly List<WeakReference> references = new List<WeakReference>();

        public void Add(T obj)
        {
            // Duplicates are judged by reference, so two equal but distinct objects are both
            // added.
            if (Contains(obj))
            {
                return;
            }

            references.Add(new WeakReference(obj));
        }

        public void Remove(T obj)
        {
            // Besides the matching entry, this also drops every entry whose target has been
            // collected.
            references.RemoveAll
            (
                r =>
                {
                    var referencedObject = r.Target as T;
                    if (referencedObject == null)
                    {
                        return true;
                    }

                    return obj == referencedObject;
                }
            );
        }

        public bool Contains(T obj)
        {
            // Collected entries never match, so a null argument always gives false.
            return references.Find
            (
                r =>
                {
                    var referencedObject = r.Target as T;
                    if (referencedObject == null)
                    {
                        return false;
                    }

                    return obj == referencedObject;
                }
            ) != null;
        }

        public void Cleanup()
        {
            references.RemoveAll((r) => !r.IsAlive);
        }

        public T[] GetObjects()
        {
            // Collected entries are filtered from the result but stay in the list.
            return references.Select(r => r.Target as T).Where(r => r != null).ToArray();
        }

        public T[] GetObjectsAndCleanup()
        {
            Cleanup();
            return GetObjects();
        }
    }
}
