// Stand-in for Unity's UnityEngine.UI graphics and controls: Graphic, Image (sprite, overrideSprite, fill), RectMask2D, VertexHelper, Toggle (with its group), ScrollRect.
// Plain holders of their values; onValueChanged events really fire when the value changes. Nothing is drawn, and the
// stand-in has no layout or drag physics: ScrollRect's normalized positions and velocity are plain values.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		/// <summary>
		/// Empty: this stub keeps no vertices, where Unity's VertexHelper clears its vertex and
		/// index lists.
		/// </summary>
		public void Clear() { }
	}

	public abstract class Graphic : UIBehaviour
	{
		static Material s_defaultGraphicMaterial;

		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;

		public virtual Material defaultMaterial { get { return s_defaultGraphicMaterial ? s_defaultGraphicMaterial : (s_defaultGraphicMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" }); } }
		public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		/// <summary>
		/// These do nothing here, where Unity queues the graphic for a rebuild.
		/// </summary>
		public virtual void SetMaterialDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetLayoutDirty() { }
		public virtual void SetAllDirty() { }
		public virtual void SetNativeSize() { }
		public virtual void Rebuild(CanvasUpdate update) { }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }
		public virtual bool raycastTarget { get; set; } = true;
		public virtual Texture mainTexture { get { return null; } }
		/// <summary>
		/// Fixed at -1, which Unity returns only for a graphic that has not been drawn.
		/// </summary>
		public int depth { get { return -1; } }
		/// <summary>Nothing is drawn: a cross-fade sets the colour at once.</summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a); }
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
	}

	public class Image : MaskableGraphic, ISerializationCallbackReceiver, ILayoutElement
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public enum OriginHorizontal { Left, Right }
		public enum OriginVertical { Bottom, Top }
		public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
		public enum Origin180 { Bottom, Left, Top, Right }
		public enum Origin360 { Bottom, Right, Top, Left }

		float m_FillAmount = 1f;
		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get; set; }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
		public int fillOrigin { get; set; }
		public bool fillClockwise { get; set; } = true;
		public bool fillCenter { get; set; } = true;
		/// <summary>How much of a Filled image shows (0..1).</summary>
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public bool preserveAspect { get; set; }
		public bool useSpriteMesh { get; set; }
		public float pixelsPerUnitMultiplier { get; set; } = 1f;
		public float alphaHitTestMinimumThreshold { get; set; }
		public override Texture mainTexture { get { var s = overrideSprite ?? sprite; return s != null ? s.texture : null; } }
		/// <summary>
		/// Always false here, where Unity reports whether the active sprite has a border.
		/// </summary>
		public bool hasBorder { get { return false; } }
		public override void SetNativeSize()
		{
			var s = overrideSprite ?? sprite;
			if (s != null && rectTransform != null) { rectTransform.anchorMax = rectTransform.anchorMin; rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height); }
		}
		public virtual float minWidth { get { return 0; } }
		public virtual float minHeight { get { return 0; } }
		/// <summary>
		/// Sprite pixels only; Unity also divides by pixelsPerUnit and uses the border size for
		/// sliced or tiled images.
		/// </summary>
		public virtual float preferredWidth { get { var s = overrideSprite ?? sprite; return s != null ? s.rect.width : 0; } }
		public virtual float preferredHeight { get { var s = overrideSprite ?? sprite; return s != null ? s.rect.height : 0; } }
		public virtual float flexibleWidth { get { return -1; } }
		public virtual float flexibleHeight { get { return -1; } }
		public virtual int layoutPriority { get { return 0; } }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual void OnBeforeSerialize() { }
		public virtual void OnAfterDeserialize() { }
	}

	public class RectMask2D : UIBehaviour
	{
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Vector4 padding { get; set; }
		public Vector2Int softness { get; set; }
		public Rect canvasRect { get { return rectTransform != null ? rectTransform.rect : new Rect(); } }
		readonly HashSet<Graphic> m_clippables = new HashSet<Graphic>();

		public void AddClippable(Graphic clippable) { m_clippables.Add(clippable); }
		public void RemoveClippable(Graphic clippable) { m_clippables.Remove(clippable); }
		/// <summary>
		/// Empty: the registered graphics are never clipped, unlike Unity.
		/// </summary>
		public void PerformClipping() { }
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ToggleTransition { None, Fade }
		[System.Serializable] public class ToggleEvent : UnityEvent<bool> { }

		bool m_isOn;
		ToggleGroup m_group;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public Graphic graphic { get; set; }
		public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
		/// <summary>The group the toggle belongs to: one toggle of a group is on at a time.</summary>
		public ToggleGroup group
		{
			get { return m_group; }
			set { m_group?.Unregister(this); m_group = value; m_group?.Register(this); if (m_isOn) m_group?.NotifyToggleOn(this); }
		}
		public bool isOn
		{
			get { return m_isOn; }
			set { Set(value, true); }
		}
		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }
		void Set(bool value, bool notify)
		{
			if (m_isOn == value) return;
			if (!value && m_group != null && m_group.isActiveAndEnabled && !m_group.AllowsOff(this)) return;
			m_isOn = value;
			// The alpha is set at once whatever toggleTransition is, where Unity fades it when it
			// is Fade.
			if (graphic != null) graphic.canvasRenderer.SetAlpha(value ? 1f : 0f);
			if (value && m_group != null) m_group.NotifyToggleOn(this, notify);
			if (notify) onValueChanged.Invoke(value);
		}
		/// <summary>A click on an interactable, active toggle flips it.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
		public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
	}

	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[System.Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		Vector2 m_normalizedPosition = new Vector2(0f, 1f);
		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public Vector2 velocity { get; set; }
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public float elasticity { get; set; } = 0.1f;
		public bool inertia { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public float scrollSensitivity { get; set; } = 1f;
		public Scrollbar horizontalScrollbar { get; set; }
		public Scrollbar verticalScrollbar { get; set; }
		public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
		public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
		public float horizontalScrollbarSpacing { get; set; }
		public float verticalScrollbarSpacing { get; set; }
		public Vector2 normalizedPosition { get { return m_normalizedPosition; } set { SetNormalizedPosition(value); } }
		public void StopMovement() { velocity = Vector2.zero; }
		public virtual void Rebuild(CanvasUpdate executing) { }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		public float horizontalNormalizedPosition { get { return m_normalizedPosition.x; } set { SetNormalizedPosition(new Vector2(value, m_normalizedPosition.y)); } }
		public float verticalNormalizedPosition { get { return m_normalizedPosition.y; } set { SetNormalizedPosition(new Vector2(m_normalizedPosition.x, value)); } }

		void SetNormalizedPosition(Vector2 value)
		{
			if (value.x == m_normalizedPosition.x && value.y == m_normalizedPosition.y) return;
			m_normalizedPosition = value;
			onValueChanged.Invoke(value);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
