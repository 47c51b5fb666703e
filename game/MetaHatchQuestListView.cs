/*
 * Lists a hatch quest and, while that quest is working, shows a hatch button that closes every
 * window and opens the egg hatching window with the quest.
 */
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;

public class MetaHatchQuestListView : MetaQuestListView
{
    [SerializeField] private Button m_hatchButton;

    /// <summary>
    /// Returns the current meta object.
    /// </summary>
    public new MetaHatchQuest GetObject()
    {
        return base.GetObject() as MetaHatchQuest;
    }

    public override bool AcceptsObject(MetaObject value)
    {
        return value == null || value is MetaHatchQuest;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        m_hatchButton?.onClick.AddListener(OnHatchClick);
    }

    protected override void OnChanged()
    {
        base.OnChanged();

        // A frozen view leaves the hatch button as it was.
        if (FreezeView)
        {
            return;
        }

        Utils.Helpers.SetActiveGameObject(m_hatchButton, GetObject() != null && GetObject().IsWorking);
    }

    private void OnHatchClick()
    {
        // The button is shown only for a present, working quest, so this handler reads GetObject()
        // without a null check.
        AM.Singleton<WindowManager>.Instance.CloseAllWindows(true);
        AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_HatchEgg>(GetObject());
    }
}
