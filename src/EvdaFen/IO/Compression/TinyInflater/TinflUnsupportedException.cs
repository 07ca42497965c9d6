using System;

namespace EvdaFen.IO.Compression.TinyInflater
{
    /// <summary>
    /// An exception thrown when something terrible goes wrong extracting the ZIP file.
    /// </summary>
    public class TinflUnsupportedException : Exception
    {
        /// <summary>
        /// Carries no message or inner exception, so the type alone signals the failure.
        /// </summary>
        public TinflUnsupportedException() : base()
        {
        }
    }
}
