/*
 * Tracks whether a download popup is visible through IsDownloading. Show, hide and finish commands
 * set that flag. StartLoadAvatarItems stores a finish callback and a character, shows the popup,
 * and subscribes to the character's bundle download errors. Those errors are logged as a formatted
 * report. The finish command runs the stored callback, if there is one, before hiding the popup.
 */
using SellaZo.Services;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.WebService;
using System;

public class DownloadProgressViewModel : BaseViewModel
{
	public Action OnDownLoadFinish;

	#region Fields

	private bool _IsDownloading		= false;
	public DialogCharacter Character;
	#endregion

	#region Constructor

	#endregion

	#region Member Functions

	public DownloadProgressViewModel ()
	{
	}

	#endregion

	#region Input Fields

	public bool IsDownloading
	{
		get {
			return this._IsDownloading;
		}
		set {
			this._IsDownloading = value;
			this.RaisePropertyChanged (() => this.IsDownloading);
		}
	}

	public ICommand FinishDownlaodCommand{		
		get {
			return new MvxCommand (DoFinishDownload);
		}		
	}

	private void DoFinishDownload()
	{
		// The callback is present only after StartLoadAvatarItems or an outside assignment has set
		// it.
		if (OnDownLoadFinish != null) {
			OnDownLoadFinish ();
		}
		this.IsDownloading = false;
	}

	public ICommand HideDownlaodCommand{		
		get {
			return new MvxCommand (()=>{
				this.IsDownloading = false;
			});
		}		
	}	

	public ICommand ShowDownlaodCommand{		
		get {
			return new MvxCommand (()=>{
				this.IsDownloading = true;
			});
		}		
	}

	public void StartLoadAvatarItems(DialogCharacter character, Action onDownLoadFinish)
	{
		this.OnDownLoadFinish = onDownLoadFinish;

		this.Character = character;

		this.IsDownloading = true;
		// The character must be non-null and have a BundleDownloadProgress, or this line throws.
		Character.BundleDownloadProgress.OnError += OnBundleError;
	}
	private void OnBundleError(IStateAndProgress stateAndProgress)
	{
		// Builds a four-line report of error type, message, progress and state, each ending in a
		// newline.
		string error = string.Empty;
		error += string.Format("Error Type: {0}\n", stateAndProgress.ErrorType.ToString () );
		error += string.Format("Error Msge: {0}\n", stateAndProgress.GetErrorMessage () );
		error += string.Format("Progress : {0}\n", stateAndProgress.Progress.ToString () );
		error += string.Format("State : {0}\n", stateAndProgress.State.ToString () );

		GameController.Instance.LogError (error);
	}
	#endregion
}
