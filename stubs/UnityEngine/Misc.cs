// Stand-in for small engine namespaces: Profiler (UnityEngine.Profiling), Preserve (UnityEngine.Scripting), MonoPInvokeCallback (AOT).
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
        public static uint GetTotalAllocatedMemory() { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); }
        public static uint GetTotalReservedMemory() { return (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().HeapSizeBytes); }
        public static uint GetMonoUsedSize() { return GetTotalAllocatedMemory(); }
        public static uint GetMonoHeapSize() { return GetTotalReservedMemory(); }
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)] public class PreserveAttribute : Attribute { }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type type) { } }
}
