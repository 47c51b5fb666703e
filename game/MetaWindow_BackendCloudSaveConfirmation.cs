/*
 * Shows a type-to-confirm dialog for choosing either the online or the local save. The Context
 * passed on opening picks the set of objects, the input field and the localized confirmation
 * string. Each edit or submit in either input field is compared with that string and fires the
 * invalid or the valid UnityEvent. The confirm and cancel buttons only forward to the Context's
 * callbacks, so acting on the choice and closing the window are left to the caller.
 */
using AM;
using AM.LocaleSystem;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using AM.MetaSystem;
using TMPro;
using Sirenix.OdinInspector;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_BackendCloudSaveConfirmation.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Backend/MetaWindow_BackendCloudSaveConfirmation.unity")]
public class MetaWindow_BackendCloudSaveConfirmation : LandaBexWindow
{
    /// <summary>
    /// Passed in when the window is opened; IsOnlineSave selects the cloud variant, and the
    /// callbacks are looked up again on each click.
    /// </summary>
    public class Context
    {
        public bool    IsOnlineSave;
        public Action  OnConfirmCallback;
        public Action  OnCancelCallback;
    }
    
    [BoxGroup("Cloud save")]
    [LabelText("Active objects")]
    [SerializeField]
    private GameObject[] m_cloudActiveObjects;
    
    [BoxGroup("Cloud save")]
    [LabelText("Input field")]
    [SerializeField]
    private TMP_InputField m_cloudInputField;

    [BoxGroup("Cloud save")]
    [LabelText("Confirmation string")]
    [SerializeField]
    private LocaleString m_cloudConfirmString;
    
    [BoxGroup("Local save")]
    [LabelText("Active objects")]
    [SerializeField]
    private GameObject[] m_localActiveObjects;
    
    [BoxGroup("Local save")]
    [LabelText("Input field")]
    [SerializeField]
    private TMP_InputField m_localInputField;

    [BoxGroup("Local save")]
    [LabelText("Confirmation string")]
    [SerializeField]
    private LocaleString m_localConfirmString;

    [BoxGroup("Buttons")] [LabelText("Confirm")] [SerializeField]
    private Button m_confirmButton;

    [BoxGroup("Buttons")] [LabelText("Cancel")] [SerializeField]
    private Button[] m_cancelButtons;

    [SerializeField]
    private UnityEvent m_onInputInvalid;
    [SerializeField]
    private UnityEvent m_onInputValid;
    
    /// <summary>
    /// Copied from the Context on opening and used by every validation; if no Context is given, it
    /// keeps its previous value, which is false on first use.
    /// </summary>
    private bool m_isOnlineSave;
    
    public override void OnWindowOpening()
    {
        base.OnWindowOpening();

        // Context
        if ( GetContext() is Context context )
        {
            m_isOnlineSave = context.IsOnlineSave;
        }
        
        // UI
        Utils.Helpers.SetActive( m_localActiveObjects, !m_isOnlineSave );
        // Only the objects of the chosen save are shown.
        Utils.Helpers.SetActive( m_cloudActiveObjects, m_isOnlineSave );

        // Main button
        Utils.Helpers.AddListenerOnClick( m_confirmButton, OnConfirmClicked );

        // Cancel button
        if ( m_cancelButtons != null )
        {
            foreach ( var cancelButton in m_cancelButtons )
            {
                Utils.Helpers.AddListenerOnClick( cancelButton, OnCancelClicked );
            }
        }

        // Input field
        if ( m_localInputField != null )
        {
            // Both fields feed the same handlers; which confirmation string applies is decided by
            // m_isOnlineSave, not by the field that raised the event.
            m_localInputField.onValueChanged.AddListener( OnInputChanged );
            m_localInputField.onSubmit.AddListener( OnInputSubmit );
        }
        
        if ( m_cloudInputField != null )
        {
            m_cloudInputField.onValueChanged.AddListener( OnInputChanged );
            m_cloudInputField.onSubmit.AddListener( OnInputSubmit );
        }
    }

    private void OnInputSubmit( string inputText )
    {
        ValidateInputAnSendEvents( inputText );
    }

    private void OnInputChanged( string inputText )
    {
        ValidateInputAnSendEvents( inputText );
    }

    private void ValidateInputAnSendEvents( string inputText )
    {
        // Read on every check rather than cached at opening. Blank input is always invalid;
        // otherwise the match is ordinal and ignores case, so typing "confirm" would match a
        // string of "CONFIRM" but " confirm" with a leading space would not.
        string confirmString = m_isOnlineSave ? m_cloudConfirmString.text : m_localConfirmString.text;

        // Compare the inputted text with what the target string is and execute the corresponding event
        if ( string.IsNullOrWhiteSpace( inputText ) || !confirmString.Equals( inputText, StringComparison.OrdinalIgnoreCase ) )
        {
            m_onInputInvalid.Invoke();
        }
        else
        {
            m_onInputValid.Invoke();
        }
    }
    
    private void OnConfirmClicked()
    {
        // Context
        if ( GetContext() is Context context )
        {
            // The callback is optional; a missing Context or a missing callback makes the click do
            // nothing.
            context.OnConfirmCallback?.Invoke();
        }
    }
    
    private void OnCancelClicked()
    {
        // Context
        if ( GetContext() is Context context )
        {
            context.OnCancelCallback?.Invoke();
        }
    }
}
