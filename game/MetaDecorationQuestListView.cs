/*
 * Lists a decoration quest and, while that quest is working, shows a select button that closes
 * every window and opens decoration selection for the quest's selectable decoration.
 */
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;

public class MetaDecorationQuestListView : MetaQuestListView
{
    [SerializeField] private Button m_selectButton;

    /// <summary>
    /// Returns the current meta object.
    /// </summary>
    public new MetaDecorationQuest GetObject()
    {
        return base.GetObject() as MetaDecorationQuest;
    }

    public override bool AcceptsObject(MetaObject value)
    {
        return value == null || value is MetaDecorationQuest;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        if (m_selectButton != null)
        {
            m_selectButton.onClick.AddListener(OnSelectClick);
        }
    }

    protected override void OnChanged()
    {
        base.OnChanged();

        // While the view is frozen, the select button keeps whatever visibility it had before.
        if (FreezeView)
        {
            return;
        }

        m_selectButton?.gameObject.SetActive(GetObject() != null && GetObject().IsWorking);
    }

    private void OnSelectClick()
    {
        // The button is shown only for a present, working quest, so this handler reads GetObject()
        // without checking it for null.
        AM.Singleton<WindowManager>.Instance.CloseAllWindows(true);
        AM.Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_DecorationSelection>(
            new DecorationSelectionContext(GetObject().SelectableDecoration, false));
    }
}
