/*
 * Delays destruction of released textures, so a loader that asks for the same file name soon after
 * can take them back instead of loading them again. DestroyLater queues textures together with the
 * current time, and TryRevive removes and returns a queued entry by name. Update destroys entries
 * older than WaitingTime. When no instance is active, textures are destroyed at once, and
 * disabling the component destroys everything in the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvdaFen.Loader
{
	public class TextureDestroyer : MonoBehaviour
	{
		#region Embedded Class
		[Serializable]
		public class TexturePoolElement
		{
			public string FileName = string.Empty;
			public Texture2D[] Textures;
			public float Time;
		}
		#endregion

		#region Public data
		public List<TexturePoolElement> Textures;
        public static TextureDestroyer Instance;
		public float WaitingTime = 8f;
		#endregion
		
		#region MonoBehaviour functions
		void OnEnable()
		{
			Instance = this;
		}
		
		void OnDisable()
		{
			foreach (TexturePoolElement element in Textures)
			{
				DestroyTexture(element.FileName, element.Textures, "OnDestroy");
				element.Textures = null;
			}
			
			Textures.Clear();
			Instance = null;
		}

        void Update()
		{
			// Entries are collected first and removed in a second loop, because removing from
			// Textures inside its own foreach would throw.
			List<TexturePoolElement> destroyes = new List<TexturePoolElement>();
			foreach (TexturePoolElement element in Textures)
			{
				// An entry added at Time.time 10 with WaitingTime 8 is destroyed on the first
				// frame after 18.
				if (element.Time + WaitingTime < Time.time)
				{
					destroyes.Add(element);
				}
			}
			
			foreach (TexturePoolElement element in destroyes)
			{
				DestroyTexture(element.FileName, element.Textures, "Update");
				element.Textures = null;
				Textures.Remove(element);
			}
		}
		#endregion
		
		public static bool TryRevive(string fileName, out Texture2D[] textures)
		{
			textures = null;
			if (Instance == null)
				return false;

			// If several entries share a file name, the earliest one queued is revived. Removing
			// it from the list keeps Update from destroying textures that are back in use.
			int index = Instance.Textures.FindIndex(
				delegate(TexturePoolElement x)	{
					return x.FileName == fileName;
				});
			
			if (index == -1)
				return false;

			textures = Instance.Textures[index].Textures;
			Instance.Textures.RemoveAt(index);
			return true;
		}

		public static void DestroyLater(string fileName, params Texture2D[] textures)
		{
			if (Instance == null)
			{
				DestroyTexture(fileName, textures, "DestroyLater");
			}
			else
			{
				TexturePoolElement element = new TexturePoolElement();
				element.FileName = fileName;
				element.Time = Time.time;
				element.Textures = textures;
				Instance.Textures.Add(element);
			}
		}

		private static void DestroyTexture(string fileName, Texture[] textures, string from)
        {
            // The choice follows the global TextureLoader.LoadTextureFrom, not the From of the
            // loader that made the textures. Textures from Resources are unloaded; all others are
            // destroyed.
            if (TextureLoader.LoadTextureFrom == LoadTextureFrom.Resources)
            {
				foreach (Texture t in textures)
					Resources.UnloadAsset(t);
            }
            else
            {
				foreach (Texture t in textures)
					UnityEngine.Object.Destroy(t);
            }
		}
	}
}
