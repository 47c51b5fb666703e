using System;
using System.Collections;
using System.Linq;
using AM.AudioSystem;
using AM.CameraSystem;
using UnityEngine;
using Sirenix.OdinInspector;
using TMPro;
using DG.Tweening;
using Unity.Linq;

public class NPCCommentCloud : MonoBehaviour
{
    // Fields
    //-------------------------------------------------------------------------------
    [Serializable]
    public class TextDisplayProperties
    {
        [SerializeField] private float Min = 3;
        [SerializeField] private float Max = 15;
        [SerializeField] private float LettersPerSecond = 9;
        
        // Methods
        //-------------------------------------------------------------------------------
        public float GetDurationForText(string text)
        {
            // Duration grows with text length and is clamped, for example 45 letters at 9 per
            // second gives 5 seconds, while 9 letters gives 1 and is clamped to 3.
            return Mathf.Clamp(text.Length / LettersPerSecond, Min, Max);
        }
    }
    
    [SerializeField]
    public TextDisplayProperties textDisplayProperties = default;
    public enum CommentCloudState { Hidden, Shown }
    /// <summary>
    /// The (if any) comment shown at the moment
    /// </summary>
    public string CurrentComment => m_text?.text;

    /// <summary>
    /// The state of the comment cloud
    /// </summary>
    public CommentCloudState State { get; private set; }

    private CommentCloudState m_state = CommentCloudState.Hidden;

    /// <summary>
    /// Time that takes for the cloud to show or hide
    /// </summary>
    public float ShowHideAnimationLength = 0.15f;

    /// <summary>
    /// Default comment cloud and text scale
    /// </summary>
    private readonly Vector3 m_minCloudScale = new Vector3(0.8f, 0.8f, 0.8f);

    public float DefaultFontSize = 20f;

    /// <summary>
    /// Used to adjust the height of the speech bubble,
    /// taking into account camera size fluctuations
    /// </summary>
    [Range(0f, 1f)]
    public float CloudHeightPercent = 0.15f;

    TextMeshProUGUI m_text;
    private Camera m_mapCamera;
    private bool m_isCloudResizing;
    private NPCAnimationLogic m_npcAnimationLogic;

    /// <summary>
    /// Cached reference to the canvas group component
    /// </summary>
    private CanvasGroup m_canvasGroup;

    /// <summary>
    /// Cached reference to the rect transform component
    /// </summary>
    private RectTransform m_rectTransform;
    

    // Methods
    //-------------------------------------------------------------------------------


    /// <summary>
    /// Shows the cloud with the given comment inside, with an animation.
    /// </summary>
    public void ShowComment(string comment, float customFontSize = -1)
    {
        // Any running show or hide coroutine is cancelled so the latest request wins.
        StopAllCoroutines();

        // Coroutines cannot start on an inactive object, so the state only changes when the cloud
        // can animate.
        if (isActiveAndEnabled)
        {
            StartCoroutine(ShowCommentCoroutine(comment, customFontSize));
            State = CommentCloudState.Shown;
        }
    }

    /// <summary>
    /// Hides the comment cloud with an animation.
    /// </summary>
    /// <param name="instant"></param>
    public void HideComment(bool instant = false)
    {
        StopAllCoroutines();

        if (!isActiveAndEnabled)        
            return;
        
        StartCoroutine(HideCloudCoroutine(instant));
        State = CommentCloudState.Hidden;
    }

    /// <summary>
    /// Shows the speech bubble where it currently is, with an animation.
    /// </summary>
    private IEnumerator ShowCloudCoroutine()
    {
        var localScale = GetAdjustedLocalScale();
        // Starts from 80% of the target scale and grows to full size while fading in.
        transform.localScale = Vector3.Scale(localScale, m_minCloudScale);
        transform.DOScale(localScale, ShowHideAnimationLength);
        yield return m_canvasGroup.DOFade(1, ShowHideAnimationLength).WaitForCompletion();
    }

    /// <summary>
    /// Hides the speech bubble with an animation (or not).
    /// </summary>
    /// <param name="instant">True if the speech bubble should be hidden instantly, 
    /// or false if it is to be hidden using an animation.</param>
    private IEnumerator HideCloudCoroutine(bool instant = false)
    {
        var localScale = GetAdjustedLocalScale();

        if (instant)
        {
            m_canvasGroup.alpha = 0;
            transform.localScale = Vector3.Scale(localScale, m_minCloudScale);
        }
        else
        {
            transform.DOScale(Vector3.Scale(localScale, m_minCloudScale), ShowHideAnimationLength);
            yield return  m_canvasGroup.DOFade(0, ShowHideAnimationLength).WaitForCompletion();
        }
    }

    private IEnumerator ShowCommentCoroutine(string comment, float customFontSize = -1)
    {
        if (m_text == null)
            yield break;

        m_text.text = comment;

        // A positive custom size overrides the font; otherwise DefaultFontSize is restored so the
        // size set by a previous comment does not carry over.
        if (customFontSize > 0)
        {
            m_text.fontSize = customFontSize;

        }
        else if (Math.Abs(m_text.fontSize - DefaultFontSize) > float.Epsilon)
        {
            m_text.fontSize = DefaultFontSize;
        }

        // Blocks the per-frame rescale in Update while the show tween animates the scale.
        m_isCloudResizing = true;
        yield return ShowCloudCoroutine();
        m_isCloudResizing = false;
    }

    // Unity Methods
    //-------------------------------------------------------------------------------


    private void Awake()
    {
        m_text = gameObject.DescendantsAndSelf().OfComponent<TextMeshProUGUI>().FirstOrDefault();

        m_canvasGroup = GetComponent<CanvasGroup>();
        // Starts fully transparent so nothing flashes before the camera is ready.
        m_canvasGroup.alpha = 0;
        m_rectTransform = GetComponent<RectTransform>();
    }

    private IEnumerator Start()
    {
        yield return CameraManager.WaitUntilInitialized();
        m_mapCamera = CameraManager.Instance.GetCamera(AMCameraType.MapCamera).CameraObject;
        // Applies the hidden pose only once the map camera is known, so the scale matches the
        // camera zoom.
        StartCoroutine(HideCloudCoroutine(true));
    }

    /// <summary>
    /// Returns the local scale that makes the cloud occupy CloudHeightPercent of the screen height.
    /// Orthographic size is half the view height, hence the factor of 2, for example 0.15 * 2 * 10
    /// = 3 world units.
    /// </summary>
    private Vector3 GetAdjustedLocalScale()
    {
        if (m_mapCamera == null && CameraManager.Initialized)
        {
            m_mapCamera = CameraManager.Instance.GetCamera(AMCameraType.MapCamera).CameraObject;
        }

        // Without a camera, unit scale is used.
        if (m_mapCamera == null)
            return Vector3.one;

        // The ratio local/lossy cancels the parents' scale, so the result is expressed in world
        // size. A zero lossy component or zero rect height would give an infinite scale.
        var initialLossyScale = new Vector3(
            transform.localScale.x / transform.lossyScale.x,
            transform.localScale.y / transform.lossyScale.y,
            transform.localScale.z / transform.lossyScale.z);

        var desiredHeight = (CloudHeightPercent * 2) * m_mapCamera.orthographicSize;
        return initialLossyScale * (desiredHeight / m_rectTransform.rect.height);
    }

    private void UpdateCloudScale()
    {
        transform.localScale = GetAdjustedLocalScale();
    }

    private void Update()
    {
        if (!m_isCloudResizing && CameraManager.Initialized)
        {
            UpdateCloudScale();
        }
    }

    // Methods (Odin)
    //-------------------------------------------------------------------------------

    [Button]
    private void ShowCloud()
    {
        StartCoroutine(ShowCloudCoroutine());
    }

    [Button]
    private void HideCloud()
    {
        StartCoroutine(HideCloudCoroutine());
    }
}
