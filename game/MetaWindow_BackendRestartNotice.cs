/*
 * Shows a notice with a single continue button whose click forwards to the ContinueCallback of the
 * Context given on opening. The window does not close itself on that click and leaves closing to
 * the callback.
 */
using AM;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using Sirenix.OdinInspector;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_BackendRestartNotice.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Backend/MetaWindow_BackendRestartNotice.unity")]
public class MetaWindow_BackendRestartNotice : LandaBexWindow
{
    public class Context
    {
        public Action  ContinueCallback;
    }
    
    [LabelText("Continue")]
    [SerializeField]
    private Button m_continueButton;
    
    public override void OnWindowOpening()
    {
        Utils.Helpers.AddListenerOnClick( m_continueButton, OnContinueClicked );
    }

    public override bool OnCancel()
    {
        // Returns true in every case, without deferring to the base implementation.
        return true;
    }

    public void OnContinueClicked()
    {
        if ( GetContext() is Context context )
        {
            context.ContinueCallback?.Invoke();
        }
    }
}
