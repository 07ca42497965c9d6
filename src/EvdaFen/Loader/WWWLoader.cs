/*
 * Fetches a file through Unity's WWW as a coroutine and hands the result to CreateAssetFromWWW,
 * passing each Progress change to the SetProgress callback. The download fills 0 to 0.5, asset
 * creation fills 0.5 to 0.95, and completion sets 1. Errors set Error and are thrown out of the
 * enumerator, and setting Unloaded stops it at the next poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvdaFen.Threading;
using UnityEngine;

namespace EvdaFen.Loader
{
	public class WWWLoader
	{
		object yieldInstruction = new ContinueAfterSeconds(0.1f);

        float _progress;

		public System.Func<WWW, IEnumerator<float>> CreateAssetFromWWW;

        #region public functions
        public string Identifier
		{
			get;
			set;
		}

		public string FilePath
		{
			get;
			set;
		}

		public float Progress
		{
			get { return _progress; }
			private set
			{
				_progress = value;
				if (SetProgress != null)
					SetProgress(_progress);
			}
		}

		public System.Action<float> SetProgress;

		public bool Unloaded
		{
			get;
			set;
		}

		public Exception Error
		{
			get;
			private set;
		}

		public IEnumerator Load()
		{
            IEnumerator iter = WaitUntilWWWLoaded();
            while (iter.MoveNext())
                yield return iter.Current;
		}
		#endregion

		#region private functions
		IEnumerator WaitUntilWWWLoaded()
		{
			string uri = FilePath;
			if (uri.StartsWith("jar:") == false)
			{
				uri = string.Format("file://{0}", uri);
			}

			if (LoaderDebugger.CurrentSettings.SimulateWWWError)
				uri = "Simulated WWWError";

			// The using block also disposes the WWW when the loop ends through yield break or an
			// exception.
			using (WWW www = new WWW(uri))
			{
				while (true)
				{
					if (Unloaded)
						yield break;

					if (www.isDone)
						break;

					this.SetProgressForWWWLoad(www.progress);
					yield return yieldInstruction;
				}

				if (www.error != null)
					ThrowError(Identifier + " " + www.error);

				if (LoaderDebugger.CurrentSettings.SimulateCreateAssetError)
					ThrowError(Identifier + " Simulated CreateAssetFromWWW");

				if (CreateAssetFromWWW != null)
				{
					IEnumerator<float> iter = CreateAssetFromWWW(www);
					while (true)
					{
						if (Unloaded)
							yield break;

						bool moveNext;
						try	{ moveNext = iter.MoveNext(); }
						catch (Exception ex)
						{
							moveNext = false;
							ThrowError(string.Format("{0} {1}", Identifier, ex.Message));
						}

						if (moveNext == false)
							break;

						this.SetProgressForCreateAsset(iter.Current);
						yield return yieldInstruction;
					}
				}
			}
		
			Progress = 1f;
		}

		protected void SetProgressForWWWLoad(float progress)
		{
			Progress = (progress * 0.5f);
		}

		protected void SetProgressForCreateAsset(float progress)
		{
			Progress = 0.5f + (progress * 0.45f);
		}

		/// <summary>
		/// Progress is set to 1 before the throw, so observers of SetProgress see the load as
		/// finished even when it fails.
		/// </summary>
		protected void ThrowError(string error)
		{
			Progress = 1f;
			Error = new InvalidOperationException(error);
			throw Error;
		}
		#endregion
	}
}
