using UnityEngine;

using System;

namespace EvdaFen.WebService
{
	/// <summary>
	/// A composite of progrss and way to track download progress for a single file
	/// </summary>
	[Serializable]
	public class FileDownloadProgress : DownloadProgress
	{
		public string FileName;
		
		public long TotalFileSize;
		long _downloadedFileSize;

		public float TimeElasped;
		public float BytesPerSecond;

		public FileDownloadProgress(string FileName, 
			long TotalFileSize = 0, long DownloadedFileSize = 0, ProgressState State = ProgressState.Idle )
		{
			this.FileName = FileName;
			this.TotalFileSize = TotalFileSize;
			this.DownloadedFileSize = DownloadedFileSize;
			
			
			this.State = State;
		}
		
public virtual long DownloadedFileSize
		{
			get
			{
				return _downloadedFileSize;
			}
			set
			{
				_downloadedFileSize = value;
				// Every write, including the one in the constructor, runs the subclass hook before
				// subclass fields are set.
				OnProgressChanged();
			}
		}
		
		//downlading progress an indicator of this object
		//this should be the total value for the progress couters in the implementaton layer
		protected virtual void OnProgressChanged()
		{
		}
		
		
		#region progress property
		float fdpLastProgress = 0;
		//casted to percentage
        public override float Progress
        {
            get
            {
				if (State == ProgressState.Complete)
				{
					return 1.0f;
				}
                // An unknown size reads as 0 progress unless the state is already Complete.
                if(TotalFileSize == 0)
                {
                    fdpLastProgress = 0;
					return 0;
                }
				
				if ( DownloadedFileSize == TotalFileSize )
				{
					fdpLastProgress = 1.0f;
					return 1.0f;
				}
				
				float downloadProgress = (float)DownloadedFileSize/(float)TotalFileSize;		

				float newProgress = Mathf.Clamp01(downloadProgress);
				fdpLastProgress = newProgress;
				return fdpLastProgress;//if new progress is less, just adapt
            }
        }

		#endregion
		
		/// <summary>
		/// Resetings the progress.
		/// </summary>
		/// 
		public override void ResetProgress ()
		{
			base.ResetProgress ();
			// Goes through the setter, so the completion hook runs with zero bytes.
			DownloadedFileSize = 0;
			
			//reset local progress status. don't refer to the bundlefile progress entities here else we might end up complete
			fdpLastProgress = 0.0f;
		}
		
		public	override string ToString ()
		{
			return string.Format ("{0} {1}", FileName, base.ToString());
		}
		
		/// <summary>
		/// Gets the required disk space.
		/// </summary>
		/// <returns>The required disk space.</returns>
		public	override long GetDiskSpaceRequired ()
		{
			return TotalFileSize;
		}
	}
}
