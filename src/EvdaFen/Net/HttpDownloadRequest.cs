/*
 * Describes one download: its URL, its target file and its success, failure and progress
 * callbacks. Send queues the request on its controller, and the controller later calls OnComplete,
 * OnError or OnProgress. OnComplete writes the received bytes to LocalPath before choosing the
 * success or failure callback. When no path is set, the target is a random ".tmp" name in
 * temporary storage.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using EvdaFen.IO;

namespace EvdaFen.Net {
	public class HttpDownloadRequest {
		/**
		 * Handlers for events
		 */
		public Func <HttpDownloadRequest, bool> SuccessHandler;
		public Func <HttpDownloadRequest, bool> FailureHandler;
		public Action<HttpDownloadRequest, float> ProgressHandler;
		
		private HttpDownloadControl httpDownloadController = null;
		public string Url;
		public bool IsComplete  = false;
		public HttpRequest HttpRequest = null;
		public int Id = 0;
		public bool Enabled = false;

		/// <summary>
		/// With no controller assigned, the shared default controller is used and kept for later
		/// reads.
		/// </summary>
		public HttpDownloadControl HttpDownloadController {
			get {
				if (httpDownloadController == null) {
					httpDownloadController = HttpDownloadControl.Instance;
				}
				
				return httpDownloadController;
			}
			set {
				httpDownloadController = value;
			}
		}

		private string m_localPath = null;
		public string LocalPath {
			get {
				if (m_localPath == null) {
					// This is the default (if none is set) folder where the download is saved
					m_localPath = StoragePath.Instance.GetTemporaryPath(string.Format("{0}.tmp", GetRandomFileName()));
				}

				return m_localPath;
			}
			set {
				// Setting null clears the path, so the next read creates a new random temporary
				// file name.
				if (value == null) {
					m_localPath = null;
					return;
				}
				
				// If we want to save to a custom location, specify a full path here
				m_localPath = StoragePath.Instance.GetSecureDocumentPath(value);
			}
		}

		/**
		 * Default handlers
		 */
		public void OnComplete() {
			// IsComplete is set before any callback runs. The result of the save picks which
			// handler runs, and the bool that handler returns is not read here.
			this.IsComplete = true;			
			
			if (this.SaveToLocal()) {
				if (SuccessHandler != null) {
					SuccessHandler(this);
				}
			} else {
				if (FailureHandler != null) {
					FailureHandler(this);
				}
			}
		}
		public void OnError() {
			this.IsComplete = true;
			if (FailureHandler != null) {
				FailureHandler(this);
			}
		}
		public void OnProgress(float Progress) {
			if (ProgressHandler != null) {
				ProgressHandler(this, Progress);
			}
		}
		
		/**
		 * Saves the file to local storage
		 */
		private bool SaveToLocal() {
			try {
				// File.Create replaces any existing file. Data is set to null on both paths, so
				// the bytes cannot be read from HttpRequest after this call.
				using (FileStream FileStream = File.Create(this.LocalPath)) {
					FileStream.Write(this.HttpRequest.Data, 0,  this.HttpRequest.Data.Length); 
					FileStream.Flush();
					
					// Release memory
					this.HttpRequest.Data = null;
				}
				return true;
			} catch (Exception) {
				// Release memory
				this.HttpRequest.Data = null;
				
				return false;
			}
		}
		
		/**
		 * Fires a download request 
		 */
		public void Send() {
			if (this.HttpRequest == null) {
				this.HttpRequest = new HttpRequest();
			}
			
			// AddRequest gives the request the next Id, enables it and queues it. Call then
			// schedules queue processing on the main thread.
			this.HttpDownloadController.AddRequest(this);
			this.HttpDownloadController.Call();
		}
		
		/**
		 * Returns progress from current http request
		 */
		public float Progress {
			get {
				if (this.HttpRequest != null) {
					return this.HttpRequest.Progress;
				}
				
				return 0.0f;
			}
		}
		
		/**
		 * Returns a random name
		 */
		public string GetRandomFileName() {
			RandomNumberGenerator RngCsp = RandomNumberGenerator.Create();	

			if (RngCsp != null) {
				// Buffer storage.
				Byte[] data = new Byte[11];

				// Fill buffer.
				RngCsp.GetBytes(data);

				StringBuilder builder = new StringBuilder(12);

				// Each byte mod 36 picks a character: 0-25 map to 'a'-'z' and 26-35 map to
				// '0'-'9'. For example, byte 200 gives 20, which is 'u'. A dot goes in after eight
				// characters, so 11 bytes give a name such as "abcd1234.xyz".
				for (int i = 0; i < data.Length; i++) {
				    // Delimit each 8 char filename with a dot
				    if (builder.Length == 8) {
				        builder.Append('.');
				    }

				    int identifier = data[i] % 36;
				    char symbol = (char)((identifier < 26) ? (identifier + 97) : ((identifier - 26) + 48));
				    builder.Append(symbol);

				}

				return builder.ToString();				
			}
			
			// Without a generator, the name is 11 uppercase letters with no dot.
			return RandomString(11);
		}
		
	    public string RandomString(int size) {
	    	return RandomString(size, 0);
	    }
	    
	    public string RandomString(int size, int seed) {
	    	StringBuilder builder = new StringBuilder();
	        System.Random random  = null;
	        
	        // A seed of 0 means an unseeded Random, so calls made close together may give the same
	        // string.
	        if (seed != 0) {
	        	random = new System.Random(seed);
	        } else {
	            random = new System.Random();
	        }
	        
	        char ch;
	        for (int i = 0; i < size; i++) {
	            ch = Convert.ToChar(random.Next(26) + 65);
	            builder.Append(ch);
	        }

	        return builder.ToString();
	    }	    
	}
}
