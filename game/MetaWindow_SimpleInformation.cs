/*
 * Builds a window that shows information text and closes through configurable buttons, returning
 * true for a positive button and false for a negative one to whoever opened it, while its context
 * class carries the body and button strings.
 */
using AM;
using AM.BundleSystem;
using UniRx;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text shown in the window body and on its button.
/// </summary>
public class SimpleInformationWindowContext
{
    public string Information { get; set; }
    public string ButtonText { get; set; }

    /// <summary>
    /// Both strings are stored exactly as given, including null or empty values, with no checks.
    /// </summary>
    public SimpleInformationWindowContext(string information, string buttonText)
    {
        Information = information;
        ButtonText = buttonText;
    }
}


[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_SimpleInformation.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/MetaWindow_SimpleInformation.unity")]
public class MetaWindow_SimpleInformation : LandaBexWindow
{
    #region Inspector editor part

    [Header("Simple information properties")]
    [SerializeField] protected TMPro.TextMeshProUGUI m_information;
    [SerializeField] protected TMPro.TextMeshProUGUI m_buttonText;

    /// <summary>
    /// A button may sit in either array; its array alone decides which close value is sent.
    /// </summary>
    [SerializeField] private Button[] m_positiveCloseButtons;
    [SerializeField] private Button[] m_negativeCloseButtons;

    #endregion

    protected override void Start()
    {
        base.Start();
        // AddTo ties each subscription to this component, so they are disposed when it is
        // destroyed; an empty array adds no handlers.
        foreach (var button in m_positiveCloseButtons) button.OnClickAsObservable().Subscribe(CloseBtnPositive).AddTo(this);
        foreach (var button in m_negativeCloseButtons) button.OnClickAsObservable().Subscribe(CloseBtnNegative).AddTo(this);
    }

    #region Private declarations

    /// <summary>
    /// The positive and negative handlers differ only in the value passed back to whoever opened
    /// the window.
    /// </summary>
    private void CloseBtnPositive(Unit _) => CloseWindow(true);

    private void CloseBtnNegative(Unit _) => CloseWindow(false);
    
    #endregion
}
