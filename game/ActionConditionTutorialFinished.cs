/*
 * A condition that reads the IsTutorialFinished property from a configured meta object and is true
 * only when the property exists and holds true. The object is looked up once and cached in
 * _metaObject; a null lookup is retried on the next access. The inspector validator accepts only
 * objects that carry that property.
 */
using AM.MetaSystem;
using JetBrains.Annotations;
using LazyUtils;
using Sirenix.OdinInspector;
using UnityEngine;

public class ActionConditionTutorialFinished : ActionCondition {
    [SerializeField] [ValidateInput(nameof(Validate))]
    private LazyMetaObject m_lazyMetaObject;

    private MetaObject _metaObject;

    private MetaObject metaObject {
        get {
            if (_metaObject == null) {
                _metaObject = m_lazyMetaObject.GetMetaObject<MetaObject>();
            }

            return _metaObject;
        }
    }

    protected override bool IsTrue() {
        return metaObject.HasProperty(MetaProperties.IsTutorialFinished) &&
               metaObject.GetProperty<bool>(MetaProperties.IsTutorialFinished);
    }

    [UsedImplicitly]
    private bool Validate(LazyMetaObject lazy) {
        if (lazy == null) {
            return false;
        }

        return lazy.GetMetaObject<MetaObject>().HasProperty(MetaProperties.IsTutorialFinished);
    }
}
