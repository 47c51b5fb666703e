/*
 * Drives one float shader property on the materials of child UI graphics, inactive ones included,
 * from an intensity between 0 and 1. Enabling creates a GraphicMaterialHelper and registers each
 * graphic whose assigned material has m_property; disabling removes them, passing
 * m_RevertColorOnDisable, and drops the helper. Every intensity change writes intensity * m_scale
 * + m_offset to the registered graphics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace AM.Utils
{
	/// <summary>
	/// Component that allows controlling material property and corresponding effect.
	/// https://issuetracker.unity3d.com/issues/cannot-disable-keyword-using-materialpropertyblock-dot-setfloat
	/// </summary>
	public class MaterialEffect : MonoBehaviour
	{
		[SerializeField]
		private string m_property = "_EffectAmount";

		[SerializeField]
		private float m_offset;

		[SerializeField]
		private float m_scale = 1f;

		[SerializeField, Range(0, 1)]
		private float m_intensity;

		[SerializeField]
		private bool m_RevertColorOnDisable = true;

		private GraphicMaterialHelper m_materialHelper;

		public float Intensity {
			get {
				return this.m_intensity;
			}
			set {
				// Out-of-range values are clamped, so 1.4 becomes 1 and -0.2 becomes 0.
				this.m_intensity = Mathf.Clamp01(value);
				this.ApplyProperty();
			}
		}

		/// <summary>
		/// Gets material field via reflection.
		/// </summary>
		private static FieldInfo m_materialField;
		private static FieldInfo MaterialField {
			get {
				if (m_materialField != null) {
					return m_materialField;
				}

				return m_materialField = typeof(Graphic).GetField(
					"m_Material",
					BindingFlags.Instance | BindingFlags.NonPublic
				);
			}
		}

		/// <summary>
		/// Adds material effect compatible graphics.
		/// </summary>
		public void RefreshGraphics()
		{
			if (m_materialHelper != null) {
				IEnumerable<Graphic> graphics = GetComponentsInChildren<Graphic>(true)
					.Where(g => {
						Material material = MaterialField.GetValue(g) as Material;
						return material != null && material.HasProperty(this.m_property);
					})
				;

				// Clearing first means a repeated call rebuilds the registered set from the
				// current children.
				m_materialHelper.RemoveAll(m_RevertColorOnDisable);
				m_materialHelper.AddRange(graphics);
				// Going through the setter pushes the current value to the graphics just added.
				this.Intensity = this.m_intensity;
			}
		}

		#region Mono

		private void OnEnable()
		{
			this.m_materialHelper = new GraphicMaterialHelper();
			this.RefreshGraphics();
		}

		private void OnDisable()
		{
			if (this.m_materialHelper != null) {
				this.m_materialHelper.RemoveAll(m_RevertColorOnDisable);
				this.m_materialHelper = null;
			}
		}

		#endregion // Mono

		/// <summary>
		/// Applies material property.
		/// </summary>
		private void ApplyProperty()
		{
			// With intensity 0.5, scale 2 and offset -1 the shader receives 0; while disabled the
			// helper is null and nothing is written.
			this.m_materialHelper?.SetFloat(this.m_property, this.m_intensity * this.m_scale + this.m_offset);
		}
	}
}
