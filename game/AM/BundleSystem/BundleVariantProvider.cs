/*
 * Base component that supplies the names of the currently active bundle variants.
 */
using UnityEngine;

namespace AM.BundleSystem
{
    public abstract class BundleVariantProvider : MonoBehaviour
    {
        public abstract string[] GetActiveVariants();
    }
}
