/*
 * Backs an advice-request screen with bindable text, title, button label, texture and enabled
 * state, each raising a property change so bound views refresh. Commands wrap private handlers.
 * Sending records the text in FinalText and passes it to the OnSendAdvice callback when one is
 * attached.
 */
using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using SellaZo.Services;
using SellaZo.Models.DB;

using Cirrious.CrossCore;
using SellaZo.Models;

public class AskForAdviceViewModel: BaseNetworkViewModel
{
    private string _DefaultText = string.Empty;
    public string DefaultText
    {
        get{return _DefaultText;}
        set {_DefaultText = value;
                RaisePropertyChanged(()=> DefaultText);}
    }

    public string FinalText;

    private string _DefaultTitle = "ASK OPINION";
    public string DefaultTitle
    {
        get{return _DefaultTitle;}
        set {_DefaultTitle = value;
            RaisePropertyChanged(()=> DefaultTitle);}
    }
    
    private string _DefaultBtnText = string.Empty;
    public string DefaultBtnText
    {
        get{return _DefaultBtnText;}
        set {_DefaultBtnText = value;
            RaisePropertyChanged(()=> DefaultBtnText);}
    }

    private Texture2D _Texture;
    public Texture2D Texture
    {
        get {return _Texture;}
        set {_Texture = value;
            RaisePropertyChanged(()=> Texture);}
    }

    private bool _Enable;
    public bool Enabled
    {
        get{ return  _Enable;}
        set{_Enable = value;
            RaisePropertyChanged(()=> Enabled);}
    }

    public ICommand UpdateClubNameCommand 
    {
        get 
        { 
            // A new command object is built on every read of this property rather than cached.
            return new MvxCommand<string>( DoUpdateClubName);
        }
    }


    private void DoUpdateClubName(string value)
    {
    }
    
    /// <summary>
    /// Optional listener for sent advice; when it is left null, sending only updates FinalText.
    /// </summary>
    public Action<string> OnSendAdvice;
    public ICommand SendAdviceCommand 
    {
        get { 
            return new MvxCommand<string>( DoSendAdvice);
        }
    }
    private void DoSendAdvice(string adviceText)
    {
        // FinalText is stored before the callback runs, so the callback can already read it, and
        // it stays set even when no listener is attached.
        FinalText = adviceText;
        if (OnSendAdvice != null) {
            OnSendAdvice (adviceText);
        }
    }

    public ICommand SetEnableCommand 
    {
        get { return new MvxCommand<bool>( DoSetEnable);}
    }
    private void DoSetEnable(bool enabled)
    {
        Enabled = enabled;
    }
}
