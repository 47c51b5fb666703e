/*
 * Greys out UI graphics under this object by writing 1 or 0 to the shader float _EffectAmount
 * through a GraphicMaterialHelper. Enabling creates a new helper and registers each child graphic
 * whose own material has that property; disabling removes them all and drops the helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace AM.Utils
{
	/// <summary>
	/// Component that enables greyout effect for UI elements.
	/// It sets shader property _EffectAmount
	/// </summary>
	public class Greyout : MonoBehaviour
	{
		private const string c_effectProperty = "_EffectAmount";

		private bool m_greyedOut;
		private GraphicMaterialHelper m_materialHelper;

		public bool GreyedOut {
			get {
				return this.m_greyedOut;
			}
			set {
				this.m_greyedOut = value;
				// While disabled the helper is null, so the value is only stored, and
				// RefreshGraphics applies it on the next enable.
				this.m_materialHelper?.SetFloat(c_effectProperty, this.m_greyedOut ? 1.0f : 0.0f);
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

				// The reflected field is looked up once and shared by all instances through this
				// static.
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
			if (this.m_materialHelper != null) {
				IEnumerable<Graphic> graphics = this.GetComponentsInChildren<Graphic>()
					.Where(g => {
						// Reading the private field instead of the material property skips
						// graphics with no material of their own, because that property falls back
						// to a default material.
						Material material = MaterialField.GetValue(g) as Material;
						return material != null && material.HasProperty(c_effectProperty);
					});

				this.m_materialHelper.RemoveAll(true);
				this.m_materialHelper.AddRange(graphics);
				this.GreyedOut = this.m_greyedOut;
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
				this.m_materialHelper.RemoveAll(true);
				this.m_materialHelper = null;
			}
		}

		#endregion
	}
}
