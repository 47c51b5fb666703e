/*
 * Abstract base for a board mode component: each subclass reports whether it is active, loads each
 * field from its descriptor, creates orbs and ranks orbs by fish priority, while Busy and the
 * other hooks default to false or doing nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class M3_Mode : MonoBehaviour
{
    public abstract bool Active { get; }

    public virtual bool Busy => false;

    public virtual void Init(M3_LevelLoader loader)
    {
    }

    public abstract void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader);

    public virtual void FieldsLoaded(IEnumerable<M3_Field> emptyFields)
    {
    }

    public virtual void BoardCreated()
    {
    }

    public virtual void BoardUnloaded()
    {
    }

    public abstract bool CreateOrb(M3_Field field);

    public abstract int GetFishPriority(M3_Orb orb);
}
