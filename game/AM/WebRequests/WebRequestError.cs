namespace AM.WebRequests
{
	/// <summary>
	/// None means the request succeeded without error.
	/// </summary>
	public enum WebRequestError
	{
		None,
		NetworkError,
		HttpError,
		InternalError,

		// The names the bundle system reads.
		HostNotFound = NetworkError,
		ServerError = HttpError,
		Error = InternalError
	}
}
