/*
 * Runs the startup splash. ViewDidLoad hides the start widgets, loads the splash texture and
 * queues PostInit on the main-thread dispatcher. PostInit waits for the texture, then draws a
 * progress bar and status text from the view model each frame until the bundle update finishes. It
 * then shows the loading indicator until GameController reports it is initialized, and calls the
 * start-button handler itself. That handler starts a coroutine that runs PostInitCommand a frame
 * later, logging each step through the view model.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using EvdaFen.Data;
using EvdaFen.MvvmCross.ViewModels;
using EvdaFen.Net;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[MvxUnityView ("Views/UI/StartView")]
public class StartView : BaseViewController<StartViewModel>
{
	public UITexture SplashImage;
	public GameObject SplashReady;
	public UIButton StartButton;
	public GameObject Loading;
	public GameObject LoadingBar;
	public UISprite ImageLoadingBar;
	public UILabel LabelLoadingMessage;
	public UILabel SettingMessage;
	public UILabel UpdateMessage;

	/// <summary>
	/// Full bar width, read from the sprite at load, which progress scales down.
	/// </summary>
	private float _maxWidth;
	private float _lastUpdate;
	private int _dotCount = 0;
	private string _dotStr = string.Empty;

	#region UIView

	protected override void ViewDidLoad ()
	{
		base.ViewDidLoad ();

		// Without a ViewModel all setup is skipped; Dispose makes the same check before unhooking.
		if (ViewModel == null)
			return;
	
		var set = this.CreateBindingSet<StartView, StartViewModel> ();
		set.Apply ();

		UIEventListener.Get (StartButton.gameObject).onClick += OnStartButtonClick;
		UpdateMessage.gameObject.SetActive (false);

		SplashReady.SetActive (false);
		StartButton.gameObject.SetActive (false);
		Loading.SetActive (false);
		LoadingBar.SetActive (false);

		// The bar's designed width is saved before it is zeroed, because PostInit computes widths
		// as a share of it.
		_maxWidth = ImageLoadingBar.width;
		ImageLoadingBar.width = 0;
		LabelLoadingMessage.text = string.Empty;
		SettingMessage.text = string.Empty;

		// Unused assets are freed before the splash texture is loaded.
		Resources.UnloadUnusedAssets ();
		int availableMemSize = SystemInfo.systemMemorySize;
		SplashImage.mainTexture = Resources.Load ("omg_splash") as Texture;
		UIThreadDispatcher.Instance.EnqueueOnMainThread (PostInit ());

		// A note is added when HttpRequest.CurrentLoadLocation is not LoadLocation.EvdaFen.
		if (HttpRequest.CurrentLoadLocation != HttpRequest.LoadLocation.EvdaFen)
			SettingMessage.text += "ACP/NonLive Server build\n";
	}

	protected override void Dispose (bool disposing)
	{
		if (ViewModel == null)
			return;

		UIEventListener.Get (StartButton.gameObject).onClick -= OnStartButtonClick;
		SplashImage.mainTexture = null;
		Resources.UnloadUnusedAssets ();

		base.Dispose (disposing);
	}

	#endregion

	#region Logic

	IEnumerator PostInit ()
	{
		if (this == null || gameObject == null)
			yield return new WaitForEndOfFrame ();

		// Polls once per frame until the splash texture is assigned.
		while (SplashImage.mainTexture == null)
		{
			yield return new WaitForEndOfFrame ();
		}

		LoadingBar.SetActive (true);

		// Read once. On session 1 the update message is never shown.
		int CurrentSessionNumber = ViewModel.TempUserStatLogger.SessionNumber;

		while (ViewModel.FinishBundleUpdate == false)
		{
			// LoadingProcess is a percentage. For example, 40 with a 500-pixel bar gives 40 * 500
			// * 0.01 = 200 pixels.
			ImageLoadingBar.width = (int)(ViewModel.LoadingProcess * _maxWidth * 0.01f);
			// About once per second the dot suffix grows by one and wraps from 9 dots back to
			// none.
			if (Time.time - _lastUpdate > 1)
			{
				_lastUpdate = Time.time;
				_dotCount++;
				if (_dotCount == 10)
				{
					_dotCount = 0;
				}
				_dotStr = new string('.', _dotCount);
				if (ViewModel != null)
					this.ViewModel.LogState ("Update:" + _lastUpdate);
			}

			if (CurrentSessionNumber != 1)
			{
				if (ViewModel.BundleState.Equals ("Downloading") || ViewModel.BundleState.Equals ("Updating"))
				{
					if (!UpdateMessage.gameObject.activeSelf)
					{
						UpdateMessage.gameObject.SetActive (GameController.Instance.ShowUpdateMessage);
					}

				}
			}
			LabelLoadingMessage.text = ViewModel.BundleState + " " + ViewModel.LoadingProcess + "%";
			LabelLoadingMessage.text += _dotStr;
			yield return new WaitForEndOfFrame ();
		}

		if (ViewModel != null)
			this.ViewModel.LogState ("Show Loading");
		LoadingBar.SetActive (false);
		Loading.SetActive (true);
		// Waits for GameController to finish initializing, plus one more frame, then starts as if
		// the button had been clicked.
		while (GameController.Instance.Inited == false)
		{
			yield return new WaitForEndOfFrame ();
		}
		yield return new WaitForEndOfFrame ();
		if (ViewModel != null)
			this.ViewModel.LogState ("StartButton Click");
		OnStartButtonClick (null);
	}

	void OnStartButtonClick (GameObject go)
	{
		SplashReady.SetActive (false);
		if (ViewModel != null)
			this.ViewModel.LogState ("Start Coroutine ExecutePostInit");
		// Runs as a coroutine, so the command executes at the end of a frame after SplashReady has
		// been hidden.
		StartCoroutine (ExecutePostInitCommand ());
	}

	IEnumerator ExecutePostInitCommand ()
	{
		yield return new WaitForEndOfFrame ();
		
		if (ViewModel != null)
			this.ViewModel.LogState ("Calling PostInit");
		ViewModel.PostInitCommand.Execute (null);
		if (ViewModel != null)
			this.ViewModel.LogState ("PostInit Executed");
	}


	#endregion

	/// <summary>
	/// The logger is closed on quit only when a view model exists.
	/// </summary>
	void OnApplicationQuit ()
	{
		if (ViewModel != null)
			this.ViewModel.CloseLogger ();
		Debug.Log ("StartView on applicaton quit");
	}
}
