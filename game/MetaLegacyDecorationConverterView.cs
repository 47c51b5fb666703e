/*
 * Moves a legacy decoration out of Default state once the configured quest has finished, by
 * selecting a default variant and finishing its build. If no default variant can be set, nothing
 * changes.
 */
using AM.MetaSystem;
using MetaModel;
using UnityEngine;

public class MetaLegacyDecorationConverterView : MetaView<MetaDecorationWithVariants>
{
    [SerializeField] private LazyMetaObject m_lazyUnlockQuest;

    protected override void OnObjectChanged()
    {
        var decoration = GetObject();

        if (decoration == null || m_lazyUnlockQuest == null)
            return;

        var quest = m_lazyUnlockQuest.MetaObject as MetaQuest;

        if (quest == null)
            return;

        if (decoration.DecorationState == MetaDecoration.State.Default && quest.IsFinished)
        {
            if (decoration.TrySetDefaultSelectedVariant())
                decoration.FinishBuilding();
        }
    }
}
