/*
 * Declares the pool type for MetaContext instances by specializing the generic Pool base.
 */
namespace AM.MetaSystem
{
    using UnityEngine;

    public class MetaContextPool : Pool<MetaContext, MetaContextPool> { }
}
