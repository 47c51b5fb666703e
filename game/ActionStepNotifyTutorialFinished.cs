/*
 * Action step that sets IsTutorialFinished to true on the configured meta object. The object is
 * resolved once and then cached.
 */
using System.Collections;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using LazyUtils;
using UnityEngine;
using AM.MetaSystem;

public class ActionStepNotifyTutorialFinished : AM.ActionSystem.ActionStep
{
    [SerializeField, ValidateInput("Validate")]
    private LazyMetaObject m_lazyMetaObject;

    private MetaObject _metaObject;
    private MetaObject metaObject
    {
        get
        {
            // The lookup is lazy; a null result is not cached, so it is retried on the next
            // access.
            if (_metaObject == null)
            {
                _metaObject = LazyUtils.LazyUtils.GetMetaObject<MetaObject>(m_lazyMetaObject);
            }

            return _metaObject;
        }
    }

    protected override IEnumerator OnRun()
    {
        // Only objects that already carry the property are changed; any other object is left
        // untouched.
        if (metaObject.HasProperty(MetaProperties.IsTutorialFinished))
        {
            metaObject.SetProperty(MetaProperties.IsTutorialFinished, true);
        }
        yield break;
    }

    [UsedImplicitly]
    private bool Validate(LazyMetaObject lazy)
    {
        // The inspector check fails both on an empty reference and on an object that lacks the
        // property.
        if (lazy == null)
        {
            return false;
        }

        return lazy.GetMetaObject<MetaObject>().HasProperty(MetaProperties.IsTutorialFinished);
    }
}
