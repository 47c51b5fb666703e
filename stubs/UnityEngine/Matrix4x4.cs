// Stand-in for Unity's Matrix4x4: a plain value that materials hold.
namespace UnityEngine
{
	public struct Matrix4x4
	{
	}
}
