using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Meta open window by user view
/// </summary>
public class MetaOpenWindowByUserView : MetaOpenWindowWithQueueView
{
    #region Meta

    [BoxGroup("Context")]
    [SerializeField] private bool m_openedByUser = true;
    
    #endregion

    protected override object GetContext()
    {
	    // The boolean is boxed and handed to the window as its context object.
	    return m_openedByUser;
    }
}
