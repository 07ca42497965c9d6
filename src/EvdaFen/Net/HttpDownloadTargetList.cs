/*
 * Indexes the same download targets twice, by source and by destination, so either string finds
 * its target. Only non-empty strings are indexed. Count, ToList and ToQueue therefore reflect only
 * the targets that have a source, in the dictionary's enumeration order.
 */
using System;
using System.Collections.Generic;

namespace EvdaFen.Net {
	public class HttpDownloadTargetList {
		private Dictionary <string, HttpDownloadTarget> _bySources      = new Dictionary <string, HttpDownloadTarget> ();
		private Dictionary <string, HttpDownloadTarget> _byDestination  = new Dictionary <string, HttpDownloadTarget> ();
	
		public HttpDownloadTargetList() {
			
		}
		
		/// <summary>
		/// Dictionary.Add throws ArgumentException on a repeated source or destination. If only the
		/// destination repeats, the source entry added just before it stays.
		/// </summary>
		public void Add(HttpDownloadTarget target) {
			if (!string.IsNullOrEmpty(target.Source)) {
				this._bySources.Add(target.Source, target);
			}
			
			if (!string.IsNullOrEmpty(target.Destination)) {
				this._byDestination.Add(target.Destination, target);
			}
		}
		
		public void Add(string source) {
			this.Add(source, null);
		}
		
		public void Add(string source, string destination) {
			this.Add(new HttpDownloadTarget(source, destination));
		}
		
		/// <summary>
		/// Returns false and changes nothing when no equal target is stored under either key.
		/// </summary>
		public bool Remove(HttpDownloadTarget target) {
			if (this.Contains(target)) {
				if (target.Source != null) {
					this._bySources.Remove(target.Source);
				}
				// A null Destination would make Dictionary.Remove throw, so it is skipped here.
				if (target.Destination != null) {
					this._byDestination.Remove(target.Destination);
				}
				
				return true;
			}
			
			return false;
		}
		
		public bool Contains(HttpDownloadTarget target) {
			// ContainsValue uses the Equals override, so an equal copy counts as contained; each
			// call may scan both dictionaries.
			return this._bySources.ContainsValue(target) || this._byDestination.ContainsValue(target);
		}
		
		public bool ContainsSource(string source) {
			return this._bySources.ContainsKey(source);
		}
		
		public bool ContainsDestination(string destination) {
			return this._byDestination.ContainsKey(destination);
		}
	
		/// <summary>
		/// These indexers throw KeyNotFoundException for an unknown key and ArgumentNullException
		/// for null, so check with ContainsSource or ContainsDestination first.
		/// </summary>
		public HttpDownloadTarget GetBySource(string source) {
			return this._bySources[source];
		}
		
		public HttpDownloadTarget GetByDestination(string destination) {
			return this._byDestination[destination];
		}
	
		/// <summary>
		/// Counts sources only, so a target added with just a destination is not counted.
		/// </summary>
		public int Count {
			get {
				return this._bySources.Count;
			}
		}
	
		public List<HttpDownloadTarget> ToList() {
			List<HttpDownloadTarget> result = new List<HttpDownloadTarget>();
			
			if (this._bySources != null && this._bySources.Count > 0) {
				foreach (KeyValuePair<string, HttpDownloadTarget> item in this._bySources) {
					result.Add(item.Value);
				}
			}
			
			return result;
		}
		
	    /// <summary>
	    /// Like ToList, this reads only the source index, so destination-only targets are left out
	    /// of the queue.
	    /// </summary>
	    public Queue<HttpDownloadTarget> ToQueue() {
	    	Queue<HttpDownloadTarget> result = new Queue<HttpDownloadTarget>();
	    	
			if (this._bySources != null && this._bySources.Count > 0) {
				foreach (KeyValuePair<string, HttpDownloadTarget> item in this._bySources) {
					result.Enqueue(item.Value);
				}
			}
			
	    	return result;
	    }
	}
}
