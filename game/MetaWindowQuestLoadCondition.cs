/*
 * Adapts a quest condition to the window-load condition interface: IsTrue is true only once the
 * inherited reactive value has been set and is true, and every value that reactive source
 * publishes is passed on through OnStateChanged.
 */
using System;
using AM;
using AM.WindowSystem;
using MetaModel;
using UniRx;

public class MetaWindowQuestLoadCondition : MetaConditionQuest, IWindowLoadCondition
{
    public bool IsTrue()
    {
        return base.IsTrue.HasValue && base.IsTrue.Value;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        
        // Each value published after base initialization reaches the OnStateChanged listeners; if
        // no listener is attached, the value is dropped.
        base.IsTrue.Subscribe(v => OnStateChanged?.Invoke(v));
    }

    public event Action<bool> OnStateChanged;
}
