/*
 * Fades a full-screen canvas group in and out around screen switches. The hide coroutine activates
 * the group and fades it to opaque, and the show coroutine fades it back to transparent and then
 * deactivates it. Initialization waits for MetaManager before running the base setup, and the
 * group starts hidden.
 */
using System.Collections;
using AM.MetaSystem;
using AM.ScreenSystem;
using DG.Tweening;
using UnityEngine;

public class CanvasScreenManager : ScreenManager<CanvasScreenManager>
{
    [SerializeField] private CanvasGroup m_FadeGroup;
    
    [SerializeField]
    private float m_FadeTime = 0.15f;

    protected override IEnumerator OnInitialize()
    {
        // Base initialization does not start until MetaManager reports that it is initialized.
        yield return MetaManager.WaitUntilInitialized();
        yield return base.OnInitialize();
    }

    protected override void OnAfterInitialize()
    {
        base.OnAfterInitialize();
        
        if (m_FadeGroup != null)
        {
            // Starting at alpha 0 makes the first fade to 1 begin from fully transparent.
            m_FadeGroup.alpha = 0;
            m_FadeGroup.gameObject.SetActive(false);
        }
    }

    protected override IEnumerator ScreenHideAnim(AM.ScreenSystem.Screen from, AM.ScreenSystem.Screen to)
    {
        // Without a fade group, screens switch with no animation.
        if(m_FadeGroup == null) yield break;
       
        m_FadeGroup.gameObject.SetActive(true);
        yield return m_FadeGroup.DOFade(1, m_FadeTime).WaitForCompletion();    
    }

    protected override IEnumerator ScreenShowAnim(AM.ScreenSystem.Screen from, AM.ScreenSystem.Screen to)
    {
        if(m_FadeGroup == null) yield break;

        yield return m_FadeGroup.DOFade(0, m_FadeTime).WaitForCompletion();

        m_FadeGroup.gameObject.SetActive(false);
    }
}
