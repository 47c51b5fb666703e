/*
 * Supplies the MetaObject chosen in the Unity inspector as this provider's MetaObject.
 */
using UnityEngine;


namespace AM.MetaSystem
{
    public class MetaObjectProvider : MetaContextObjectProvider
    {
        [SerializeField]
        private MetaObject m_initialObject;

        public override MetaObject MetaObject
        {
            get
            {
                return m_initialObject;
            }
        }
    }
}
