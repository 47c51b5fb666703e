/*
 * Abstract component that supplies a MetaObject; Unity requires a MetaContext on the same
 * GameObject and allows one provider there.
 */
namespace AM.MetaSystem
{
    using UnityEngine;

    [RequireComponent(typeof(MetaContext))]
    [DisallowMultipleComponent]
    public abstract class MetaContextObjectProvider : MonoBehaviour
    {
        /*************************************************************************/
        /*  Getters                                                              */
        /*************************************************************************/
        public abstract MetaObject MetaObject { get; }
    }
}
