namespace AM.WindowSystem
{
	/// <summary>
	/// A condition that tells whether a window may be loaded (implemented by
	/// MetaWindowQuestLoadCondition). The window system itself asks none: no caller hands one to it.
	/// </summary>
	public interface IWindowLoadCondition
	{
		bool IsTrue();
	}
}
