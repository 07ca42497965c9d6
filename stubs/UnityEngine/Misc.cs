// Stand-in for small engine namespaces: Profiler (UnityEngine.Profiling), MonoPInvokeCallback (AOT).
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        /// <summary>
        /// Reports GC heap size, not Unity's native allocations.
        /// </summary>
        public static uint GetTotalAllocatedMemory() { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); }
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type type) { } }
}
