namespace AM.Utils
{
	public static class Easing
	{
		/// <summary>
		/// Easing curve chosen in the inspector (ThrottleConfig.DelayEasing); Linear is the
		/// default value.
		/// </summary>
		public enum Ease
		{
			Linear
		}
	}
}
