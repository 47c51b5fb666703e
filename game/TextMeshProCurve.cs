/*
 * Bends a TextMeshPro text along an AnimationCurve by moving and rotating each visible character's
 * quad. The curve and its scale are UniRx reactive properties that Start subscribes to WarpText,
 * so setting VertexCurve or CurveScale rewarps the text. WarpText maps each character's horizontal
 * centre to 0–1 across the text bounds, reads the curve height there and the slope from a tiny
 * step ahead, then lifts and tilts the glyph about its baseline midpoint.
 */
using System;
using UniRx;
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
[RequireComponent(typeof(TextMeshProUGUI))]
public class TextMeshProCurve : MonoBehaviour
{
    /// <summary>
    /// The default curve is an arch, 0 at both ends and 1 in the middle, so the text bows upward.
    /// </summary>
    [SerializeField]
    private AnimationCurveReactiveProperty m_vertexCurve = new AnimationCurveReactiveProperty(new AnimationCurve(new Keyframe(0, 0, 2.5f, 2.5f), new Keyframe(0.5f, 1f), new Keyframe(1, 0, -2.5f, -2.5f)));
    [SerializeField]
    private FloatReactiveProperty m_curveScale = new FloatReactiveProperty(1f);
    private TextMeshProUGUI m_TextComponent;

    private CompositeDisposable m_dispose = new CompositeDisposable();

    public AnimationCurve VertexCurve
    {
        get => m_vertexCurve.Value;
        set => m_vertexCurve.Value = value;
    }
    
    public float CurveScale
    {
        get => m_curveScale.Value;
        set => m_curveScale.Value = value;
    }
    

    void Start()
    {
        m_TextComponent = gameObject.GetComponent<TextMeshProUGUI>();

        // Clearing first keeps subscriptions from piling up if Start runs again.
        m_dispose.Clear();
        
        m_vertexCurve.Subscribe(_ => WarpText()).AddTo(m_dispose);
        m_curveScale.Subscribe(_ => WarpText()).AddTo(m_dispose);
        
        WarpText();
    }

    void WarpText()
    {
        if (m_TextComponent == null)
            return;

        // Clamping holds the curve flat outside 0–1, which x1 can pass at the right edge.
        m_vertexCurve.Value.preWrapMode = WrapMode.ClampForever;
        m_vertexCurve.Value.postWrapMode = WrapMode.ClampForever;
        
        m_TextComponent.ForceMeshUpdate(); // Generate the mesh and populate the textInfo with data we can use and manipulate.

        // Because the mesh is regenerated on each call, the warp always starts from the flat
        // layout and never accumulates.
        TMP_TextInfo textInfo = m_TextComponent.textInfo;
        int characterCount = textInfo.characterCount;

        if (characterCount == 0)
            return;
        
        float boundsMinX = m_TextComponent.bounds.min.x;
        float boundsMaxX = m_TextComponent.bounds.max.x;

        for (int i = 0; i < characterCount; i++)
        {
            if (!textInfo.characterInfo[i].isVisible)
                continue;

            int vertexIndex = textInfo.characterInfo[i].vertexIndex;

            // Get the index of the mesh used by this character.
            int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;

            Vector3[] vertices = textInfo.meshInfo[meshIndex].vertices;

            // Compute the baseline mid point for each character
            Vector3 offsetToMidBaseline = new Vector2((vertices[vertexIndex + 0].x + vertices[vertexIndex + 2].x) / 2, textInfo.characterInfo[i].baseLine);

            // Apply offset to adjust our pivot point.
            vertices[vertexIndex + 0] += -offsetToMidBaseline;
            vertices[vertexIndex + 1] += -offsetToMidBaseline;
            vertices[vertexIndex + 2] += -offsetToMidBaseline;
            vertices[vertexIndex + 3] += -offsetToMidBaseline;

            // Height scales with font size: scale 1 at font size 36 lifts the middle character of
            // the default arch by 36.
            float curveScale = m_curveScale.Value * m_TextComponent.fontSize;

            // Compute the angle of rotation for each character based on the animation curve
            float x0 = (offsetToMidBaseline.x - boundsMinX) / (boundsMaxX - boundsMinX); // Character's position relative to the bounds of the mesh.
            // A step of 0.0001 ahead gives a finite-difference slope of the curve.
            float x1 = x0 + 0.0001f;
            
            float y0 = m_vertexCurve.Value.Evaluate(x0) * curveScale;
            float y1 = m_vertexCurve.Value.Evaluate(x1) * curveScale;

            Vector3 horizontal = new Vector3(1, 0, 0);
            // Vector from the character's point on the curve to the point just ahead, in mesh
            // coordinates.
            Vector3 normal = new Vector3(x1 * (boundsMaxX - boundsMinX) + boundsMinX, y1) - new Vector3(offsetToMidBaseline.x, y0);

            // Angle between that vector and the x axis, in degrees; Acos alone gives 0 to 180 with
            // no direction.
            float dot = Mathf.Acos(Vector3.Dot(horizontal, normal.normalized)) * 57.2957795f;
            float cross = Vector3.Cross(horizontal, normal).z;
            // The sign of the cross product's z picks the direction: a rising slope keeps the
            // angle as a counter-clockwise turn, a falling one becomes 360 minus it, the same
            // angle clockwise.
            float angle = cross > 0 ? dot : 360 - dot;

            // Rotation is about the origin, which is the baseline midpoint after the shift above,
            // followed by the lift to the curve height.
            Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(0, y0, 0), Quaternion.Euler(0, 0, angle), Vector3.one);

            vertices[vertexIndex + 0] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 0]);
            vertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 1]);
            vertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 2]);
            vertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 3]);

            // Moves the quad back to where it belongs in the line.
            vertices[vertexIndex + 0] += offsetToMidBaseline;
            vertices[vertexIndex + 1] += offsetToMidBaseline;
            vertices[vertexIndex + 2] += offsetToMidBaseline;
            vertices[vertexIndex + 3] += offsetToMidBaseline;
        }
        
        // Pushes the edited vertices to the mesh without regenerating it.
        m_TextComponent.UpdateVertexData();
    }

}
