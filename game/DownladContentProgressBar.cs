/*
 * Drives a progress bar and two error panels from the bundle manager's state, polled every frame.
 * Progress only moves forward between enables and is not updated while any error flag is set. The
 * flag value decides whether the connection panel or the out-of-space panel is shown.
 */
using AM.BundleSystem;
using UnityEngine;

public class DownladContentProgressBar : SimpleProgressBar
{
    [SerializeField]
    private GameObject m_connectionErrorGroup;
    
    [SerializeField]
    private GameObject m_outOfSpaceErrorGroup;

    /// <summary>
    /// Highest progress seen since the last enable; reset in OnEnable so a reopened bar starts from
    /// zero.
    /// </summary>
    private float m_currentProgress;

    private bool DownloadError
    {
        get
        {
            return AM.BundleSystem.BundleManager.Instance.ErrorFlags != BundleErrorFlags.None;
        }
    }

    private void OnEnable()
    {
        m_currentProgress = 0f;
    }

    private void Update()
    {
        UpdateProgress();
        UpdateErrorStatus();
    }

    private void UpdateProgress()
    {
        if ( DownloadError ) return;

        var progInfo = BundleManager.Instance.GetProgressForAllRequiredNow();
        // No progress info counts as complete, so the bar fills to 1.
        float progress = (progInfo != null) ? progInfo.Progress : 1f;

        // Keeps the bar from moving backwards: readings of 0.4 and then 0.3 still show 0.4.
        if ( progress > m_currentProgress )
        {
            m_currentProgress = progress;
        }

        SetProgress( m_currentProgress );
    }

    private void UpdateErrorStatus()
    {
        switch ( BundleManager.Instance.ErrorFlags )
        {
            case BundleErrorFlags.None:
                Utils.Helpers.SetActive(m_connectionErrorGroup, false );
                Utils.Helpers.SetActive(m_outOfSpaceErrorGroup, false );
                break;

            case BundleErrorFlags.ConnectionError:
            case BundleErrorFlags.Hash128Error:
            case BundleErrorFlags.DownloadError:
                Utils.Helpers.SetActive(m_connectionErrorGroup, true );
                Utils.Helpers.SetActive(m_outOfSpaceErrorGroup, false );
                break;

            case BundleErrorFlags.OutOfSpaceError:
                Utils.Helpers.SetActive(m_connectionErrorGroup, false );
                Utils.Helpers.SetActive(m_outOfSpaceErrorGroup, true );
                break;

            // This combined flag value leaves both panels as they were, and any other combination
            // matches no case and also changes nothing.
            case BundleErrorFlags.OutOfSpaceError | BundleErrorFlags.DownloadError:
                break;
        }
    }
}
