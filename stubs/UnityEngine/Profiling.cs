// Stand-in for Unity's UnityEngine.Profiling.Profiler: memory figures taken from this process's managed heap (the
// stand-in has no native memory of its own), and samples that record nothing.
using System;

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static bool enabled { get; set; }
		public static long usedHeapSizeLong { get { return GC.GetTotalMemory(false); } }
		public static long GetMonoHeapSizeLong() { return GC.GetGCMemoryInfo().HeapSizeBytes; }
		public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }
		public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
		public static long GetTotalReservedMemoryLong() { return Math.Max(GC.GetGCMemoryInfo().TotalCommittedBytes, GC.GetTotalMemory(false)); }
		public static long GetTotalUnusedReservedMemoryLong() { return Math.Max(0L, GetTotalReservedMemoryLong() - GC.GetTotalMemory(false)); }
		/// <summary>No native sizes here: 0 for any object.</summary>
		public static long GetRuntimeMemorySizeLong(Object o) { return 0L; }
		public static void BeginSample(string name) { }
		public static void BeginSample(string name, Object targetObject) { }
		public static void EndSample() { }
	}
}
