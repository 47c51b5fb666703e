/*
 * Measures where a UI Image sits on screen and how big it is, and stores normalised x, y and size
 * factors in serialized fields. Awake resolves the camera, image, RectTransform and parent canvas,
 * and subscribes to ScreenOrientationChecker's rotation event. ShowNativeExpress and every
 * rotation recompute the values through SetTransform. OnDestroy removes the subscription.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class NativeCrossPromo : MonoBehaviour
{
    [SerializeField]
    new Camera camera;

    [SerializeField]
    float x;
    [SerializeField]
    float y;
    [SerializeField]
    float width;
    [SerializeField]
    float height;
    [SerializeField]
    float widthFactor;
    [SerializeField]
    float heightFactor;
    [SerializeField]
    float videoRatio = 1.2702702f;

    // support iOS only at this moment
    [DllImport("__Internal")]
    private static extern void setVideoPosition(float x, float y, float width, float height);

    public static void InitNativeExpress(string slotId)
    {
    }

    void Awake()
    {
        // The event is static, so the handler keeps this object referenced until the matching
        // unsubscribe in OnDestroy.
        ScreenOrientationChecker.OnScreenRotated += OnScreenRotate;

        if (!camera)
        {
            camera = Camera.main;
        }
        if (image == null)
        {
            image = GetComponent<Image>();
        }
        // The image is drawn only in the editor; on a device it is disabled, and SetTransform uses
        // only its rect.
        image.enabled = Application.isEditor;
        if (rect == null)
        {
            rect = GetComponent<RectTransform>();
        }

        // The canvas is looked up only when canvasTransform was not assigned. SetTransform reads
        // both, so the object must sit under a Canvas.
        if (canvasTransform == null)
        {
            canvas = GetComponentInParent<Canvas>();
            if(canvas)
            {
                canvasTransform = canvas.GetComponent<RectTransform>();
            }
            else
            {
                Debug.LogError("No valid canvas detected. Please put the cross promotion object under a valid canvas.");
            }
        }
    }

    [SerializeField]
    RectTransform rect;
    [SerializeField]
    Image image;


    [Header("Canvas property")]
    [SerializeField]
    Canvas canvas;
    [SerializeField]
    RectTransform canvasTransform;
    [SerializeField]
    Vector2 canvasSize;

    /// <summary>
    /// Forces the height to width times videoRatio; for example, a width of 200 with the default
    /// ratio gives a height of about 254. x and y become the screen position divided by the screen
    /// size, so the bottom-left corner is (0,0) and the top-right corner is (1,1).
    /// </summary>
    void SetTransform()
    {
        Vector2 size = rect.sizeDelta;
        width = size.x;
        height = width * videoRatio;
        rect.sizeDelta = new Vector2(width, height);

        canvasSize = canvasTransform.sizeDelta;
        widthFactor = width / canvasSize.x;
        heightFactor = height / canvasSize.y;

        // With an overlay canvas, transform.position is already in screen pixels, so it can be
        // divided directly.
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            x = transform.position.x / Screen.width;
            y = transform.position.y / Screen.height;
        }
        else
        {
            // Other canvas modes need the camera to convert world space to pixels; Awake falls
            // back to Camera.main when none is set.
            Vector3 position = camera.WorldToScreenPoint(transform.position);
            x = position.x / Screen.width;
            y = position.y / Screen.height;
        }

        // In world space with any orientation other than LandscapeLeft or Portrait, the
        // canvas-normalised factors computed above are kept.
        if (canvas.renderMode == RenderMode.WorldSpace)
        {
            if (Screen.orientation == ScreenOrientation.LandscapeLeft)
            {
                // Example: width 200, scale 0.01 and a 1920-pixel screen give 200 × 0.01 × 100 /
                // 1920 ≈ 0.104.
                widthFactor = width * canvasTransform.localScale.x * 100f / Screen.width;
                heightFactor = height * canvasTransform.localScale.y * 100f / Screen.height;
            }
            else if (Screen.orientation == ScreenOrientation.Portrait)
            {
                // point to right, need a extra transform
                widthFactor = width * canvasTransform.localScale.y * 100f / Screen.height;
                heightFactor = height * canvasTransform.localScale.x * 100f / Screen.width;
            }
            Debug.Log(Screen.width);
            Debug.Log(Screen.height);

        }
        else
        {
            // normalize
            widthFactor = width / canvasSize.x;
            heightFactor = height / canvasSize.y;
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    void OnDestroy()
    {
        RecycleNativeExpress();
        ScreenOrientationChecker.OnScreenRotated -= OnScreenRotate;
    }

    public void ShowNativeExpress()
    {
        SetTransform();
        Debug.Log(string.Format("x:{0}, y:{1}, width:{2}, height:{3}", x, y, widthFactor, heightFactor));
    }

    void ResetPosition()
    {
        SetTransform();
    }

    public void RecycleNativeExpress()
    {
    }

    /// <summary>
    /// The orientation argument is not used; SetTransform reads Screen.orientation itself.
    /// </summary>
    void OnScreenRotate(ScreenOrientation orientation)
    {
        ResetPosition();
    }

}
