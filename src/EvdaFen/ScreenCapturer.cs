/*
 * Captures the screen by one of two routes; the CurrentLayer variants capture only the attached
 * camera's output. The texture route runs a coroutine that waits for the end of a frame, reads the
 * requested rectangle into the shared tex field with ReadPixels, and hands that same texture to
 * onCaptured; Save can then encode it to PNG or JPG. The file route has Unity write a screenshot
 * under TempFileName, waits until the file exists and can be opened exclusively, then moves it to
 * the destination. Before capturing, both CurrentLayer variants disable every other camera and
 * restore them from whichever callback fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Globalization;

namespace EvdaFen
{
	[RequireComponent(typeof(Camera))]
	public class ScreenCapturer : MonoBehaviour 
	{
		/// <summary>
		/// Each member carries the matching TextureFormat number, so GetTextureFormat is a plain
		/// cast, and any new member must keep that equality.
		/// </summary>
		public enum CaptureFormat
		{
			RGB24 = (int)TextureFormat.RGB24,
			ARGB32 = (int)TextureFormat.ARGB32,
		}
		
		public bool AutoInit = true;
		/// <summary>
		/// When true, Start allocates one screen-sized texture and captures reuse it without
		/// resizing. When false, StartCaptureScreen replaces the texture whenever the capture
		/// area's size differs from it.
		/// </summary>
		public bool PreserveTextureMemory = true;
		public CaptureFormat PreserveTextureFormat = CaptureFormat.RGB24;
		
		
		Texture2D tex;
		bool isInited = false;

		private string TempFileName = "capture-temp.png";
		
		TextureFormat GetTextureFormat(CaptureFormat format)
		{
			return (TextureFormat)format;
		}
		
		/// <summary>
		/// Only the first call has effect; later calls, including Start's call when AutoInit is
		/// set, leave the fields as they are.
		/// </summary>
		public void Init(bool preserveTextureMemory = true, CaptureFormat preserveTextureFormat = CaptureFormat.RGB24)
		{
			if (isInited) {
				return;
			}

			PreserveTextureMemory = preserveTextureMemory;
			PreserveTextureFormat = preserveTextureFormat;
			
			isInited = true;
		}
		
		public void Start()
		{
			if (AutoInit) {
				Init(
					PreserveTextureMemory,
					PreserveTextureFormat
				);
			}
			
			if (PreserveTextureMemory) {
				Log("preserve texture, create texture");
				tex = CreateTexture(GetFullScreenSize());
			}
		}
		
		Texture2D CreateTexture(Rect area)
		{
			return new Texture2D((int)area.width, (int)area.height, GetTextureFormat(PreserveTextureFormat), false);
		}
		
		Rect GetFullScreenSize()
		{
			return new Rect(0, 0, Screen.width, Screen.height);
		}
		
		protected void OnDestroy()
		{
		}
		
		public void CaptureWholeScreen(Action<Texture2D> onCaptured = null, Action onCaptureFailed = null)
		{
			CaptureScreen(
				new Rect(0, 0, Screen.width, Screen.height),
				onCaptured,
				onCaptureFailed
			);
		}
		
		public void CaptureScreen(Rect captureArea, Action<Texture2D> onCaptured = null, Action onCaptureFailed = null)
		{
			StartCoroutine(
				StartCaptureScreen(captureArea, onCaptured, onCaptureFailed)
			);
		}
		
		public void CaptureCurrentLayer(Action<Texture2D> onCaptured = null, Action onCaptureFailed = null)
		{
			// Other cameras go off before the coroutine starts and stay off until one of the two
			// callbacks calls restoreCameras, so only this camera renders in the captured frames.
			var restoreCameras = HideAllOtherCameras();
			
			CaptureWholeScreen(
				
				tex =>
				{
					restoreCameras();
					
					if (onCaptured != null) {
						onCaptured(tex);
					}
				},
				
				() =>
				{
					restoreCameras();
					
					if (onCaptureFailed != null) {
						onCaptureFailed();
					}
				}
			);
		}
		
		/// <summary>
		/// Disables every other camera. This camera clears to a solid transparent background,
		/// so only its own layer draws. Returns an action that puts back the saved states.
		/// </summary>
		Action HideAllOtherCameras()
		{
			var currentCamera = this.GetComponent<Camera>();
			var enableStates = new Dictionary<Camera, bool>();
			var clearFlags = CameraClearFlags.Depth;
			var backgroundColor = new Color(0, 0, 0, 1);
			
			foreach (var camera in Camera.allCameras) {
				if (camera != currentCamera) {
					enableStates[camera] = camera.enabled;
					camera.enabled = false;
				} else {
					enableStates[camera] = camera.enabled;
					clearFlags = camera.clearFlags;
					backgroundColor = camera.backgroundColor;
					
					// With a solid transparent clear the background keeps alpha 0 where nothing is drawn,
					// which ARGB32 captures keep.
					camera.clearFlags = CameraClearFlags.SolidColor;
					camera.backgroundColor = new Color(0, 0, 0, 0);
				}
			}
			
			return () =>
			{
				foreach (var kvp in enableStates) {
					var camera = kvp.Key;
					
					if (camera != currentCamera) {
						camera.enabled = kvp.Value;
					} else {
						camera.clearFlags = clearFlags;
						camera.backgroundColor = backgroundColor;
					}
				}
			};
		}
		
		IEnumerator StartCaptureScreen(Rect captureArea, Action<Texture2D> onCaptured = null, Action onCaptureFailed = null)
		{
			// ReadPixels copies from the current render target, so the read waits until a frame
			// has finished rendering; the second wait places it at the end of the following frame.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			
			try {
				// A null tex also covers a texture destroyed through UnloadTexture or Save,
				// because Unity's equality reports destroyed objects as null.
				if (tex == null) {
					Log("tex is null, about to create");
					tex = CreateTexture(captureArea);
				}
				
				if (!PreserveTextureMemory) {
					if ((tex.width != captureArea.width) || (tex.height != captureArea.height)) {
						UnloadTexture(tex);
						tex = CreateTexture(captureArea);
					}
				}
				// Copies captureArea into the texture's bottom-left corner, and Apply uploads the
				// pixels. onCaptured receives the shared tex field itself, so the next capture
				// overwrites what an earlier callback was given.
				tex.ReadPixels(captureArea, 0, 0);
				tex.Apply();
				
				if (onCaptured != null) {
					onCaptured(tex);
				}
			} catch (Exception e) {
				// An exception thrown by onCaptured lands here too, so onCaptureFailed can run
				// after onCaptured has already been called.
				LogError("Capture error:" + e.Message);
				
				if (onCaptureFailed != null) {
					onCaptureFailed();
				}
			}
		}



		public void FastCaptureWholeScreen(string destinationPath,Action onCaptured = null, Action onCaptureFailed = null)
		{
			Application.CaptureScreenshot(TempFileName);
			StartCoroutine(
				WaitForFastCaptureScreenshotComplete(
					destinationPath,
					onCaptured,
					onCaptureFailed
				)
			);
		}

		public void FastCaptureCurrentLayer(string destinationPath ,Action onCaptured = null, Action onCaptureFailed = null)
		{
			var restoreCameras = HideAllOtherCameras();

			FastCaptureWholeScreen(
				destinationPath,
				()=>
				{
					restoreCameras();
					if(onCaptured!=null)
						onCaptured();
				},
				()=>
				{
					restoreCameras();
					if(onCaptureFailed!=null)
						onCaptureFailed();
				}
			);
		}

		IEnumerator WaitForFastCaptureScreenshotComplete(string destinationPath, Action onCaptured = null, Action onCaptureFailed = null)
		{
			var path = string.Empty;
			if (Application.isEditor)
			{
				// In the editor the screenshot lands in the project folder, taken as dataPath with
				// "Assets" removed; Replace removes every occurrence of that text anywhere in the
				// path.
				path = Path.Combine(Application.dataPath.Replace("Assets",string.Empty),TempFileName);
			}
			else
			{
				path = Path.Combine(Application.persistentDataPath, TempFileName);
			}

			while (!File.Exists(path))
			{
				yield return new WaitForSeconds(0.0001f);
			}
			Log("created origin");
			
			var _FileInfo = new FileInfo(path);
			while(IsFileLocked(_FileInfo))
			{
				yield return new WaitForSeconds(0.0001f);	
			}
			Log("File unLocked");

			try{
				// The destination is deleted first because File.Move fails when the target exists.
				// Any error in this block goes to onCaptureFailed and ends the coroutine without
				// calling onCaptured.
				if(File.Exists(destinationPath))
				{
					File.Delete(destinationPath);
					Log("Destination File deleted");
				}
				Log(string.Format("from {0} to \n{1}",path,destinationPath));
				File.Move(path,destinationPath);
				Log("File moved");
			}
			catch(Exception ex){
				LogWarning("SrceenCap error: " + ex);
				if (onCaptureFailed != null) {
					onCaptureFailed();
				}
				yield break;
			}

			Log("load texture: " + destinationPath);

			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			if (onCaptured != null) {
				onCaptured();
			}
		}
		
		/// <summary>
		/// A successful exclusive read-write open means no other handle holds the file. Only
		/// IOException counts as locked, so other exceptions such as UnauthorizedAccessException
		/// propagate out of the polling coroutine.
		/// </summary>
		protected virtual bool IsFileLocked(FileInfo file)
		{
			FileStream stream = null;
			try
			{
				stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
			catch (IOException)
			{
				//the file is unavailable because it is:
				//still being written to
				//or being processed by another thread
				//or does not exist (has already been processed)
				return true;
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
			
			//file is not locked
			return false;
		}		
		
		public static void UnloadTexture(Texture2D texture)
		{
			UnityEngine.Object.DestroyImmediate(texture);
			texture = null;
		}
		
		/// <summary>
		/// Chooses PNG when the path ends in .png in any case, otherwise JPG: "a.PNG" gives PNG
		/// bytes, while "a.jpeg" or "a.tga" give JPG bytes. Encoding runs before the old file is
		/// deleted, so an encoding failure leaves that file in place.
		/// </summary>
		public static void Save(string destinationPath, Texture2D texture, bool unloadTexture = false)
		{
			var bytes = destinationPath.EndsWith(".png", true, CultureInfo.CurrentCulture) ? texture.EncodeToPNG() : texture.EncodeToJPG();
			
			if (File.Exists(destinationPath)) {
				File.Delete(destinationPath);
			}
			File.WriteAllBytes(destinationPath, bytes);
			
			if (unloadTexture) {
				UnloadTexture(texture);
			}
		}

		static void LogWarning(string message)
		{
			EvdaFenDebugTrace.TaggedWarning("CameraScreenCapturer", message);
		}
		
		static void LogError(string message)
		{
			EvdaFenDebugTrace.TaggedError("CameraScreenCapturer", message);
		}
		
		static void Log(string message)
		{
		}
	}
}
