/*
 * Loads a prefab GameObject either from Resources or from an asset bundle, and exposes a Progress
 * value for callers to poll. GetOrCreate joins the bundle and prefab names into one identifier,
 * and OnIdentifierChanged splits it back into BundleName and PrefabName. For bundles, LoadAsset
 * first drives the bundle loader's own enumerator and then loads the prefab from the bundle.
 * Bundle progress fills 0 to 0.5, prefab progress fills 0.5 to 0.95, and the end of the load sets
 * 1. UnloadAsset releases the bundle loader that LoadAsset took.
 */
using System;
using System.Collections;
using UnityEngine;

namespace EvdaFen.Loader
{
	public sealed class PrefabLoader : AssetLoader
	{
		/// <summary>
		/// GetOrCreate copies LoadPrefabFrom and EditorOnlyFolder onto every loader it returns, but
		/// LoadAsset reads LoadAsync directly each time it runs.
		/// </summary>
		public static bool LoadAsync = false;
		public static LoadPrefabFrom LoadPrefabFrom = LoadPrefabFrom.DefaultLocation;
		public static string EditorOnlyFolder = "Assets";
		
		#region private data
		AssetBundleLoader _assetBundleLoader;
		#endregion
		
		#region private functions, properties
		public PrefabLoader()
		{
		}
		#endregion

		#region public functions, properties
		public static PrefabLoader GetOrCreate(string bundleName, string prefabName)
		{
			// OnIdentifierChanged splits on '|', so the bundle name must come first and the prefab
			// name second.
			var l = GetOrCreate<PrefabLoader>(bundleName + "|" + prefabName);
			l.From = LoadPrefabFrom;
			l.Folder = EditorOnlyFolder;
			return l;
		}

		public string BundleName
		{
			get;
			private set;
		}

		public string PrefabName
		{
			get;
			private set;
		}

		public LoadPrefabFrom From
		{
			get;
			set;
		}

		public string Folder
		{
			get;
			set;
		}

		public GameObject Prefab
		{
			get { return (GameObject)Asset;	}
			private set { Asset = value; }
		}
		#endregion

		#region override AssetLoader
		protected override void OnIdentifierChanged()
		{
			// For "ui|Button", names is ["ui", "Button"]; an identifier with no '|' gives one
			// element, and names[1] then throws.
			string[] names = Identifier.Split('|');
			BundleName = names[0];
			PrefabName = names[1];
		}

		protected override IEnumerator LoadAsset()
		{
			if (From == LoadPrefabFrom.Resources)
			{
				if (LoadAsync == true)
				{
					ResourceRequest resourcesRequest = Resources.LoadAsync<GameObject>(PrefabName);
					while (resourcesRequest.isDone == false)
					{
						// This check runs on every poll, so an Unload during loading ends the
						// coroutine without assigning Prefab.
						if (Unloaded)
                            yield break;
						
						this.SetProgressForPrefabLoad(resourcesRequest.progress);
	                    yield return yieldInstruction;
					}
					
					Prefab = (GameObject)resourcesRequest.asset;
				}
				else
				{
					Prefab = Resources.Load<GameObject>(PrefabName);
				}
			}
			else
			{
				// The bundle must be fully loaded before LoadAsset can be called on its
				// AssetBundle, so the nested enumerator is drained first.
				_assetBundleLoader = AssetBundleLoader.GetOrCreate(BundleName);
				IEnumerator iter = _assetBundleLoader.Load(true);
				while (iter.MoveNext())
				{
					if (Unloaded)
                        yield break;
					
					this.SetProgressForAssetBundleLoad(_assetBundleLoader.Progress);
					yield return iter.Current;
				}
				
				if (LoadAsync == true)
				{
					if (UnityEngine.Application.HasProLicense())
					{
						AssetBundleRequest request = _assetBundleLoader.AssetBundle.LoadAssetAsync<GameObject>(PrefabName);
						while (request.isDone == false)
						{
							if (Unloaded)
		                        yield break;
							
							this.SetProgressForPrefabLoad(request.progress);
		                    yield return yieldInstruction;
						}
						
						Prefab = (GameObject)request.asset;
					}
					else
					{
						Debug.LogWarning("AssetBundle LoadAsync is not supported.");
					}
				}
				else
				{
					Prefab = _assetBundleLoader.AssetBundle.LoadAsset<GameObject>(PrefabName);
				}
			}
			
			Progress = 1;
		}

		private void SetProgressForAssetBundleLoad(float progress)
		{
			Progress = progress * 0.5f;
		}
		
		private void SetProgressForPrefabLoad(float progress)
		{
			// Maps 0..1 onto 0.5..0.95: a progress of 0.4 becomes 0.5 + 0.18 = 0.68. Only the end
			// of LoadAsset sets Progress to 1.
			Progress = 0.5f + (progress * 0.45f);
		}

		protected override void UnloadAsset()
		{
			if (From == LoadPrefabFrom.Resources)
			{
			}
			else
			{
				if (_assetBundleLoader != null)
				{
					_assetBundleLoader.Unload();
					_assetBundleLoader = null;
				}
			}
			
			Prefab = null;
		}
		#endregion
	}
}
