/*
 * Shows how far a level path has progressed by setting a progress bar on every change.
 */
using UnityEngine;
using AM.MetaSystem;
using Utils;

public class MetaAlternativePathProgressBarView : MetaView<MetaLevelPath>
{
    [SerializeField] SimpleProgressBar m_progressBar;

    protected override void OnChanged()
    {
        var path = GetObject();
        if(path == null)
            return;

        if(m_progressBar != null)
            m_progressBar.SetProgress((float)(path.CurrLevelNumber-1) / (float)path.PathLevelCount, true);
    }
}
