// Stand-in for the PlayFab SDK's PlayFab.PlayFabError and PlayFabErrorCode: what a failed call hands its error callback.
namespace PlayFab
{
	public enum PlayFabErrorCode
	{
		Unknown = 1,
		InvalidParams = 1000,
		AccountNotFound = 1001,
		AccountNotLinked = 1014,
		NotAuthenticated = 1074
	}

	public class PlayFabError
	{
		public PlayFabErrorCode Error;
		public string ErrorMessage;
		internal string ApiEndpoint;

		public string GenerateErrorReport() { return ApiEndpoint + ": " + ErrorMessage; }
		public override string ToString() { return GenerateErrorReport(); }
	}
}
