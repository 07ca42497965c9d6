/*
 * Runs queued coroutines one at a time on a single scene object named "HttpRequestDownloader".
 * Every 0.1 seconds, Routine takes the next enumerator and steps it by hand, yielding each Current
 * so that Unity waits on it as in a normal coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvdaFen.Net {
	public class HttpRequestDownloader : MonoBehaviour {

		private static GameObject instance;

		private Queue<IEnumerator> enumerators = new Queue<IEnumerator> ();
		
		/// <summary>
		/// Reuses a root object with that name if one exists; otherwise it creates one and adds
		/// this component.
		/// </summary>
		public static GameObject Instance {
			get {
				if (instance == null) {
					instance = GameObject.Find("/HttpRequestDownloader");
					if (instance == null) {
						instance = new GameObject("HttpRequestDownloader");
						instance.AddComponent<HttpRequestDownloader>();
					}
				}
				
				return instance;
			}
		}

		[Obsolete("Please use AddEnumerator(IEnumerator) instead")]
		public void SetData (HttpRequest data) {
		}

		public void AddEnumerator(IEnumerator enumerator) {
			enumerators.Enqueue (enumerator);
		}

		// Use this for initialization
		void Start () {
			StartCoroutine ("Routine");
		}

		void OnApplicationQuit() {
			StopCoroutine ("Routine");
		}
		
		public IEnumerator Routine () {
			while (true) {
				if (enumerators.Count > 0) {
					IEnumerator tmp = enumerators.Dequeue();
					if (tmp != null) {
						bool ok = true;
						do {
							try {
								ok = tmp.MoveNext();
							} catch (Exception e) {
								ok = true;
								EvdaFenDebugTrace.TaggedError(GetType().Name, e.ToString(), e);
							}
							if (ok) yield return tmp.Current;
						}
						while (ok);
					}
				}
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
}
