/*
 * Runs tool power-ups on the match-3 board with a three-state machine. Selecting moves Idle to
 * Waiting and subscribes to field taps. A valid tap moves to Animating, publishes the field
 * through OnToolUsed, unsubscribes and uses up one unit. NotifyAnimationComplete returns to Idle.
 * OnInteract toggles selection, deselects other tools and reports through the inherited
 * m_onPowerUpInteract. The board's PowerUpActive flag is set on selection and cleared on deselect
 * or when the animation completes.
 */
using AM.WindowSystem;
using MetaModel;
using System;
using System.Linq;
using UniRx;

public class ToolsController : PowerUpsController
{
    /// <summary>
    /// Created on first request; taps handled before anyone subscribes are not published.
    /// </summary>
    public IObservable<M3_Field> OnToolUsed() { return m_onToolUse ?? (m_onToolUse = new Subject<M3_Field>()); }

    /// <summary>
    /// Queries the meta model on each access.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<MetaTool> s_tools => Meta.EarlyInstance.FindObjects<MetaTool>();
    private readonly ReactiveProperty<ToolState> m_state = new ReactiveProperty<ToolState>(ToolState.Idle);
    private Subject<M3_Field> m_onToolUse;

    /// <summary>
    /// Each access builds a new read-only wrapper over m_state.
    /// </summary>
    public ReadOnlyReactiveProperty<ToolState> State => m_state.ToReadOnlyReactiveProperty();
    public enum ToolState { Idle, Waiting, Animating }

    public static MetaTool GetSuggestedTool()
    {
        // Suggests the available, unlocked tool that is out of stock, earliest by UnlockOnLevel,
        // or null if there is none.
        return s_tools.Where(t => t.Available && !t.Locked && t.Count <= 0).OrderBy(t => t.UnlockOnLevel).FirstOrDefault();
    }

    public MetaTool GetObject()
    {
        return m_resource as MetaTool;
    }

    public override void OnInteract(object context = null)
    {
        // The base call opens the window for this Type and drops the context.
        base.OnInteract();

        if(m_state.Value == ToolState.Animating) // Disable all input until animation is finished
            return;

        // Disable all tools except clicked if some tool is currently in use
        if(AM.Singleton<MetaControllers>.EarlyInstance.Get<ToolsController>().Any(c => c.State.Value == ToolState.Animating) && Count() <= 0)
            return;

        var obj = GetObject();

        if(obj == null || !M3_Board.Instance.PowerUpPossible || !M3_Board.Instance.ReadyToPlay)
            return;

        // A locked tool only reports the interaction.
        if(obj.Locked)
        {
            m_onPowerUpInteract?.OnNext(obj);

            return;
        }

        if(m_state.Value == ToolState.Idle)
        {
            // PowerUpActive is set only when selection succeeded.
            if(TrySelect(obj)) // If could not select, refill candy-s shown. Stop tracking.
                M3_Board.Instance.PowerUpActive = true;
        }
        else if(m_state.Value == ToolState.Waiting) // Deselect if already selected
        {
            OnDeselect(obj);
            M3_Board.Instance.PowerUpActive = false;
        }

        if(obj.Selected) // If activated, deselect other tools
            DeselectOthers(obj);

        m_onPowerUpInteract?.OnNext(obj);
    }

    private bool TrySelect(MetaTool obj)
    {
        // With no stock and no free use, the purchase window opens for the refill bundle and the
        // state stays Idle.
        if(obj.Count <= 0 && !obj.IsFree)
        {
            if(AM.Singleton<WindowManager>.Initialized)
            {
                AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_PowerUpPurchase>(obj.RefillBundle);
            }

            return false;
        }

        if(!obj.EverSelected)
            obj.EverSelected = true;

        m_state.Value = ToolState.Waiting;
        // This subscription is removed again by OnDeselect or by a valid tap.
        M3_EventSystem.OnFieldTapped += FieldTapped;

        obj.Selected = true;

        return true;
    }
    private void OnDeselect(MetaTool obj)
    {
        m_state.Value = ToolState.Idle;
        M3_EventSystem.OnFieldTapped -= FieldTapped;
        obj.Selected = false;
    }

    /// <summary>
    /// Other tools are deselected through their own controllers, so their state and tap
    /// subscriptions reset too.
    /// </summary>
    private void DeselectOthers(MetaTool obj)
    {
        if(!AM.Singleton<MetaControllers>.Initialized)
            return;

        var metaControllers = AM.Singleton<MetaControllers>.Instance;
        foreach(var tool in s_tools)
        {
            if(tool == obj)
                continue;

            if(!tool.Selected)
                continue;

            (metaControllers.Get(tool.Type) as ToolsController)?.OnDeselect(tool);
        }
    }

    private void FieldTapped(M3_Field field)
    {
        // Invalid taps are ignored and the tool stays Waiting.
        if(!IsFieldValidTarget(field))
            return;

        var obj = GetObject();
        if(obj == null)
            return;

        obj.Selected = false;
        m_state.Value = ToolState.Animating;

        m_onToolUse?.OnNext(field);
        M3_EventSystem.OnFieldTapped -= FieldTapped;

        // Uses up stock only after subscribers have seen the tapped field.
        ConsumeOne();

        if(!obj.EverUsed)
            obj.EverUsed = true;

        // Clears the board's current field selection on the next Update frame.
        Observable.NextFrame(FrameCountType.Update).Subscribe(_ => M3_Input.Instance.DeselectCurrentField());
    }
    protected virtual bool IsFieldValidTarget(M3_Field field)
    {
        if(field == null || !field.CanKeepOrb)
            return false;

        switch(Type)
        {
            case MetaResourceType.Wand:
            {
                // A wand needs an orb with a non-negative colour, and a parrot needs a hammer
                // target. Other tools accept any field that can hold an orb.
                if(field.Orb == null || field.Orb.Color < 0)
                    return false;
                break;
            }
            case MetaResourceType.Parrot:
            {
                if(!field.IsHammerTarget())
                    return false;
                break;
            }
        }

        return true;
    }

    /// <summary>
    /// The animation side must call this; until then the state stays Animating and OnInteract
    /// ignores input.
    /// </summary>
    public void NotifyAnimationComplete()
    {
        M3_Board.Instance.PowerUpActive = false;// Resume tracking
        m_state.Value = ToolState.Idle;
    }

    private void ConsumeOne()
    {
        int consumeCount = 1;

        var obj = GetObject();
        if(obj == null)
            return;

        if(obj.IsFree)
        {
            // A free use takes zero, and the flag is cleared so only one use is free.
            consumeCount = 0;
            obj.IsFree = false;
        }

        Take(consumeCount);
    }
}
