using Ionic.Zip;

namespace EvdaFen.IO.Compression
{
    /// <summary>
    /// Passed to the ExtractProgress event in <see cref="IZipFile.ExtractProgress"/> event.  Gives details about the progress of the extraction.
    /// </summary>
    public class ExtractProgressEventArgs : System.EventArgs
    {
		/// <summary>
		///     Initializes a new instance of the <see cref="ExtractProgressEventArgs"/> class.
		/// </summary>
        public ExtractProgressEventArgs()
        {
        }

		/// <summary>
		///     Gets or sets the type of the zip progress event.
		/// </summary>
		/// <value>
		///     The type of the event.
		/// </value>
        public ZipProgressEventType EventType { get; set; }
        
		/// <summary>
		///     Gets or sets the number of entries extracted.
		/// </summary>
		/// <value>
		///     The number of entries extracted.
		/// </value>
        public int EntriesExtracted { get; set; }

		/// <summary>
		///     Gets or sets the total number of entries.
		/// </summary>
		/// <value>
		///     The total number of entries.
		/// </value>
        public int EntriesTotal { get; set; }

		/// <summary>
		///     Gets or sets a value indicating whether to cancel the extraction.
		/// </summary>
		/// <value>
		///     <c>true</c> if cancel extracting; otherwise, <c>false</c>.
		/// </value>
        public bool Cancel { get; set; }
    }
}
