/*
 * Lists the states a web request may report, from Pending to Error.
 */
namespace AM.WebRequests
{
	public enum WebRequestStatus
	{
		Pending,
		Delayed,
		Running,
		Completing,
		Completed,
		NotFound,
		Aborted,
		Error
	}
}
