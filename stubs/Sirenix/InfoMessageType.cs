// Stand-in for Odin Inspector's InfoMessageType (Sirenix.OdinInspector): the kind of message a validation or info box shows.
namespace Sirenix.OdinInspector
{
	public enum InfoMessageType
	{
		None,
		Info,
		Warning,
		Error
	}
}
