/*
 * Holds display data for one group entry: a name, a link and up to four country image names, plus
 * a command that opens the link. The constructor sets every value once. The sprite setters raise
 * change notifications only when the value actually differs, and the HaveSprite flags are
 * recomputed from the current sprite strings on each read. The link opens through
 * WebPageService.ShowWebView when the game-browser flag is set, and through Unity's
 * Application.OpenURL otherwise.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore;
using EvdaFen.Services.WebPage;
using UnityEngine;

public class GlobalGroupElementViewModel : BaseViewModel {

	private string url;
	private bool GameBrowser;
	private string _groupName;
	private ICommand _openLinkCommand;

	//Countries Images
	private string _sprite1;
	private string _sprite2;
	private string _sprite3;
	private string _sprite4;

	public GlobalGroupElementViewModel(string Name, string Url, string country1, string country2, string country3, string country4, bool gameBrowser)
	{
		this.url = Url;
		this._groupName = Name;
		this.GameBrowser = gameBrowser;

		Sprite1 = country1;
		Sprite2 = country2;
		Sprite3 = country3;
		Sprite4 = country4;
	}

	public string GroupName 
	{
		get
		{
			return _groupName;
		}
	}
	public ICommand OpenLinkCommand
	{
		get
		{
			// The command is built on first read and cached, so every binding gets the same
			// instance; the flag and url are read each time it executes.
			return _openLinkCommand 
				?? (_openLinkCommand = new MvxCommand(() => {
					if(GameBrowser){
						WebPageService.ShowWebView(url);
					}else{
						Application.OpenURL(url);
					}
				}));
		}
	}

	#region Sprite Bindings

	public string Sprite1
	{
		get
		{
			return _sprite1;
		}

		// Equal values are ignored, so reassigning the same name raises no notification.
		set
		{
			if (_sprite1 != value)
			{
				_sprite1 = value;
				RaisePropertyChanged(()=>Sprite1);
			}
		}
	}
	public string Sprite2
	{
		get
		{
			return _sprite2;
		}

		set
		{
			if (_sprite2 != value)
			{
				_sprite2 = value;
				RaisePropertyChanged(()=>Sprite2);
			}
		}
	}
	public string Sprite3
	{
		get
		{
			return _sprite3;
		}

		set
		{
			if (_sprite3 != value)
			{
				_sprite3 = value;
				RaisePropertyChanged(()=>Sprite3);
			}
		}
	}
	public string Sprite4
	{
		get
		{
			return _sprite4;
		}

		set
		{
			if (_sprite4 != value)
			{
				_sprite4 = value;
				RaisePropertyChanged(()=>Sprite4);
			}
		}
	}
	#endregion

	#region Automatic controls (no needs of RaisePropertyChanged)
	/// <summary>
	/// These flags raise no notification of their own and are computed on each read; null or ""
	/// gives false, any other string gives true.
	/// </summary>
	public bool HaveSprite1
	{
		get { return (Sprite1 != string.Empty && Sprite1 != null)? true : false; }
	}
	public bool HaveSprite2
	{
		get { return (Sprite2 != string.Empty && Sprite2 != null)? true : false; }
	}
	public bool HaveSprite3
	{
		get { return (Sprite3 != string.Empty && Sprite3 != null)? true : false; }
	}
	public bool HaveSprite4
	{
		get { return (Sprite4 != string.Empty && Sprite4 != null)? true : false; }
	}
	#endregion


}
