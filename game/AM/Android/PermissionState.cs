namespace AM.Android
{
	/// <summary>
	/// Tracks the result of a runtime permission request, including the never-requested state.
	/// </summary>
	public enum PermissionState
	{
		/// <summary>
		/// The user granted the permission.
		/// </summary>
		Granted,

		/// <summary>
		/// The user has not required the permission yet.
		/// </summary>
		NeverRequested,

		/// <summary>
		/// The user denied the permission.
		/// </summary>
		Denied,

		/// <summary>
		/// The user denied the permission permanently.
		/// </summary>
		DeniedForever
	}
}
