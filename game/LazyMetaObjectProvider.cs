/*
 * Supplies the context's MetaObject from a serialized lazy reference, returning null when none is
 * assigned and otherwise resolving it through the reference's cached loader.
 */
using AM.LazySystem;
using AM.MetaSystem;
using UnityEngine;

public class LazyMetaObjectProvider : MetaContextObjectProvider
{
    [SerializeField]
    private LazyMetaObject m_initialObject;
    
    public LazyMetaObject InitialObject
    {
        get { return m_initialObject; }
    }
    
    public override MetaObject MetaObject
    {
        get
        {
            if (m_initialObject == null)
            {
                return null;
            }
            return m_initialObject.MetaObject;
        }
    }
}
