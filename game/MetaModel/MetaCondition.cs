/*
 * Base for conditions that publish a boolean through the reactive IsTrue. Initialize creates
 * IsTrue if needed and runs the subclass's OnInitialize at most once, until MetaAwake clears the
 * flag and swaps in a fresh false IsTrue.
 */
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;

namespace MetaModel
{
    [WorkbookLoad("Conditions")]
    [WorkbookAssetPath("Conditions")]
    public abstract class MetaCondition : MetaObject
    {
        private bool m_initialized = default;

        public bool Initialized => m_initialized;
        public ReactiveProperty<bool> IsTrue { get; protected set; }


        public void Initialize()
        {
            // IsTrue is created before the guard so OnInitialize can always write to it, even if
            // MetaAwake never ran.
            if (IsTrue == null)
            {
                IsTrue = new ReactiveProperty<bool>(false);
            }

            if (m_initialized)
            {
                return;
            }

            m_initialized = true;
            OnInitialize();
        }

        [UsedImplicitly]
        protected void MetaAwake()
        {
            m_initialized = false;
            IsTrue = new ReactiveProperty<bool>(false);
        }

        protected abstract void OnInitialize();
    }
}
