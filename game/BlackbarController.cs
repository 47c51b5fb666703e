/*
 * Shows or hides a list of slide panels together: on start they are set to the configured initial
 * state without animation, and the Show and Hide inspector buttons animate them.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlackbarController : MonoBehaviour 
{
    [SerializeField]
    bool m_initiallyHidden = true;
    [SerializeField]
    List<SlidePanel> m_blackbars = new List<SlidePanel>();

    void Start() 
    {
        if(m_initiallyHidden)
        {
            // Passing false for animate puts the bars in their initial state at once rather than
            // sliding them there.
            SetVisible(false, false);
        }
        else
        {
            SetVisible(true, false);
        }
    }

    [Sirenix.OdinInspector.Button]
    public void Show()
    {
        SetVisible(visible: true, animate: true);
    }

    [Sirenix.OdinInspector.Button]
    public void Hide()
    {
        SetVisible(visible: false, animate: true);
    }

    void SetVisible(bool visible, bool animate)
    {
        foreach (var blackbar in m_blackbars)
        {
            blackbar.SetVisible(visible, animate);
        }
    }
}
