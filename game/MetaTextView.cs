/*
 * Sets a label to a localized string resolved with the view's ResolveKey, refreshing at the
 * moments the chosen refresh type selects.
 */
using AM.LocaleSystem;
using AM.MetaSystem;
using TMPro;
using UnityEngine;

public class MetaTextView : MetaView<MetaObject>
{
    [SerializeField] private LocaleString m_text;
    [SerializeField] private TextMeshProUGUI m_label;
    [SerializeField] private MetaTextViewRefreshType m_refreshType;

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        // Object resolves only when a new object is assigned, Runtime on each change notification,
        // Update every frame.
        if (m_refreshType == MetaTextViewRefreshType.Object)
        {
            RefreshLabel();
        }
    }

    protected override void OnChanged()
    {
        base.OnChanged();

        if (m_refreshType == MetaTextViewRefreshType.Runtime)
        {
            RefreshLabel();
        }
    }

    /// <summary>
    /// Unity calls this every frame, so the Update type resolves the text again every frame even
    /// when nothing has changed.
    /// </summary>
    private void Update()
    {
        if (m_refreshType == MetaTextViewRefreshType.Update)
        {
            RefreshLabel();
        }
    }

    private void RefreshLabel()
    {
        // With no locale string assigned, null is passed on as the text.
        Utils.Helpers.SetText(m_label, m_text?.Resolve(ResolveKey));
    }
}
