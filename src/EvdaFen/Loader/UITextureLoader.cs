/*
 * A component that holds one loaded texture for its current FileName and reports it through
 * TextureLoaded and TextureListLoaded. It keeps two loaders: _textureLoader while a load is
 * running and _currentTextureLoader for the finished one, so the old texture is released only
 * after the new one has been delivered. Setting FileName while the object is active restarts
 * loading. Enabling the component starts a load, and disabling it unloads both loaders.
 */
using System;
using System.Collections;
using UnityEngine;

namespace EvdaFen.Loader
{
	public class UITextureLoader : MonoBehaviour
	{
		public static Action<string> ExceptionCallback;
		
		public OnTextureDelegate TextureLoaded;
		public OnTextureListDelegate TextureListLoaded;

        public Texture2D DefaultTexture = null;
		public bool ConvertToEtc1IfPossible;
		public bool ConvertToPvrtcIfPossible;
		public bool Readable;
		
		#region embedded class implementation
		public delegate void OnTextureDelegate(Texture2D tex);
		public delegate void OnTextureListDelegate(Texture2D[] textures);
		#endregion

		#region public functions, properties
		public string FileName
		{
			get { return _fileName; }
			set
			{
				// Setting the same name again does not reload. If no load is running, it sends the
				// finished texture to TextureLoaded again.
				if (_fileName != value)
				{
					_fileName = value;
					
					// While the object is inactive, only the name is stored; OnEnable starts the
					// load later.
					if (this.gameObject.activeInHierarchy == true)
					{
						if (string.IsNullOrEmpty(_fileName))
						{
							this.StopAllCoroutines();
							DestroyTextureLoader();
							DestroyCurrentTextureLoader();
						}
						else
						{
							this.StopAllCoroutines();
							DestroyTextureLoader();
							this.StartCoroutine(InitTexture());
						}
					}
				}
				else
				{
					if ((_textureLoader == null) && (_currentTextureLoader != null))
					{
						Texture2D texture = _currentTextureLoader.Texture;
						if (texture != null)
						{
							if (TextureLoaded != null)
								TextureLoaded(texture);
						}					
					}
				}
			}
		}
		#endregion

		#region private data
		private TextureLoader _textureLoader = null;
		private TextureLoader _currentTextureLoader = null;
		private string _fileName = string.Empty;
		#endregion
		
		#region private functions
		IEnumerator InitTexture()
		{
			if (string.IsNullOrEmpty(FileName))
				yield break;
			
			_textureLoader = TextureLoader.GetOrCreate(FileName);
			_textureLoader.ConvertToEtc1IfPossible = ConvertToEtc1IfPossible;
			_textureLoader.ConvertToPvrtcIfPossible = ConvertToPvrtcIfPossible;
			_textureLoader.Readable = Readable;

            IEnumerator iter = _textureLoader.Load(true);
			while (iter.MoveNext())
				yield return iter.Current;

			OnTextureLoaded();
		}
		
		void OnTextureLoaded()
		{
			if (_textureLoader != null)
			{
				// An error is reported by file name, but any texture that did load is still
				// delivered below.
				if ((_textureLoader.Error != null) && (ExceptionCallback != null))
				{
					ExceptionCallback(this.FileName);
				}

				if (_textureLoader.Texture != null)
				{
					if (TextureLoaded != null)
						TextureLoaded(_textureLoader.Texture);
				}
				
				if (_textureLoader.TextureList != null)
				{
					if (TextureListLoaded != null)
						TextureListLoaded(_textureLoader.TextureList);
				}

				// The previous loader is unloaded only after the callbacks have run, so listeners
				// switch textures before the old ones go to TextureDestroyer.
				DestroyCurrentTextureLoader();

				_currentTextureLoader = _textureLoader;
				_textureLoader = null;
			}
		}
		#endregion
		
		#region MonoBehaviour functions
		void OnEnable()
		{
			DestroyTextureLoader();
			this.StartCoroutine(InitTexture());
		}
		
		void OnDisable()
		{
			DestroyTextureLoader();
			DestroyCurrentTextureLoader();
		}
		
		void DestroyTextureLoader()
		{
			// Listeners receive null whenever a pending load is cancelled, including on every
			// OnEnable and OnDisable, and should treat it as clearing the texture.
			if (TextureLoaded != null)
				TextureLoaded(null);

			if (_textureLoader != null)
			{
				_textureLoader.Unload();
				_textureLoader = null;
			}
		}
		
		void DestroyCurrentTextureLoader()
		{
			if (_currentTextureLoader != null)
			{
				_currentTextureLoader.Unload();
				_currentTextureLoader = null;
			}
		}

		/// <summary>
		/// Returns the component already on go, or adds one, so repeated calls share a single
		/// loader per GameObject.
		/// </summary>
		public static UITextureLoader Get(GameObject go)
		{
			UITextureLoader loader = go.GetComponent<UITextureLoader>();
			if (loader == null)	loader = go.AddComponent<UITextureLoader>();
			return loader;
		}
		#endregion
	}
}
