/*
 * Keeps one BaseTenjin per credential key and builds each on its first request. A request with a
 * shared secret is cached under apiKey + "." + sharedSecret, so the same apiKey with and without a
 * secret yields two separate instances.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class Tenjin {
	public delegate void DeferredDeeplinkDelegate(Dictionary<string, string> deferredLinkData);

	private static Dictionary<String, BaseTenjin> _instances = new Dictionary<string,BaseTenjin>();

	public static BaseTenjin getInstance(string apiKey){
		if (!_instances.ContainsKey (apiKey)) {
			_instances.Add (apiKey, createTenjin (apiKey, null));
		}
		return _instances[apiKey];
	}

	public static BaseTenjin getInstance(string apiKey, string sharedSecret){
		string key = apiKey + "." + sharedSecret;
		if (!_instances.ContainsKey (key)) {
			_instances.Add (key, createTenjin (apiKey, sharedSecret));
		}
		return _instances[key];
	}

	private static BaseTenjin createTenjin(string apiKey, string sharedSecret){
		// The host object is hidden and survives scene loads, so the cached component stays usable
		// for the whole run.
		GameObject go = new GameObject ("Tenjin");
		go.hideFlags = HideFlags.HideAndDontSave;
		GameObject.DontDestroyOnLoad (go);
		BaseTenjin tenjin = go.AddComponent<AndroidTenjin>();

		if (sharedSecret != null) {
			tenjin.Init (apiKey, sharedSecret);
		} else {
			tenjin.Init (apiKey);
		}
		return tenjin;
	}
}
