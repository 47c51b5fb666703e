/*
 * Lets the player rename an object. A context struct carries the object, the window title and
 * optional callbacks for a confirmed name or a cancel. Start reads that context and fills the
 * input field with the current name and the title. Both Enter at the end of an edit and every OK
 * button run the same commit steps: write the name back, close the top window, then invoke the
 * named callback. Cancelling runs the cancel callback before the base cancel.
 */
using UnityEngine;
using UnityEngine.UI;
using AM;
using AM.WindowSystem;
using TMPro;
using Utils;

/// <summary>
/// Passed as the window context and unboxed in Start, so the window works on its own copy of the
/// struct.
/// </summary>
internal struct NameObjectContext
{
    public string Title;
    public NameObject NameObject;
    public System.Action OnNamedAction;
    public System.Action OnCancelAction;

    public NameObjectContext(string title, NameObject nameObject, System.Action onNamedAction = null, System.Action onCancelAction = null)
    {
        Title = title;
        NameObject = nameObject;
        OnNamedAction = onNamedAction;
        OnCancelAction = onCancelAction;
    }
}

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_NameObject.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_NameObject.unity")]
public class MetaWindow_NameObject : LandaBexWindow
{
    [Header("Name object properties")]
    NameObjectContext m_nameObject;

    [SerializeField] private InputField m_inputField;
    [SerializeField] private Button[] m_okButtons;
    [SerializeField] private TextMeshProUGUI m_title;

    protected override void Start()
    {
        base.Start();
        m_nameObject = (NameObjectContext)context;
        if (m_inputField != null)
        {
            m_inputField.onEndEdit.AddListener(text => { OnEndEdit(); });
        }

        Helpers.SetText(m_inputField, m_nameObject.NameObject.ObjectName);
        Helpers.SetText(m_title, m_nameObject.Title);

        foreach (var okButton in m_okButtons)
        {
            Helpers.AddListenerOnClick(okButton, OnClose);
        }
        m_inputField.ActivateInputField();
    }

    void OnEndEdit()
    {
        // An empty entry commits nothing and leaves the window open.
        if (m_inputField.text.Length == 0)
            return;
        // onEndEdit also fires when focus is lost, so the name is committed only if Enter was
        // pressed this frame.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            m_nameObject.NameObject.ObjectName = m_inputField.text;
            WindowManager.Instance.GetTopWindow().CloseWindow();
            m_nameObject.OnNamedAction?.Invoke();
        }
    }

    void OnClose()
    {
        if (m_inputField.text.Length == 0)
        {
            return;
        }
        m_nameObject.NameObject.ObjectName = m_inputField.text;
        WindowManager.Instance.GetTopWindow().CloseWindow();
        m_nameObject.OnNamedAction?.Invoke();
    }

    public override bool OnCancel()
    {
        m_nameObject.OnCancelAction?.Invoke();
        return base.OnCancel();
    }
}
