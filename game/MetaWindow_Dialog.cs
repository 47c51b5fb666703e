/*
 * Dialog window that plays the DialogWindowConversation passed in as its context. When opened, it
 * builds a DialogStepSequence, runs its Play coroutine and updates the bubble and character slots
 * each time a step starts. When playback finishes or skip-all is pressed, it hides the buttons and
 * the bubble, waits for the bubble's animation, closes and fires the dialog end event. Cancel
 * input is registered only while the window is open, and it acts like the next-step button while a
 * sequence exists.
 */
using UnityEngine;
using System.Collections;
using AM.Utils;
using AM;
using AM.WindowSystem;
using UnityEngine.UI;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_Dialog.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_Dialog.unity")]
public class MetaWindow_Dialog : Window, IInputCancelPriorityHandler, IInputCancelHandler
{
    [SerializeField] private DialogWindowBubble m_dialogBubble;
    [SerializeField] private Button m_skipAllButton;
    [SerializeField] private Button m_nextStepButton;
    private DialogWindowSlot[] m_slots;
    private DialogStepSequence m_stepSequence;

    protected void Awake()
    {
        m_slots = GetComponentsInChildren<DialogWindowSlot>();
        DeactivateSkipButtons();
        if (m_skipAllButton != null)
        {
            m_skipAllButton.onClick.AddListener(SkipAllSteps);
        }

        if (m_nextStepButton != null)
        {
            m_nextStepButton.onClick.AddListener(SkipStep);
        }
    }
    
    public override void OnWindowClosed()
    {
        InputManager.RemCancelHandler(this);
    }

    public override void OnWindowOpening()
    {
        InputManager.AddCancelHandler(this);
    }

    public override void OnWindowOpened()
    {
        base.OnWindowOpened();
        // Events are subscribed before Play starts, because the first StepStartPlaying fires
        // during the coroutine's first synchronous run.
        m_stepSequence = new DialogStepSequence((DialogWindowConversation)context);

        EventsManager.Instance.FireOnDialogStart((DialogWindowConversation)context);
        m_stepSequence.StepStartPlaying += OnStepStartPlaying;
        m_stepSequence.PlayFinished     += OnPlayFinished;
        StartCoroutine(m_stepSequence.Play());
        
        if(m_skipAllButton)
            m_skipAllButton.gameObject.SetActive(true);
    }
    
    private void OnStepStartPlaying(IDialogStep step)
    { 
        StartCoroutine(ShowDialogCoroutine(step));
    }

    private void OnPlayFinished()
    {
        DeactivateSkipButtons();
        StartCoroutine(CloseDialog());
    }

    /// <summary>
    /// Coroutine for showing and animation of the dialog.
    /// </summary>
    public IEnumerator ShowDialogCoroutine(IDialogStep step)
    {
        if (m_nextStepButton)
            m_nextStepButton.gameObject.SetActive(false);

        ShowBubbleAndSlots(step);

        // The next-step button stays hidden for 0.2 seconds after each step starts, then appears
        // only if that step is skippable.
        yield return new WaitForSeconds(0.2f);

        if (m_nextStepButton)
            m_nextStepButton.gameObject.SetActive(step.StepData.isSkippable);

    }

    private void ShowBubbleAndSlots(IDialogStep step)
    {
        if (step.StepData.hideDialog)
        {
            m_dialogBubble.Hide();
            foreach (var slot in m_slots)
                slot.ChangeCharacterPositionBack();
            return;
        }
        
        foreach (var slot in m_slots)
        {
            var charSet = false;
            foreach (var character in step.StepData.m_characters)
                charSet |= slot.SetCharacter(character, !m_dialogBubble.IsVisible);
            if (!charSet)
                slot.ChangeCharacterPositionBack();
        }

        m_dialogBubble.Show(step.StepData.text);
    }

    private void SkipAllSteps()
    {
        DeactivateSkipButtons();
        // Stopping coroutines ends the running Play and any pending step display before the
        // remaining steps are skipped in one pass.
        StopAllCoroutines();
        m_stepSequence.SkipAllSteps(this);
        StartCoroutine(CloseDialog());
    }

    private void SkipStep()
    {
        // The first press finishes the text reveal; only a later press skips the step.
        if (m_dialogBubble.IsAnimatingText())
        {
            m_dialogBubble.StopAnimatingText();
        }
        else
        {
            m_stepSequence?.SkipStep();
        }
    }

    /// <summary>
    /// Hides dialog gracefully and closes this window.
    /// </summary>
    private IEnumerator CloseDialog()
    {
        // Clearing the sequence makes later cancel input and SkipStep do nothing while the window
        // closes.
        m_stepSequence = null;
        
        // Hiding bubble
        m_dialogBubble.Hide();
        while (m_dialogBubble.IsAnimating)
        {
            yield return null;
        }

        // Close window
        CloseWindow();
        
        EventsManager.Instance.FireDialogEnd((DialogWindowConversation)context);
    }

    private void DeactivateSkipButtons()
    {
        if (m_skipAllButton)
            m_skipAllButton.gameObject.SetActive(false);

        if (m_nextStepButton)
            m_nextStepButton.gameObject.SetActive(false);
    }

    public override bool OnCancel()
    {
        if (m_stepSequence != null)
        {
            SkipStep();
        }

        return true;
    }

    public int GetCancelPriority()
    {
        return 1;
    }
}
