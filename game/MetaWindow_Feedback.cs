/*
 * Reuses the simple information window layout, but fills its text and button label from its own
 * localized strings instead of from a passed context.
 */
using AM.Extensions;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using LinqToGameObject;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using AM;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_Feedback.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/MetaWindow_Feedback.unity")]
public class MetaWindow_Feedback : MetaWindow_SimpleInformation
{
    [Header("Information")]
    [SerializeField] private LocaleString m_message;

    [Header("Button")]
    [SerializeField] private LocaleString m_button;

    protected override void Start()
    {
        base.Start();

        // These are set after base.Start returns, so if the base writes these fields, these
        // strings win.
        Utils.Helpers.SetText(m_information, (string)m_message);
        Utils.Helpers.SetText(m_buttonText, (string)m_button);
    }
}
