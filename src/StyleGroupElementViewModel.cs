/*
 * A list element for a named group that carries a link and up to four sprite names. Its open-link
 * command shows the link either in an in-game web view or through Unity's Application.OpenURL,
 * depending on the flag given to the constructor. The four sprite setters raise a change
 * notification only when the value really changes. Each HaveSprite flag reports whether the
 * matching sprite holds a non-empty name.
 */
using EvdaFen.Services.WebPage;
using UnityEngine;
using Application = UnityEngine.Application;

public class StyleGroupElementViewModel : BaseViewModel
{
    private string url;
    /// <summary>
    /// Set once in the constructor; when true, OpenLinkCommand uses WebPageService instead of
    /// Application.OpenURL.
    /// </summary>
    private bool GameBrowser;
    private string _groupName;

    private System.Windows.Input.ICommand _openLinkCommand;

    public StyleGroupElementViewModel(string Name, string Url, string country1, string country2, string country3, string country4, bool gameBrowser)
    {
        url = Url;
        _groupName = Name;
        GameBrowser = gameBrowser;

        this.Sprite1 = country1;
        this.Sprite2 = country2;
        this.Sprite3 = country3;
        this.Sprite4 = country4;
    }

    public string GroupName
    {
        get { return _groupName; }
    }

    public System.Windows.Input.ICommand OpenLinkCommand
    {
        get
        {
            // The command is built on first read and cached, so every binding shares one instance;
            // url and GameBrowser are read when it runs.
            return _openLinkCommand ??
              (_openLinkCommand = new Cirrious.MvvmCross.ViewModels.MvxCommand(() =>
              {
                  if (GameBrowser)
                      WebPageService.ShowWebView(url);
                  else
                      Application.OpenURL(url);

              }));
        }
    }

    private string _sprite1;
    public string Sprite1
    {
        get { return _sprite1; }
        set
        {
            // Returning early on an equal value avoids a redundant change notification.
            if (_sprite1 == value)
                return;
            _sprite1 = value;
            RaisePropertyChanged(() => Sprite1);
        }
    }
    private string _sprite2;
    public string Sprite2
    {
        get { return _sprite2; }
        set
        {
            if (_sprite2 == value)
                return;
            _sprite2 = value;
            RaisePropertyChanged(() => Sprite2);
        }
    }
    private string _sprite3;
    public string Sprite3
    {
        get { return _sprite3; }
        set
        {
            if (_sprite3 == value)
                return;
            _sprite3 = value;
            RaisePropertyChanged(() => Sprite3);
        }
    }
    private string _sprite4;
    public string Sprite4
    {
        get { return _sprite4; }
        set
        {
            if (_sprite4 == value)
                return;
            _sprite4 = value;
            RaisePropertyChanged(() => Sprite4);
        }
    }
    /// <summary>
    /// A null name and "" both count as missing. The Sprite setters notify only their own property,
    /// so a bound view sees a new flag value only when it reads the flag again.
    /// </summary>
    public bool HaveSprite1 { get { return Sprite1 != string.Empty && Sprite1 != null; } }
    public bool HaveSprite2 { get { return Sprite2 != string.Empty && Sprite2 != null; } }
    public bool HaveSprite3 { get { return Sprite3 != string.Empty && Sprite3 != null; } }
    public bool HaveSprite4 { get { return Sprite4 != string.Empty && Sprite4 != null; } }
}
