// Stand-in for Unity's UnityEngine.UI graphics and controls: Graphic, Image (sprite, overrideSprite), RectMask2D, VertexHelper, Toggle, ScrollRect.
// Plain holders of their values; onValueChanged events really fire when the value changes. Nothing is drawn, and the
// stand-in has no layout or drag physics: ScrollRect's normalized positions and velocity are plain values.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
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

		public virtual void SetMaterialDirty() { }
		public virtual void SetVerticesDirty() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
	}

	public class Image : Graphic, ISerializationCallbackReceiver
	{
		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get; set; }
		public virtual void OnBeforeSerialize() { }
		public virtual void OnAfterDeserialize() { }
	}

	public class RectMask2D : UIBehaviour
	{
		readonly HashSet<Graphic> m_clippables = new HashSet<Graphic>();

		public void AddClippable(Graphic clippable) { m_clippables.Add(clippable); }
		public void RemoveClippable(Graphic clippable) { m_clippables.Remove(clippable); }
		public void PerformClipping() { }
	}

	public class Toggle : Selectable
	{
		[System.Serializable] public class ToggleEvent : UnityEvent<bool> { }

		bool m_isOn;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public bool isOn
		{
			get { return m_isOn; }
			set { if (m_isOn == value) return; m_isOn = value; onValueChanged.Invoke(value); }
		}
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
