/*
 * Backs one entry in a mystery set's contents. The owner assigns MysterySetContent and
 * OnSelectedCallback, a tap on OnOpenCommand hands this element to the callback, and
 * OnMysteryContentChanged turns the content into a thumbnail name.
 */
using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using SellaZo.Services;
using UnityEngine;

using SellaZo.Models.DB;

public class MysteryContentElementViewModel : BaseViewModel
{
    private MysterySetContent _MysterySetContent;
    public MysterySetContent MysterySetContent
    {
        get
        {
            return _MysterySetContent;
        }
        set
        {
            _MysterySetContent = value;
            RaisePropertyChanged(() => MysterySetContent);
        }
    }
    
    private string _Thumbnail;
    public string Thumbnail
    {
        get
        {
            return _Thumbnail;
        }
        set
        {
            _Thumbnail = value;
            RaisePropertyChanged(() => Thumbnail);
        }
    }

    public Action<MysteryContentElementViewModel> OnSelectedCallback;
    #region Commands
    protected ICommand _onSelectCommand;
    public ICommand OnOpenCommand
    {
        get { return _onSelectCommand ?? (_onSelectCommand = new MvxCommand(() => 
                { 
                    OnOpen(); 
                }));}
    }
    #endregion

    protected void OnOpen()
    {
        if (OnSelectedCallback != null)
        {
            OnSelectedCallback.Invoke(this);
        }
    }
    public MysteryContentElementViewModel()
    {
    }
    public void OnMysteryContentChanged()
    {
        // Must follow each assignment of MysterySetContent, whose setter does not refresh
        // Thumbnail. ContentTypeName is converted to an unlock type, then looked up together with
        // ContentId.
        this.Thumbnail = this.UserDataService.GetThumbnail(UserUnlockItem.GetUnlockTypeEnum(this.MysterySetContent.ContentTypeName),this.MysterySetContent.ContentId);
    }
}
