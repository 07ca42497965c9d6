/*
 * Loads one or more Texture2D objects for a file name, trying sources in a fixed order, and
 * exposes them as TextureList and Progress. LoadAsset first asks TextureDestroyer for textures
 * released earlier under the same name. It then lets each selector try in turn to assign the
 * enumerator: Resources, the editor-only folder, a TextureDecoder over a local file, and last a
 * WWW download, which always assigns one. When Async is set, decoding runs on a worker thread, and
 * the results become textures on the main thread through UIThreadDispatcher. UnloadAsset hands
 * textures to TextureDestroyer rather than destroying them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Amib.Threading;
using EvdaFen.Imaging;
using EvdaFen.IO;
using EvdaFen.Threading;
using UnityEngine;

namespace EvdaFen.Loader
{
	public sealed class TextureLoader : AssetLoader
	{
		/// <summary>
		/// Every GetOrCreate call copies these onto the returned loader, overwriting any per-loader
		/// values set earlier.
		/// </summary>
		public static LoadTextureFrom LoadTextureFrom = LoadTextureFrom.DefaultLocation;
		public static bool LoadAsync = true;
		public static string EditorOnlyFolder = "Assets";
		
		#region private data
		/// <summary>
		/// This is volatile because the worker thread clears it in DecodeAsync while the main
		/// thread reads it in UnloadAsset.
		/// </summary>
		volatile IWorkItemResult _workItemResult;
		WWWLoader _wwwLoader;
		#endregion
		
		#region private functions, properties
		public TextureLoader()
		{
		}
		#endregion

		#region public functions, properties
		[Obsolete("Use LoadAsync", true)]
		public static bool Threaded
		{
			get { return LoadAsync; }
			set { LoadAsync = value;}
		}

		public static TextureLoader GetOrCreate(string fileName)
		{
			var l = GetOrCreate<TextureLoader>(fileName);
			l.Async = LoadAsync;
			l.From = LoadTextureFrom;
			l.Folder = EditorOnlyFolder;
			return l;
		}

		public bool Async
		{
			get;
			set;
		}

		public LoadTextureFrom From
		{
			get;
			set;
		}

		public string Folder
		{
			get;
			set;
		}

		public string FileName
		{
			get { return Identifier; }
		}

		public bool ConvertToEtc1IfPossible
		{
			get;
			set;
		}

		public bool ConvertToPvrtcIfPossible
		{
			get;
			set;
		}

		public bool Readable
		{
			get;
			set;
		}

		public int TextureCount
		{
			get { return TextureList != null ? TextureList.Length : 0; }
		}

		public Texture2D Texture
		{
			get { return TextureList != null ? TextureList[0] : null; }
			private set
			{
				// Setting Texture on an empty loader creates a one-element TextureList. On a list
				// with several textures it replaces only element 0.
				if (TextureList == null)
					TextureList = new Texture2D[1];

				TextureList[0] = value;
			}
		}

		public Texture2D[] TextureList
		{
			get { return (Texture2D[])Asset; }
			private set { Asset = value;	}
		}
		#endregion

		#region override AssetLoader
		protected override IEnumerator LoadAsset()
		{
            Texture2D[] textures;

            // A revived entry skips every loading path, so Progress is set here directly because
            // no enumerator runs.
            if (TextureDestroyer.TryRevive(FileName, out textures))
            {
                TextureList = textures;
                Progress = 1f;
                yield break;
            }

			#pragma warning disable 219
			IEnumerator loadTextureIEnumerator = null;
			if (loadTextureIEnumerator == null)
				LoadTextureFromResourcesEnumerator(ref loadTextureIEnumerator);

			if (loadTextureIEnumerator == null)
				LoadTextureFromEditorOnlyFolderEnumerator(ref loadTextureIEnumerator);
			
			if (loadTextureIEnumerator == null)
				LoadTextureFromTextureDecoder(ref loadTextureIEnumerator);
			
			if (loadTextureIEnumerator == null)
	   			LoadTextureFromWWWLoaderIEnumerator(ref loadTextureIEnumerator);
			
			if (loadTextureIEnumerator == null)
				throw new InvalidOperationException("should not be here");

			while (loadTextureIEnumerator.MoveNext())
				yield return loadTextureIEnumerator.Current;
		}

		private void LoadTextureFromResourcesEnumerator(ref IEnumerator loadTextureIEnumerator)
		{
			if (From == LoadTextureFrom.Resources)
			{
				loadTextureIEnumerator = LoadTextureFromResources();
			}
		}
		
		private IEnumerator LoadTextureFromResources()
		{
			string directory = Path.GetDirectoryName(FileName);
			// Resources paths take no extension, so "ui/icons/star.png" is loaded as
			// "ui/icons/star" and a bare "star.png" as "star".
			Texture2D t = Resources.Load<Texture2D>((string.IsNullOrEmpty(directory) ? "" : directory + "/") + Path.GetFileNameWithoutExtension(FileName));
            Texture = t;
			Progress = 1f;
			yield break;
		}
		
		private void LoadTextureFromEditorOnlyFolderEnumerator(ref IEnumerator loadTextureIEnumerator)
		{
			if ((Application.isEditor == true) && (From == LoadTextureFrom.EditorOnlyFolder))
			{
				loadTextureIEnumerator = LoadTextureFromEditorOnlyFolder();
			}
		}

		private IEnumerator LoadTextureFromEditorOnlyFolder()
		{
			yield break;
		}

		private void LoadTextureFromTextureDecoder(ref IEnumerator loadTextureIEnumerator)
		{
			string filePath = string.Empty;
			if (From == LoadTextureFrom.StreamingAssets)
			{
				filePath = FileRequestManager.FilePath(FileName);
			}
			else if (From == LoadTextureFrom.Directly)
			{
				filePath = FileName;
			}

            // File.Open cannot open jar: paths, so these, like any other source, are left to the
            // WWW selector.
            if (string.IsNullOrEmpty(filePath) == false && filePath.StartsWith("jar:") == false)
            {
                FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                TextureDecoder decoder = null;

                if (fileStream == null)
                    ThrowError(string.Format("{0} Stream is null", FileName));

                if (fileStream.Length == 0)
                {
                    fileStream.Close();
                    ThrowError(string.Format("{0} Stream is empty", FileName));
                }

                // An exception from TextureDecoder.Create is swallowed. Decoder then stays null,
                // the stream is closed below, and the WWW selector gets the file instead.
                try
                {
                    decoder = TextureDecoder.Create(fileStream);
                    decoder.ConvertToEtc1IfPossible = ConvertToEtc1IfPossible;
                    decoder.ConvertToPvrtcIfPossible = ConvertToPvrtcIfPossible;
                }
                catch (Exception)
                {
                }

                if (decoder == null)
                {
                    fileStream.Close();
                }
                else
                {
                    loadTextureIEnumerator = LoadTextureFromStreamingAssets(decoder, fileStream);
                }
            }
		}

		private IEnumerator LoadTextureFromStreamingAssets(TextureDecoder decoder, Stream fileStream)
		{
			bool loaded = false;
			
			this.DecodeAsync(decoder, fileStream,
				delegate
				{
					// This runs on the main thread through UIThreadDispatcher. The Unloaded checks
					// before and after building the textures keep an unloaded loader from taking
					// the new textures.
					if (Unloaded)
						return;
						
					Texture2D[] textureArray = new Texture2D[decoder.TextureCount];
					for (int i = 0; i < decoder.TextureCount; ++i)
					{
						Texture2D t = new Texture2D(decoder.Width, decoder.Height, decoder.TextureFormat, decoder.MipMap);
                        // Each decoded image index becomes its own texture, named like
                        // "bg.png[0]", "bg.png[1]".
                        Texture2DExtensionMethods.LoadImageRaw(t, decoder, i, Readable == false);
						t.name = string.Format("{0}[{1}]", FileName, i);
						textureArray[i] = t;
					}

					if (Unloaded)
						return;
						
					TextureList = textureArray;
					Progress = 1f;
					loaded = true;
					decoder.ClearTemporaries();
				},
				delegate (string error)
				{
					ThrowError(error);
				});
			
			// The callback captures loaded and sets it to true only on success. A failed decode
			// ends this loop through the Error check, and an unload ends it through Unloaded.
			while (loaded == false)
			{
				if (Unloaded)
					yield break;

				if (Error != null)
					yield break;

				yield return yieldInstruction;
			}
		}
		
		private void DecodeAsync(TextureDecoder decoder, Stream stream, Action callback, Action<string> onError)
		{
			Action packingListLoaded = delegate
			{
				try
				{
					if (stream == null)
						throw new InvalidOperationException("Stream is null");

					if (stream.Length == 0)
						throw new InvalidOperationException("Stream is empty");

					// Disposing the stream here closes the file opened in
					// LoadTextureFromTextureDecoder, both on success and when Decode throws.
					using (stream)
					{
						OnHeaderReady headerReady = 
							delegate(int width, int height, int depth, int[] bits)
							{
								Debug.Log(FileName + ":" + width + ":" + height + ":" + depth);
							};

						decoder.Decode(stream, null);
					}
					
					_workItemResult = null;
					// The callback creates Unity textures, so it is sent back to the main thread
					// instead of running on the worker.
					UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(callback);
				}
				catch (Exception ex)
				{
					_workItemResult = null;
					if (onError != null)
					{
						UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(delegate()
						{
							onError(string.Format("{0} LoadImageAsync Error: {1}", FileName, ex.Message));
						});
					}
				}
			};
			
			// Without Async, the whole decode is queued on the main thread.
			if (Async == true)
			{
				_workItemResult = ThreadService.StartThread("LoadImageAsync", packingListLoaded, EvdaFen.Threading.WorkItemPriority.Lowest);
			}
			else
			{
				UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(packingListLoaded);
			}
		}
		
		private void LoadTextureFromWWWLoaderIEnumerator(ref IEnumerator loadTextureIEnumerator)
		{
			string filePath;
			if (From == LoadTextureFrom.StreamingAssets)
			{
				filePath = FileRequestManager.FilePath(FileName);
			}
			else
			{
				filePath = FileName;
			}

			loadTextureIEnumerator = LoadTextureFromWWWLoader(filePath);
		}
		
		private IEnumerator LoadTextureFromWWWLoader(string filePath)
		{
			_wwwLoader = new WWWLoader();
			_wwwLoader.Identifier = Identifier;
			_wwwLoader.FilePath = filePath;
			_wwwLoader.CreateAssetFromWWW = CreateAssetFromWWW;
			_wwwLoader.SetProgress = SetProgress;
			
            IEnumerator iter = _wwwLoader.Load();

            // C# does not allow a yield return inside a try block that has a catch clause. So only
            // MoveNext is wrapped, and Current is yielded outside the try.
            while (true)
			{
                bool moveNext;

                try
                {
                    moveNext = iter.MoveNext();
                }
                catch (Exception ex)
                {
                    moveNext = false;
                    _wwwLoader = null;
                    ThrowError(ex.Message);
                }

                if (moveNext == false)
                    break;

                yield return iter.Current;
            }
			
			_wwwLoader = null;
		}

		private void SetProgress(float progress)
		{
			Progress = progress;
		}

		private IEnumerator<float> CreateAssetFromWWW(WWW www)
		{
			Texture = Readable ? www.texture : www.textureNonReadable;
			yield return 1f;
		}

		protected override void UnloadAsset()
		{
			// Passing Unloaded on lets the WWWLoader loop stop on its next poll.
			if (_wwwLoader != null)
				_wwwLoader.Unloaded = this.Unloaded;
				
            _wwwLoader = null;

			if (_workItemResult != null)
				_workItemResult = null;
			
			if (TextureList != null)
			{
				// Handing the list to TextureDestroyer lets a later load of the same FileName
				// revive it within WaitingTime.
				TextureDestroyer.DestroyLater(FileName, TextureList);
				TextureList = null;
			}
		}
		#endregion
	}
}
