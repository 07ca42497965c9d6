using System;

namespace EvdaFen.Net {
	/// <summary>
	/// Pairs a download source with a destination. Every constructor ends in the two-argument one,
	/// and Equals counts two targets as equal only when both strings match exactly.
	/// </summary>
	public class HttpDownloadTarget : IEquatable<HttpDownloadTarget> {
		public string Source;
		public string Destination;
		
		public HttpDownloadTarget() : this(null) {
			
		}
		
		public HttpDownloadTarget(string source) : this(source, null) {
			
		}
		
		public HttpDownloadTarget(string source, string destination) {
			this.Source      = source;
			this.Destination = destination;
		}
		
		public bool Equals(HttpDownloadTarget target) {
			if (target == null) {
				return false;
			}
			
			return this.Source == target.Source && this.Destination == target.Destination;
		}
	}
}
