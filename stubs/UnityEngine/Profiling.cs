// Stand-in for Unity's UnityEngine.Profiling.Profiler: the game names the type (a using alias) and calls none of its members.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
	}
}
