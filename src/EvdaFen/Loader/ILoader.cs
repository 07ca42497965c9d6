/*
 * Describes a loader run as an enumerator, optionally async, that reports start, progress, error
 * and unload state and can unload once or unload all.
 */
using System;
using System.Collections;

namespace EvdaFen.Loader
{
    public interface ILoader
    {
        string Identifier { get; set; }
        bool Started { get; }
        float Progress { get; }
        Exception Error { get; }
        bool Unloaded { get; }

        IEnumerator Load(bool async = false);
        void Unload();
        void UnloadAll();
    }
}
