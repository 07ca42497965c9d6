/*
 * Backs one mystery box in a box display. The owner sets UserMysteryBox, Position and
 * OnOpenCallback, and drives the view through BoxFade and ShakeBox. Tapping runs OnOpenCommand,
 * which passes the box and its Position to the callback. Each time the box changes,
 * OnUserMysteryBoxChanged must be called to refresh the thumbnails, because the UserMysteryBox
 * setter only raises its own change.
 */
using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using SellaZo.Services;
using UnityEngine;
using SellaZo.Models.DB;

public class MysteryBoxElementViewModel : BaseViewModel
{
    /// <summary>
    /// Values read by the view through BoxFade.
    /// </summary>
    public enum Transition
    {
        FadeIn,
        FadeOut,
        InstantIn,
        InstantOut,
        PopInFromBox,
        InstantInBox,
        Pop,
    }

    private UserMysteryBox _UserMysteryBox;
    public UserMysteryBox UserMysteryBox
    {
        get
        {
            return _UserMysteryBox;
        }
        set
        {
            _UserMysteryBox = value;
            RaisePropertyChanged(() => UserMysteryBox);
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

    private string _AtlasThumbnail;
    public string AtlasThumbnail
    {
        get
        {
            return _AtlasThumbnail;
        }
        set
        {
            _AtlasThumbnail = value;
            RaisePropertyChanged(() => AtlasThumbnail);
        }
    }

    private Transition _BoxFade;
    public Transition BoxFade
    {
        get
        {
            return _BoxFade;
        }
        set
        {
            _BoxFade = value;
            RaisePropertyChanged(() => BoxFade);
        }
    }
    
    private bool _ShakeBox;
    public bool ShakeBox
    {
        get
        {
            return _ShakeBox;
        }
        set
        {
            _ShakeBox = value;
            RaisePropertyChanged(() => ShakeBox);
        }
    }
    
    /// <summary>
    /// Screen position handed to OnOpenCallback along with the box; nothing in this class sets it.
    /// </summary>
    public Vector3 Position;
    public Action<UserMysteryBox, Vector3> OnOpenCallback;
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
        // With no callback set, a tap does nothing.
        if (OnOpenCallback != null)
        {
            OnOpenCallback.Invoke(UserMysteryBox, Position);
        }
    }
    public MysteryBoxElementViewModel()
    {
    }

    /// <summary>
    /// UserMysteryBox must not be null. A closed box clears Thumbnail only and leaves any
    /// AtlasThumbnail in place. An open or shown box fills Thumbnail for item-like rewards; for
    /// cash, gems, tickets and XP it fills AtlasThumbnail and clears Thumbnail. Reward type None,
    /// and any other state, change nothing.
    /// </summary>
    public void OnUserMysteryBoxChanged()
    {
        if (UserMysteryBox.State == UserMysteryBox.BoxState.CLOSE)
        {
            this.Thumbnail = string.Empty;
        }
        else if (UserMysteryBox.State == UserMysteryBox.BoxState.OPEN ||
                 UserMysteryBox.State == UserMysteryBox.BoxState.SHOW)
        {
            switch (UserMysteryBox.RewardType)
            {
                case MysteryBoxTypeEnum.None: break;
                case MysteryBoxTypeEnum.Item:
                case MysteryBoxTypeEnum.Furniture:
                case MysteryBoxTypeEnum.Wallpaper:
                case MysteryBoxTypeEnum.FloorTile:
                case MysteryBoxTypeEnum.Pose:
                    {
                        this.Thumbnail = UserMysteryBox.GetThumbnail(this.UserDataService);
                        break;
                    }
                case MysteryBoxTypeEnum.LowCash:
                case MysteryBoxTypeEnum.MediumCash:
                case MysteryBoxTypeEnum.HighCash:
                case MysteryBoxTypeEnum.LowGem:
                case MysteryBoxTypeEnum.HighGem:
                case MysteryBoxTypeEnum.Ticket:
                case MysteryBoxTypeEnum.XP:
                    {
                        this.AtlasThumbnail = UserMysteryBox.GetThumbnail(this.UserDataService);
                        this.Thumbnail = string.Empty;
                        break;
                    }
            }
        }
    }
}
