/*
 * Drives a tutorial overlay made of an input blocker, a fading dimmer with an optional alpha-mask
 * cut-out, and a container that holds outside UI elements, moved or copied in, to highlight them.
 * The shared canvas stays active while either the fader or the blocker is on. The fader uses the
 * mask material whenever the mask is enabled. World positions are turned into canvas positions
 * through the main camera and then shifted by sprite and mask pivots. OnInitialize hides
 * everything, and ClearExternalElements returns moved elements to their old parents.
 */
using System.Collections;
using System.Collections.Generic;
using AM;
using AM.CameraSystem;
using AM.Extensions;
using DG.Tweening;
using Sirenix.OdinInspector;
using ToJ;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mask = ToJ.Mask;

public class TutorialHelperManager : Singleton<TutorialHelperManager>
{
    public enum ExternalElementAddType
    {
        Move, Instantiate
    }

    /// <summary>
    /// Holds what ClearExternalElements needs to undo an addition. Moved elements keep their
    /// previous parent and world position; copies store neither, because they are destroyed.
    /// </summary>
    private struct ExternalElementData
    {
        public Transform PreviousParent;
        public Vector3 PreviousPosition;
        public bool AutoActivation;
        public ExternalElementAddType AddType;
    }

    [Header("General")]
    [SerializeField]
    private Canvas m_mainCanvas;

    [Header("Input blocker")]
    [SerializeField]
    private Button m_inputBlocker;

    [Header("Fader")]
    [SerializeField]
    private CanvasGroup m_fader;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float m_fadeValue = 0.5f;
    [SerializeField]
    private float m_fadeDuration = 0.3f;
    [Header("Fader mask")]
    [SerializeField]
    private Mask m_alphaMask;
    [SerializeField]
    private Sprite m_defaultMask;
    [SerializeField]
    private Material m_alphaMaskMaterial;

    [Header("External elements")]
    [SerializeField]
    private CanvasGroup m_externalElementsContainer;

    private Tweener m_fadeTween;
    private Tweener m_containerFadeTween;
    /// <summary>
    /// Keyed by the element's GameObject, so adding the same object twice throws from
    /// Dictionary.Add.
    /// </summary>
    private Dictionary<GameObject, ExternalElementData> m_externalElementsCache = new Dictionary<GameObject, ExternalElementData>();

    /// <summary>
    /// SetMaskTexture sets these two fields, and SetElementPosition reads them to offset any
    /// element that carries a Mask.
    /// </summary>
    private Vector2 m_maskPivot;
    private float m_maskDpi;

    public event System.Action<bool> FaderActivityChanged;
    public event System.Action InputBlockerClicked;

    #region Properties
    public Canvas MainCanvas
    {
        get { return m_mainCanvas; }
    }

    public Sprite DefaultMask
    {
        get { return m_defaultMask; }
    }

    private bool CanvasActive
    {
        get { return m_mainCanvas.gameObject.activeInHierarchy; }
        set { m_mainCanvas.gameObject.SetActive(value); }
    }

    /// <summary>
    /// These getters use activeInHierarchy, so they read false whenever the canvas itself is
    /// inactive. Setting the blocker keeps the canvas on while the fader is on, so hiding the
    /// blocker alone does not hide the fader.
    /// </summary>
    public bool InputBlockerActive
    {
        get { return m_inputBlocker.gameObject.activeInHierarchy; }
        set
        {
            CanvasActive = FaderActive || value;
            m_inputBlocker.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Writing also refreshes the fader material, so the fader switches to or from the mask
    /// material together with the mask.
    /// </summary>
    public bool MaskActive
    {
        get { return m_alphaMask.GetComponent<Mask>().enabled; }
        set
        {
            m_alphaMask.enabled = value;
            m_alphaMask.GetComponent<Mask>().enabled = value;
            AdjustFaderMaterial();
        }
    }

    /// <summary>
    /// Also shows or hides the external elements container. FaderActivityChanged is raised on every
    /// set, even when the value does not change.
    /// </summary>
    public bool FaderActive
    {
        get { return m_fader.gameObject.activeInHierarchy; }
        private set
        {
            CanvasActive = InputBlockerActive || value;
            m_fader.gameObject.SetActive(value);
            m_externalElementsContainer.gameObject.SetActive(value);
            FaderActivityChanged?.Invoke(value);
        }
    }
    #endregion

    /// <summary>
    /// Instantiate copies the element under the container and keeps its world position, so callers
    /// get back the copy and not the original. Move first records the old parent and position. In
    /// both cases the element is then reparented and placed at elementPosition through
    /// SetElementPosition.
    /// </summary>
    public RectTransform AddExternalElement(RectTransform element, Vector3 elementPosition, bool autoActivation, ExternalElementAddType addType, Vector2? size = null)
    {
        if (addType == ExternalElementAddType.Instantiate)
        {
            element = Instantiate(element, m_externalElementsContainer.transform, true);
            m_externalElementsCache.Add(element.gameObject, new ExternalElementData() { PreviousParent = null, PreviousPosition = Vector3.zero, AutoActivation = autoActivation, AddType = addType });
        }
        else
        {
            m_externalElementsCache.Add(element.gameObject, new ExternalElementData() { PreviousParent = element.transform.parent, PreviousPosition = element.transform.position, AutoActivation = autoActivation, AddType = addType });
        }
        element.transform.SetParent(m_externalElementsContainer.transform);
        SetElementPosition(element, elementPosition, size);
        if (autoActivation)
        {
            element.gameObject.SetActive(true);
        }
        return element;
    }

    /// <summary>
    /// Moved elements go back to their recorded parent and position, and those added with
    /// autoActivation are deactivated again. Every descendant still left in the container, which
    /// includes all copies, is then destroyed.
    /// </summary>
    public void ClearExternalElements()
    {
        foreach (var element in m_externalElementsCache)
        {
            if (element.Value.AddType != ExternalElementAddType.Instantiate)
            {
                element.Key.transform.SetParent(element.Value.PreviousParent);
                element.Key.transform.position = element.Value.PreviousPosition;
                if (element.Value.AutoActivation)
                {
                    element.Key.SetActive(false);
                }
            }
        }

        m_externalElementsCache.Clear();

        m_externalElementsContainer.gameObject.Descendants().Destroy();
    }

    /// <summary>
    /// Running tweens are killed without being completed, so a new call overrides a half-finished
    /// fade and an interrupted hide never runs its deactivation callback. An animated hide keeps
    /// the fader active until its fade finishes. With fade value 0.5 and duration 0.3, an animated
    /// show goes from alpha 0 to 0.5 in 0.3 seconds.
    /// </summary>
    public void SetFaderActive(bool active, bool animate = true)
    {
        //killing old tweens if they are exist
        if (m_fadeTween != null && m_fadeTween.IsActive())
        {
            m_fadeTween.Kill();
        }

        if (m_containerFadeTween != null && m_containerFadeTween.IsActive())
        {
            m_containerFadeTween.Kill();
        }

        if (animate)
        {
            if (active)
            {
                FaderActive = true;
                m_fader.alpha = 0;
                m_fadeTween = m_fader.DOFade(m_fadeValue, m_fadeDuration);
                m_externalElementsContainer.alpha = 0;
                m_containerFadeTween = m_externalElementsContainer.DOFade(1, m_fadeDuration);
            }
            else
            {
                FaderActive = true;
                m_fader.alpha = m_fadeValue;
                m_fadeTween = m_fader.DOFade(0, m_fadeDuration);
                m_fadeTween.onComplete += () =>
                {
                    FaderActive = false;
                };
                m_externalElementsContainer.alpha = 1;
                m_containerFadeTween = m_externalElementsContainer.DOFade(0, m_fadeDuration);
            }
        }
        else
        {
            FaderActive = active;
            if (active)
            {
                m_externalElementsContainer.alpha = 1;
                m_fader.alpha = m_fadeValue;
            }
            else
            {
                m_externalElementsContainer.alpha = 0;
                m_fader.alpha = 0;
            }
        }

        // Only showing refreshes the material here.
        if (active)
        {
            AdjustFaderMaterial();
        }
    }

    /// <summary>
    /// An inspector button for refreshing the fader material by hand.
    /// </summary>
    [Button]
    private void AdjustAll()
    {
        AdjustFaderMaterial();

    }

    /// <summary>
    /// Stores the sprite's pixel pivot and pixels-per-unit with its texture, because
    /// SetElementPosition needs them and the texture alone carries neither.
    /// </summary>
    public void SetMaskTexture(Sprite mask)
    {
        m_alphaMask.MainTex = mask.texture;
        m_maskPivot = mask.pivot;
        m_maskDpi = mask.pixelsPerUnit;
    }

    /// <summary>
    /// Sets the position of the Mask image
    /// </summary>
    public void SetMaskPosition(Vector3 targetPosition, Vector2? size = null)
    {
        SetElementPosition(m_alphaMask.GetComponent<RectTransform>(), targetPosition, size);
    }

    /// <summary>
    /// Moves the mask, not the target, to the target's world position; the target itself is not
    /// moved.
    /// </summary>
    public void SetElementPosition(GameObject target, Vector2? size = null)
    {
        var pivotPivotPosition = target.transform.position - new Vector3();
        SetElementPosition(m_alphaMask.GetComponent<RectTransform>(), pivotPivotPosition, size);
    }

    /// <summary>
    /// Converts the world position to an anchored canvas position, using the main camera as both
    /// the source and target camera. It then resets the pivot from the element's sprite, shifts
    /// Mask elements by the stored mask pivot, and applies the size last. A null rect returns
    /// before anything changes.
    /// </summary>
    private void SetElementPosition(RectTransform elementRect, Vector3 targetPosition, Vector2? size = null)
    {
        if (elementRect == null)
        {
            return;
        }

        var sourceCamera = CameraManager.Instance.GetCamera(AMCameraType.Main).CameraObject;
        var targetCamera = sourceCamera;
        var targetPos = MainCanvas.WorldToCanvasPosition(sourceCamera, targetCamera, targetPosition);
        elementRect.anchoredPosition = targetPos;

        //adjust pivot by sprite pivot
        var elementLocalImage = elementRect.GetComponent<Image>();
        if (elementLocalImage != null && elementLocalImage.sprite != null)
        {
            // The pixel pivot is divided by the sprite's rect size to give a 0–1 pivot; a 200×100
            // sprite with its pivot at (100, 25) gets the pivot (0.5, 0.25).
            Vector2 newPivot = elementLocalImage.sprite.pivot;
            newPivot.x /= elementLocalImage.sprite.rect.width;
            newPivot.y /= elementLocalImage.sprite.rect.height;
            elementRect.pivot = newPivot;
        }

        //adjust position by mask image pivot
        var mask = elementRect.GetComponent<Mask>();
        if (mask != null && mask.MainTex != null)
        {
            Vector2 positionOffset = m_maskPivot;
            // The shift is the distance from the texture centre to the stored pivot, in pixels,
            // scaled by 100 divided by pixels-per-unit. A pivot x of 64 on a 256-wide texture at
            // 100 ppu gives (0.5 − 0.25) × 256 ÷ 1 = 64. A centred pivot gives no shift.
            positionOffset.x = (0.5f - positionOffset.x / mask.MainTex.width) * mask.MainTex.width / (m_maskDpi / 100.0f);
            positionOffset.y = (0.5f - positionOffset.y / mask.MainTex.height) * mask.MainTex.height / (m_maskDpi / 100.0f);
            elementRect.anchoredPosition += positionOffset;
        }

        if (size != null)
        {
            elementRect.sizeDelta = new Vector2(size.Value.x, size.Value.y);
        }
        AdjustFaderMaterial();
    }

    public void SetMaskSize(Vector2 size)
    {
        m_alphaMask.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, size.y);
    }

    /// <summary>
    /// Fader, blocker and canvas are hidden in that order. The last call makes sure the canvas ends
    /// inactive, whatever the two setters before it computed. The click listener is attached here.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        FaderActive = false;
        InputBlockerActive = false;
        CanvasActive = false;

        m_inputBlocker.onClick.AddListener(OnInputBlockerClicked);

        AdjustFaderMaterial();

        ClearExternalElements();

        yield return null;
    }

    private void OnInputBlockerClicked()
    {
        InputBlockerClicked?.Invoke();
    }

    /// <summary>
    /// Gives the fader rect the canvas's size, position and rotation.
    /// </summary>
    private void AdjustFaderToMask()
    {
        var maskTransform = m_fader.GetComponent<RectTransform>();
        var mainCanvas = m_mainCanvas.GetComponent<RectTransform>();
        maskTransform.sizeDelta = mainCanvas.sizeDelta;
        maskTransform.SetPositionAndRotation(mainCanvas.position, mainCanvas.rotation);
    }

    /// <summary>
    /// A null material makes the Image fall back to its default UI material, so the fader shows
    /// plain, without the cut-out.
    /// </summary>
    private void AdjustFaderMaterial()
    {
        m_fader.GetComponent<Image>().material = MaskActive ? m_alphaMaskMaterial : null;
    }
}
