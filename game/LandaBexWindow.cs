using AM.AudioSystem;
using AM.WindowSystem;

using DG.Tweening;

using System.Collections;

using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Base window that plays shared scale, fade, slide and tween animations with sounds and reports
/// closure through an event.
/// </summary>
public abstract class LandaBexWindow : AM.WindowSystem.Window
{
    //DEFAULT ANIMATION PARAMETERS
    protected const float DefaultOpeningAnimTime = 0.2f;
    protected const float DefaultClosingAnimTime = 0.2f;
    private const Ease DefaultOpeningAnimEase = Ease.OutExpo;
    private const Ease DefaultClosingAnimEase = Ease.InExpo;
    
    //THESE ARE USED FOR UI ANIMATIONS
    public Transform[] ScaleAnimationObjects;
    public CanvasGroup[] FadeAnimationObjects;
    public SlidePanel[] SlideAnimationObjects;
    public TweenPanel[] TweenAnimationObjects;

    [SerializeField]
    private AudioSample m_openSound = null;
    [SerializeField]
    private AudioSample m_closeSound = null;
    
    private System.Guid m_windowInstanceGuid;
    
    //performs the window oppining animation
    public override IEnumerator WindowOpeningAnim()
    {
        // The wait is the longest of all animations; it stays 0 if every array is empty, so
        // opening finishes at once.
        float animTime = 0;

        // The arrays must be non-null; a missing array throws here.
        for (int i = 0; i < ScaleAnimationObjects.Length; i++)
        {
            //Set the object to "minimum" position
            ScaleAnimationObjects[i].localScale = Vector3.zero;
            //Animate the objects to their default position
            ScaleAnimationObjects[i].DOScale(1, DefaultOpeningAnimTime).SetEase(DefaultOpeningAnimEase).SetUpdate(true);
        }

        for (int i = 0; i < FadeAnimationObjects.Length; i++)
        {
            //Set the object's opacity to "minimum"
            FadeAnimationObjects[i].alpha = 0;
            //Animate the objects to their default opacity
            FadeAnimationObjects[i].DOFade(1, DefaultOpeningAnimTime).SetUpdate(true);
        }

        if (ScaleAnimationObjects.Length > 0 || FadeAnimationObjects.Length > 0)
            animTime = DefaultOpeningAnimTime;

        for (int i = 0; i < SlideAnimationObjects.Length; i++)
        {
            //Set the object to "minimum" position
            SlideAnimationObjects[i].SetVisible(false, false);
            //Animate the objects to their default position
            SlideAnimationObjects[i].SetVisible(true, true);
            animTime = Mathf.Max(SlideAnimationObjects[i].ShowAnimationTime, animTime);
        }

        for (int i = 0; i < TweenAnimationObjects.Length; i++)
        {
            //Set the object to "minimum" position
            TweenAnimationObjects[i].SetVisible(false, false);
            //Animate the objects to their default position
            TweenAnimationObjects[i].SetVisible(true, true);
            animTime = Mathf.Max(TweenAnimationObjects[i].ShowAnimationTime, animTime);
        }

        // The sound starts together with the animations rather than after them.
        AudioManager.PlayOnce(m_openSound);

        // The wait uses unscaled time, like the tweens, so it also ends at time scale 0.
        yield return new WaitForSecondsRealtime(animTime);
    }

    /// <inheritdoc />
    public override void OnWindowOpened()
    {
        base.OnWindowOpened();

        // A new identifier is made on every open, so it tells apart successive openings of the
        // same window object.
        m_windowInstanceGuid = System.Guid.NewGuid();
    }

    
    //performs the window closing animation
    public override IEnumerator WindowClosingAnim()
    {
        float animTime = 0;
        
        for (int i = 0; i < ScaleAnimationObjects.Length; i++)
        {
            //Animate the objects to their default position
            ScaleAnimationObjects[i].DOScale(0, DefaultClosingAnimTime).SetEase(DefaultClosingAnimEase).SetUpdate(true);           
        }

        for (int i = 0; i < FadeAnimationObjects.Length; i++)
        {
            //Animate the objects to their default opacity
            FadeAnimationObjects[i].DOFade(0, DefaultClosingAnimTime).SetUpdate(true);
        }
        
        // Closing starts from the current scale and alpha, with no reset, unlike opening.
        if (ScaleAnimationObjects.Length > 0f || FadeAnimationObjects.Length > 0)
            animTime = DefaultClosingAnimTime;

        for (int i = 0; i < SlideAnimationObjects.Length; i++)
        {
            //Set the object to "minimum" position
            SlideAnimationObjects[i].SetVisible(false, true);
            animTime = Mathf.Max(SlideAnimationObjects[i].HideAnimationTime, animTime);
        }
        
        for (int i = 0; i < TweenAnimationObjects.Length; i++)
        {
            //Set the object to "minimum" position
            TweenAnimationObjects[i].SetVisible(false, true);
            animTime = Mathf.Max(TweenAnimationObjects[i].HideAnimationTime, animTime);
        }

        AudioManager.PlayOnce(m_closeSound);

        yield return new WaitForSecondsRealtime(animTime);
    }

    /// <inheritdoc />
    public override void OnWindowClosed()
    {
        base.OnWindowClosed();

        // Listeners of WindowClosed run after the base closed handling.
        WindowClosed.Invoke();
    }

    /// <inheritdoc />
    protected override void CloseWindow(object returnValue, bool animate)
    {
        // Ignored unless fully opened, so repeated close requests during an animation do nothing.
        if (state != State.OPENED)
            return;

        WindowManager.Instance.CloseWindow(this, returnValue, animate);
    }

    /// <summary>
    /// Gets the context for this window.
    /// </summary>
    /// <returns>Context</returns>
    public object GetContext()
    {
        return context;
    }

    /// <summary>
    /// Invoked when the window goes into closed state.
    /// </summary>
    public UnityEvent WindowClosed = new UnityEvent();
}
