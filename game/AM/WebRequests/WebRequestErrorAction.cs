namespace AM.WebRequests
{
	/// <summary>
	/// Decides what to do after a failed request. Both retry options are bounded by a retry limit.
	/// </summary>
	public enum WebRequestErrorAction
	{
		/// <summary>
		/// Retries web request after delay.
		/// If too many retries, error will be set and async task will complete.
		/// </summary>
		Retry,

		/// <summary>
		/// Retries web request immediately.
		/// If too many retries, error will be set and async task will complete.
		/// </summary>
		RetryImmediate,

		/// <summary>
		/// Sets error on async task and complete task.
		/// </summary>
		Error,

		// The names the bundle system returns.
		Repeat = Retry,
		Stop = Error
	}
}
