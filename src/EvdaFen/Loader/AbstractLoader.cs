using System;
using System.Collections;
using System.Collections.Generic;

namespace EvdaFen.Loader
{
	/// <summary>
	/// A loader shared by everyone asking for the same identifier: GetOrCreate gives the one
	/// loader of a type and identifier and counts the users; Unload lets one user go and unloads
	/// when none is left, UnloadAll unloads at once. Load runs the load once; a later or second
	/// caller waits until it has ended.
	/// </summary>
	public abstract class AbstractLoader : ILoader
	{
		static readonly Dictionary<string, AbstractLoader> loaders = new Dictionary<string, AbstractLoader>();

		/// <summary> What a waiting load yields each step: the next frame. </summary>
		protected object yieldInstruction = null;

		private string identifier;
		private int users;

		public static T GetOrCreate<T>(string identifier) where T : AbstractLoader, new()
		{
			string key = typeof(T).FullName + ":" + identifier;
			lock (loaders)
			{
				AbstractLoader loader;
				if (!loaders.TryGetValue(key, out loader))
				{
					loader = new T();
					loader.Identifier = identifier;
					loaders[key] = loader;
				}
				loader.users++;
				return (T)loader;
			}
		}

		public string Identifier
		{
			get { return identifier; }
			set
			{
				identifier = value;
				OnIdentifierChanged();
			}
		}

		public bool Started { get; private set; }
		public float Progress { get; protected set; }
		public Exception Error { get; protected set; }
		public bool Unloaded { get; private set; }

		protected virtual void OnIdentifierChanged()
		{
		}

		protected abstract IEnumerator LoadCore();

		protected abstract void UnloadCore();

		public IEnumerator Load(bool async = false)
		{
			if (Started)
			{
				while (Progress < 1f && Error == null && !Unloaded)
					yield return yieldInstruction;
				yield break;
			}

			Started = true;
			Unloaded = false;
			Error = null;
			Progress = 0f;

			IEnumerator iter = LoadCore();
			while (true)
			{
				try
				{
					if (!iter.MoveNext())
						break;
				}
				catch (Exception ex)
				{
					if (Error == null)
						Error = ex;
					Progress = 1f;
					yield break;
				}
				yield return iter.Current;
			}
		}

		public void Unload()
		{
			if (--users > 0)
				return;
			UnloadAll();
		}

		public void UnloadAll()
		{
			users = 0;
			lock (loaders)
			{
				foreach (var pair in loaders)
				{
					if (pair.Value == this)
					{
						loaders.Remove(pair.Key);
						break;
					}
				}
			}
			Unloaded = true;
			Started = false;
			UnloadCore();
		}

		/// <summary> Ends the load with the error: Progress reaches 1 and Error is set, then it throws. </summary>
		protected void ThrowError(string error)
		{
			Progress = 1f;
			Error = new InvalidOperationException(error);
			throw Error;
		}
	}
}
