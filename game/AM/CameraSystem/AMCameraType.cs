namespace AM.CameraSystem
{
	public enum AMCameraType
	{
		/// <summary>
		/// Has no slot in the manager's arrays; cameras left as None must not be looked up.
		/// </summary>
		None = -1, 
		
		UI,
		Map,
		Match3_3D,
		/// <summary>
		/// Must stay the last role: its value sizes the manager's arrays.
		/// </summary>
		Count,

		// Other names callers use for the roles above.
		Main = Match3_3D,
		UICamera = UI,
		MetaUICamera = UI,
		Strategy = UI,
		MapCamera = Map,
		World = Map
	}
}
