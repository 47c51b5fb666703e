/*
 * Holds four inspector-filled groups of animation targets (scale, fade, slide and tween) and
 * exposes the arrays themselves to code that animates them.
 */
using UnityEngine;

public class MetaSpecialOfferWindowAnimationPrefab : MonoBehaviour
{
    [SerializeField]
    private Transform[] m_scaleAnimationObjects;

    [SerializeField]
    private CanvasGroup[] m_fadeAnimationObjects;
    
    [SerializeField]
    private SlidePanel[] m_slideAnimationObjects;
    
    [SerializeField]
    private TweenPanel[] m_tweenAnimationObjects;
    
    public Transform[] ScaleAnimationObjects => m_scaleAnimationObjects;

    public CanvasGroup[] FadeAnimationObjects => m_fadeAnimationObjects;
    
    public SlidePanel[] SlideAnimationObjects => m_slideAnimationObjects;
    
    public TweenPanel[] TweenAnimationObjects => m_tweenAnimationObjects;
}
