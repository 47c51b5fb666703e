using UnityEngine;

namespace AM.Utils
{
	/// <summary>
	/// Component that auomatically disables multitouch when enabled, and reenables it when disabled.
	/// </summary>
	public class DisableMultitouch : MonoBehaviour
	{
		/// <summary>
		/// Number of instances.
		/// </summary>
		private static int s_disablesCounter;

		protected virtual void OnEnable()
		{
			// The counter is shared by all instances, so multitouch stays off while at least one
			// is enabled.
			s_disablesCounter++;
			this.RefreshMultitouch();
		}

		protected virtual void OnDisable()
		{
			s_disablesCounter--;
			this.RefreshMultitouch();
		}

		/// <summary>
		/// Refreshes multitouch value.
		/// </summary>
		protected virtual void RefreshMultitouch()
		{
			// Comparing with zero rather than equality keeps multitouch on even if the counter
			// ever drops below zero.
			Input.multiTouchEnabled = (s_disablesCounter <= 0);
		}
	}
}
