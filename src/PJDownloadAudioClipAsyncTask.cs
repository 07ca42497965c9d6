using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;

/// <summary>
/// Loads one clip, from the local cache file when it exists or else from url, and reports through
/// taskListener. Call SetContents before executeCall, and set taskListener before the request
/// finishes.
/// </summary>
public class PJDownloadAudioClipAsyncTask : MonoBehaviour
{
	private string url;
	private AudioClip audioClip;
	private string cacheFilename;
	
	public PJAudioClipAsyncTaskLsitener taskListener;
	
	
	
	public void SetContents(string url)
	{
		this.url = url;
	}
	
	public void executeCall()
	{		
		// --- Load sound file from ---
        // a) From cached local file if there is one
        // b) HTTP/HTTPS CDN
       
		cacheFilename = PolljoyCore.createFilenameFromUrl (url);
		
		// force naming to be WAV
		if (!cacheFilename.ToLower().EndsWith(".wav"))
		{
			
			// The extension check ignores case: clip.WAV is kept, clip.mp3 becomes clip.mp3.wav.
			cacheFilename += ".wav";
		}
		
		string cached = "file://" + cacheFilename;
        
		// A cached file is used whenever it exists, whatever its age.
		string target = (System.IO.File.Exists(cacheFilename))? cached : url;
		
		PJDebug.Log("Load from target url: "+target);
		
        WWW www = new WWW(target.Split("?"[0])[0]); // possibly need to strip off the attached timestamp in the URL before request
        StartCoroutine(WaitForRequest(www));
	}
	
	
	
	
	 private IEnumerator WaitForRequest(WWW www)
    {
        yield return www;
		
        // Loaded as a 2D clip that is not streamed.
        audioClip = www.GetAudioClip(false, false);
        if (www.error == null)
        {
			
            // The listener gets the clip before caching, so a failed save does not affect it.
            taskListener.taskCompletedCallback(audioClip);
			// Cache a copy if one does not exist
            if (!System.IO.File.Exists(cacheFilename))
            {
				PJDebug.Log("Save to local cache: "+cacheFilename);
                try {
				PJSaveAudioClipToWav.Save(cacheFilename, audioClip);
				} catch (Exception ex) {
					// Logged with Debug.Log directly, so it appears even when PJDebug is off.
					Debug.Log("polljoy: "+ex.Message+" \n cannot save local cache file: "+cacheFilename);
				}
				
            }
        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
			
			taskListener.taskFailedCallback(www.error);
        }
    }
	
}
