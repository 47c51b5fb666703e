using UnityEngine;

namespace AM.LocaleSystem
{
	/// <summary>
	/// Base of the components that turn a value into display text (percent, big numbers, time
	/// spans).
	/// </summary>
	public abstract class LocaleFormatter : MonoBehaviour
	{
		/// <summary>
		/// The text for value, or null when value is not of the kind this formatter formats.
		/// </summary>
		public abstract string GetText(object value);
	}
}
