/*
 * Downloads a URL to a file with Unity's WWW, one component per download, all on one shared,
 * lazily created GameObject. Download fires the before-start event and starts a coroutine that
 * polls the request each frame until it is done or cancelled. The coroutine then writes the bytes
 * to OutputPath or raises the cancel or error event, logs a tab-separated line and destroys the
 * component.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using System.Text.RegularExpressions;
using EvdaFen.Net;
using EvdaFen.Net.FileDownloader;

public class WWWFileDownloaderComponent : MonoBehaviour, IFileDownloader {
	// Variables.
	static int counter;
	/// <summary>
	/// Taken from the static counter when the coroutine starts, so the first download logs id 1.
	/// </summary>
	private int RequestId;
	private static GameObject _WWWFileDownloaderGameObject = null;

	// Properties.
	public string Url { get; set; }
	public string OutputPath { get; set; }
	public System.IO.Stream OutputStream { get; set; }
	public States State { get; protected set; }
	public Int64 TotalLength { get; protected set; }
	public Int64 DownloadedLength { get; protected set; }
	public float Progress { get; protected set; }

	public event Action<IFileDownloader> OnBeforeStart;
	public event Action<IFileDownloader> OnAfterStart;
	public event Action<IFileDownloader> OnProgressChanged;
	public event Action<IFileDownloader> OnComplete;
	public event Action<IFileDownloader> OnCancelled;
	public event Action<IFileDownloader, Exception> OnError;

	protected bool IsInternetConnectionAvailable { get { return HttpRequest.IsInternetConnectionAvailable; } }
	protected static GameObject WWWFileDownloaderGameObject
	{
		get
		{
			// Unity's null check is also true for a destroyed object, so a new host is made in
			// that case.
			if (_WWWFileDownloaderGameObject == null)
			{
				_WWWFileDownloaderGameObject = new GameObject("WWWFileDownloader");
			}
			return _WWWFileDownloaderGameObject;
		}
	}

	public static WWWFileDownloaderComponent Create()
	{
		return WWWFileDownloaderGameObject.AddComponent<WWWFileDownloaderComponent>();
	}

	public static WWWFileDownloaderComponent Create(string Url, string OutputPath)
	{
		WWWFileDownloaderComponent FileDownloader = Create();
		FileDownloader.Url = Url;
		FileDownloader.OutputPath = OutputPath;
		return FileDownloader;
	}

	private UnityEngine.WWW www;

	public void Download()
	{
		TriggerOnBeforeStart();
		// The coroutine runs to its first yield at once; if an OnBeforeStart handler called
		// Cancel, State is no longer Start and nothing happens.
		StartCoroutine(DownloadCoroutine());
	}

	public void Cancel()
	{
		// Only sets a flag; the coroutine sees it at the next frame and raises OnCancelled.
		State = States.Cancelled;
	}

	IEnumerator DownloadCoroutine()
	{
		// Stops a second run on the same component.
		if (www == null && State == States.Start)
		{
			RequestId = ++counter;
			TriggerOnAfterStart();
			www = new UnityEngine.WWW(this.Url);
			while (!www.isDone && State != States.Cancelled)
			{
				Progress = www.progress;
				TriggerOnProgressChanged();
				yield return new WaitForEndOfFrame();
			}

			try
			{
				// Checked before the cancel flag, so a failed request reports OnError even if it
				// was cancelled.
				if (!string.IsNullOrEmpty(www.error))
				{
					throw (new Exception(www.error));
				}


				if (State != States.Cancelled)
				{
					TotalLength = www.size;
					// Both lengths come from the finished size; none is reported while
					// downloading.
					DownloadedLength = TotalLength;
					System.IO.File.WriteAllBytes(OutputPath, www.bytes);
					TriggerOnComplete();
				}
				else
				{
					TriggerOnCancelled();
				}
			}
			catch (Exception exception)
			{
				TriggerOnError(exception);
			}
		}
	}

	protected void TriggerOnBeforeStart()
	{
		State = States.Start;
		if (OnBeforeStart != null) OnBeforeStart(this);
	}

	protected void TriggerOnAfterStart()
	{
		InternalLogMessage("START");
		State = States.Connecting;
		if (OnAfterStart != null) OnAfterStart(this);
	}

	protected void TriggerOnProgressChanged()
	{
		State = States.Downloading;
		if (OnProgressChanged != null) OnProgressChanged(this);
	}

	protected void TriggerOnComplete()
	{
		State = States.Complete;
		InternalLogMessage("END", "200", (int)www.size);
		if (OnComplete != null) OnComplete(this);
		// Each component serves one download and is removed after its event.
		Destroy(this);
	}

	protected void TriggerOnCancelled()
	{
		State = States.Cancelled;
		InternalLogMessage("CANCEL", "0", (int)www.size);
		if (OnCancelled != null) OnCancelled(this);
		Destroy(this);
	}

	protected void TriggerOnError(Exception exception)
	{
		State = States.Failed;
		var uri = new Uri(Url);
		// Newlines become a literal backslash-n so the entry stays on one log line.
		InternalLogMessage("ERROR", Regex.Replace(exception.ToString(), @"\r\n?|\n", @"\n"));
		if (OnError != null) OnError(this, exception);
		Destroy(this);
	}

	private void InternalLogMessage(string logType = "UNKNOWN", string status = "", int receiveLength = 0)
	{
		var uri = new Uri(Url);
		InternalLogMessage(uri.Host, uri.Port, "GET", "WWW", RequestId, uri.PathAndQuery, 0, logType, status, receiveLength);
	}

	public static event Action<String> LogMessage = (message) => {};
	private static void InternalLogMessage(string host, int port, string method, string handler, int requestId = 0, string pathAndQuery = "", int sendLength = 0, string logType = "UNKNOWN", string status = "", int receiveLength = 0)
	{
		if (LogMessage != null)
		{
			// Ten fields joined by tabs, in the order of the parameters above.
			LogMessage(string.Join("\t", new[] { host, port.ToString(), method, handler, requestId.ToString(), pathAndQuery, sendLength.ToString(), logType, status, receiveLength.ToString() }));
		}
	}
}
