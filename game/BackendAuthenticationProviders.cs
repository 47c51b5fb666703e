/// <summary>
/// Login providers for the backend, with INVALID as the default zero value.
/// </summary>
public enum BackendAuthenticationProviders
{
	INVALID,
	AutoLogin = 50,
	DeviceId = 100, 
    Facebook = 200,
}
