/*
 * Keeps one shared set of name/value cookie pairs that lasts between runs under the "COOKIEDATA"
 * preference. The private constructor loads the stored string once. The static Set and Del change
 * the shared dictionary and then write the whole set back, while Get only reads it. The stored
 * form is "name=value; name=value", with both parts URL-escaped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvdaFen.IO;

namespace EvdaFen.Net {
	/**
	 * NOT THREAD-SAFE
	 */
	internal class HttpCookie : Dictionary<string, string> {
		private static readonly HttpCookie Singleton = new HttpCookie();
		
		private HttpCookie() {
			Load();
		}
		
		private void Unserialize(string data) {
			if (!string.IsNullOrEmpty(data)) {
				string[] elements = data.Split(new char[] {';', ' '});

				// Splitting "a=1; b=2" on both ';' and ' ' gives "a=1", "" and "b=2"; the empty
				// middle element has an empty key and is skipped below.
				for (int i = 0, c = elements.Length; i < c; i++) {
					string[] pair = elements[i].Split(new char[] {'='}, 2);
					
					if (pair.Length > 0) {
						string key = pair[0];
						
						if ((key != null) && (key != string.Empty)) {
							// A part with no '=' becomes a key with an empty value, and a repeated
							// key overwrites the earlier value.
							string val = pair.Length > 1 ? pair[1] : string.Empty;
						
							this[UnityEngine.WWW.UnEscapeURL(key)] = UnityEngine.WWW.UnEscapeURL(val);
						}
					}
				}
			}
		}
		
		private string Serialize() {
			StringBuilder serialized = new StringBuilder();
			
			foreach (KeyValuePair<string, string> pair in this) {
				// Keys and values are URL-escaped here and unescaped in Unserialize, so a value
				// holding ';', ' ' or '=' comes back as it was after a save and reload.
				serialized.AppendFormat("{0}={1}; ", UnityEngine.WWW.EscapeURL(pair.Key), UnityEngine.WWW.EscapeURL(pair.Value));
			}
			
			return serialized.ToString().TrimEnd(new char[] {';', ' '});
		}

		private void Save() {
			IO.Preferences.Instance.SetString("COOKIEDATA", Serialize());
			IO.Preferences.Instance.Save();
		}
			
		private void Load() {
			Clear();
			Unserialize(IO.Preferences.Instance.GetString("COOKIEDATA", string.Empty));
		}

		/// <summary>
		/// Unlike the private Load, this merges into the current pairs without clearing them and
		/// does not save them.
		/// </summary>
		public void Load(string cookiedata) {
			Unserialize(cookiedata);
		}
		
		public override string ToString() {
			return Serialize();
		}

		public static void Set(string key, object value) {
			Singleton[key] = value != null ? value.ToString() : string.Empty;
			Singleton.Save();
		}
		
		public static string Get(string key) {
			string result = null;
			
			if (Singleton.TryGetValue(key, out result)) {
				return result;
			} else {
				return null;
			}
		}
		
		public static void Del(string key) {
			Singleton.Remove(key);
			Singleton.Save();
		}
		
		public static string ToSerializedString() {
			return Singleton.ToString();
		}
	}
}
