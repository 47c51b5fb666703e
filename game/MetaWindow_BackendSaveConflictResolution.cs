/*
 * Lets the player pick between the local and the online save, showing coins, current level and
 * timestamp for each side from the Context. Picking a side opens the type-to-confirm window.
 * Confirming online first shows the restart notice, and only its continue button closes all three
 * windows and reports the result. Confirming local closes the confirmation and this window and
 * reports the result at once. While this window is open, scene input is blocked and, if enabled,
 * time is frozen, and both are undone on closing.
 */
using System;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/MetaWindow_BackendSaveConflictResolution.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Backend/MetaWindow_BackendSaveConflictResolution.unity")]
public class MetaWindow_BackendSaveConflictResolution : LandaBexWindow
{
    /// <summary>
    /// Filled in by the caller before opening; the window needs one to display both sides.
    /// </summary>
    internal class Context
    {
        public int     localCoins;
        public int     localCurrentLevel;
        /// <summary>
        /// Timestamps are kept in UTC and converted to local time only for display.
        /// </summary>
        public DateTime localTimestampUTC;
        
        public int     onlineCoins;
        public int     onlineCurrentLevel;
        public DateTime onlineTimestampUTC;

        /// <summary>
        /// Called once the choice is confirmed; the cancel path in OnCancelConfirm never calls it.
        /// </summary>
        public Action<Result> resultCallback;
    }

    internal enum Result
    {
        USE_LOCAL,
        USE_ONLINE,
    }

    [BoxGroup("Local save", true)]
    [LabelText("Coins")]
    [SerializeField]
    private TextMeshProUGUI m_localCoins;
    
    [BoxGroup("Local save", true)]
    [LabelText("Current level")]
    [SerializeField]
    private TextMeshProUGUI m_localCurrentLevel;
    
    [BoxGroup("Local save", true)]
    [LabelText("Timestamp")]
    [SerializeField]
    private TextMeshProUGUI m_localTimestamp;
    
    [BoxGroup("Online save", true)]
    [LabelText("Coins")]
    [SerializeField]
    private TextMeshProUGUI m_onlineCoins;
    
    [BoxGroup("Online save", true)]
    [LabelText("Current level")]
    [SerializeField]
    private TextMeshProUGUI m_onlineCurrentLevel;
    
    [BoxGroup("Online save", true)]
    [LabelText("Timestamp")]
    [SerializeField]
    private TextMeshProUGUI m_onlineTimestamp;
    
    [BoxGroup("Buttons", true)]
    [LabelText("Use local")]
    [SerializeField]
    private Button m_useLocalButton;
    
    [BoxGroup("Buttons", true)]
    [LabelText("Use online")]
    [SerializeField]
    private Button m_useOnlineButton;
    
    [BoxGroup("Other")]
    [LabelText("Pause game")]
    [SerializeField]
    private bool m_pauseGame = true;
    
    /// <summary>
    /// Holds the time scale from before the pause. Null means this window did not pause the game,
    /// so closing leaves Time.timeScale alone.
    /// </summary>
    private float? m_timeScaleBefore;
    
    public override void OnWindowOpening()
    {
        base.OnWindowOpening();
    
        // The direct cast fails on any other context type, and a null context throws at the first
        // field read. The timestamps below are shown with the "g" format, which is the current
        // culture's short date and short time.
        Context context = ( Context )GetContext();
    
        // Set local texts
        Utils.Helpers.SetText( m_localTimestamp, context.localTimestampUTC.ToLocalTime().ToString("g") );
        Utils.Helpers.SetText( m_localCurrentLevel, context.localCurrentLevel.ToString() );
        Utils.Helpers.SetText( m_localCoins, context.localCoins.ToString() );
        
        // Set saved texts
        Utils.Helpers.SetText( m_onlineTimestamp, context.onlineTimestampUTC.ToLocalTime().ToString("g") );
        Utils.Helpers.SetText( m_onlineCurrentLevel, context.onlineCurrentLevel.ToString() );
        Utils.Helpers.SetText( m_onlineCoins, context.onlineCoins.ToString() );
        
        // Add persistent listeners for the sync buttons
        Utils.Helpers.AddListenerOnClick( m_useLocalButton, () => { OnClick( Result.USE_LOCAL ); } );
        Utils.Helpers.AddListenerOnClick( m_useOnlineButton, () => { OnClick( Result.USE_ONLINE ); } );

        // Reset in OnWindowClosed, so scene input stays blocked for the whole time the window is
        // open.
        MetaSceneInputManager.isBlocked = true;
    }

    public override void OnWindowClosed()
    {
        MetaSceneInputManager.isBlocked = false;

        base.OnWindowClosed();
    }
    
    public override void OnWindowOpened()
    {
        base.OnWindowOpened();
        
        if ( m_pauseGame )
        {
            // Pausing happens once the window is fully opened and is undone when closing begins: a
            // scale of 1 becomes 0 and is set back to 1.
            m_timeScaleBefore = Time.timeScale;
            Time.timeScale = 0f;
        }
    }
    
    public override void OnWindowClosing()
    {
        base.OnWindowClosing();

        if ( m_timeScaleBefore.HasValue )
        {
            Time.timeScale = m_timeScaleBefore.Value;
            m_timeScaleBefore = null;
        }
    }

    private void OnClick( Result result )
    {
        // Nothing is decided here. The confirmation window reports back through OnConfirm or
        // OnCancelConfirm, and the lambda captures the chosen result.
        WindowManager.Instance.OpenWindow<MetaWindow_BackendCloudSaveConfirmation>(new MetaWindow_BackendCloudSaveConfirmation.Context 
        {
            IsOnlineSave = result == Result.USE_ONLINE,
            OnConfirmCallback = () => OnConfirm( result ),
            OnCancelCallback = OnCancelConfirm,
        });
    }

    private void OnConfirm( Result result )
    {
        // Open the resolution window
        if ( result == Result.USE_ONLINE )
        {                
            // Choosing online goes through the restart notice, and the result is reported only
            // after its continue button is pressed.
            WindowManager.Instance.OpenWindow<MetaWindow_BackendRestartNotice>(new MetaWindow_BackendRestartNotice.Context
            {
                ContinueCallback = () => 
                {
                    // Close the restart notice as well
                    MetaWindow_BackendRestartNotice metaWindowBackendRestartNotice = WindowManager.Instance.GetOpenWindow<MetaWindow_BackendRestartNotice>();
                    if ( metaWindowBackendRestartNotice != null )
                    {
                        metaWindowBackendRestartNotice.CloseWindow();
                    }
        
                    MetaWindow_BackendCloudSaveConfirmation metaWindowBackendCloudSaveConfirmation = WindowManager.Instance.GetOpenWindow<MetaWindow_BackendCloudSaveConfirmation>();
                    if ( metaWindowBackendCloudSaveConfirmation != null )
                    {
                        metaWindowBackendCloudSaveConfirmation.CloseWindow();
                    }
                    
                    // Close this resolution window
                    base.CloseWindow();
                    
                    // Return the result
                    if ( GetContext() is Context context )
                    {
                        // The result is reported after all three windows have been asked to close.
                        context.resultCallback?.Invoke(result);
                    }
                }
            });
        }
        // If using local save
        else if ( result == Result.USE_LOCAL )
        {
            // Close the window without confirming to restart the game from local
            MetaWindow_BackendCloudSaveConfirmation confirmWindow = WindowManager.Instance.GetOpenWindow<MetaWindow_BackendCloudSaveConfirmation>();
            // Choosing local skips the restart notice: the confirmation and this window close, and
            // the result is reported right away.
            if ( confirmWindow != null )
            {
                confirmWindow.CloseWindow();
            }
                
            // Close this resolution window
            base.CloseWindow();
                
            // Return the result
            if ( GetContext() is Context context )
            {
                context.resultCallback?.Invoke(result);
            }
        }
    }
    
    private void OnCancelConfirm()
    {
        // Cancelling closes only the confirmation window, so this window stays open for another
        // choice.
        MetaWindow_BackendCloudSaveConfirmation confirmWindow = WindowManager.Instance.GetOpenWindow<MetaWindow_BackendCloudSaveConfirmation>();
        if ( confirmWindow != null )
        {
            confirmWindow.CloseWindow();
        }
    }
    
    public override bool OnCancel()
    {
        // Returns true in every case, without calling the base implementation.
        return true;
    }
}
