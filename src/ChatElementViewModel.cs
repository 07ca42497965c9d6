/*
 * View model for one chat message in a list, exposing the ChatInfo, removed and sending flags, and
 * a relative time label for binding. The like, delete and select commands hand this instance to
 * delegates that are assigned from outside; delete and select also log analytics events at the
 * player's level. A create action set through SetCreateAction runs on the main thread when
 * CreateActionCommand executes.
 */
using System.Windows.Input;
using System;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Threading;
using SellaZo.Services;

public class ChatElementViewModel : BaseViewModel
{
	///////////////////////////////////////////////////////////////////////////////
	/// PUBLIC
	///////////////////////////////////////////////////////////////////////////////
	
	public delegate void OnChatLikeClickDelegate(BaseViewModel bvm);
	/// <summary>
	/// Each of these delegates is checked for null before it is called, so a delegate left
	/// unassigned makes its command do nothing.
	/// </summary>
	public OnChatLikeClickDelegate OnChatLikeClickEvent;

	public delegate void OnChatDeleteClickDelegate(BaseViewModel bvm);
	public OnChatDeleteClickDelegate OnChatDeleteClickEvent;
	
	public delegate void OnChatShareOutfitClickDelegate(BaseViewModel bvm);
	public OnChatShareOutfitClickDelegate OnChatClickEvent;

	public StatusBarViewModel StatusBarViewModel;

	///////////////////////////////////////////////////////////////////////////////
	/// PRIVATE
	///////////////////////////////////////////////////////////////////////////////

	private ChatInfo _ChatInfo;	
	private bool _Removed;
	private bool _IsSending;
	
	private ICommand _OnChatOpenCommand = null;
	private ICommand _LikeCommand = null;
	private ICommand _DeleteCommand = null;
	private ICommand _SelectClickedCommand;
	
	private ICommand _CreateActionCommand;

	/// CONSTRUCT
	///////////////////////////////////////////////////////////////////////////////
	
	public ChatElementViewModel()
	{
	}

	public ChatInfo ChatInfo
	{
		get { return _ChatInfo; }
		set { _ChatInfo = value; RaisePropertyChanged(()=> ChatInfo); }
	}

	public bool Removed
	{
		get{ return _Removed; }
		set
		{
			_Removed = value;
			RaisePropertyChanged(() => Removed);
		}
	}
	
	public bool IsSending
	{
		get{ return _IsSending; }
		set
		{
			_IsSending = value;
			RaisePropertyChanged(() => IsSending);
		}
	}
	
	public string Time
	{
		get
		{
			string timeAgo = string.Empty;

			// Measures the message's age from the current UTC time, so ChatInfo must be set before
			// Time is read.
			var timeSpan = DateTime.Now.ToUniversalTime().Subtract(ChatInfo.Date);			

			// More than 10000 days yields an empty label, as does anything under one minute, since
			// no branch below matches then.
			if(timeSpan.Days > 10000) return timeAgo;
			// Months are whole 30-day blocks: 45 days gives 45 / 30 = 1, "1 month ago", and 65
			// days gives "2 months ago". Each unit takes an s only when its count is above 1.
			if(timeSpan.Days > 29) timeAgo = string.Format("{0} month{1} ago", timeSpan.Days / 30, (timeSpan.Days / 30 <= 1) ? string.Empty : "s");
			else if(timeSpan.Days > 0) timeAgo = string.Format("{0} day{1} ago", timeSpan.Days, (timeSpan.Days <= 1) ? string.Empty : "s");
			else if(timeSpan.Hours > 0) timeAgo = string.Format("{0} hour{1} ago", timeSpan.Hours, (timeSpan.Hours <= 1) ? string.Empty : "s");
			else if(timeSpan.Minutes > 0) timeAgo = string.Format("{0} minute{1} ago", timeSpan.Minutes, (timeSpan.Minutes <= 1) ? string.Empty : "s");
			return timeAgo;
		}
	}
	
	///////////////////////////////////////////////////////////////////////////////
	/// FUNCTION
	///////////////////////////////////////////////////////////////////////////////

	public void Init()
	{		
	}

	public ICommand OnChatOpenCommand
	{
		get
		{
			return  _OnChatOpenCommand ?? (_OnChatOpenCommand = new MvxCommand(delegate()
			{
				
			}));
		}
	}	
	
	public ICommand LikeCommand
	{
		get { return _LikeCommand ?? (_LikeCommand = new MvxCommand(delegate() { if(OnChatLikeClickEvent != null) OnChatLikeClickEvent(this); })); }
	}
	
	public ICommand DeleteCommand
	{
		// The profile's user_level is parsed as an int before the delegate runs, so a non-numeric
		// level throws and the delegate is never reached.
		get { return _DeleteCommand ?? (_DeleteCommand = new MvxCommand(delegate() { OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Delete_Message", int.Parse(DynamoDBService.MyUserProfile.user_level)); if(OnChatDeleteClickEvent != null) OnChatDeleteClickEvent(this); })); }
	}
	
	public ICommand SelectClickedCommand
	{
		get { return _SelectClickedCommand ?? (_SelectClickedCommand = new MvxCommand(DoSelect)); }
	}

	private void DoSelect()
	{		
		// Only outfit and boutique messages are logged, but messages of every type still reach
		// OnChatClickEvent.
		if(ChatInfo.MessageType == ChatType.OUTFIT_MESSAGE) {OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("View_shared_outfit", int.Parse(DynamoDBService.MyUserProfile.user_level));}
		else if(ChatInfo.MessageType == ChatType.BOUTIQUE_MESSAGE) {OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("View_shared_boutique", int.Parse(DynamoDBService.MyUserProfile.user_level));}
		if(OnChatClickEvent != null) OnChatClickEvent(this);		
	}
	
	/////////////////////////////////////////////////////////////////////////
	/// FOR CHAT
	/////////////////////////////////////////////////////////////////////////

	private Action OnCreateAction = ()=>{};

	public ICommand CreateActionCommand
	{
		// The action is queued on the main thread rather than run inline. It defaults to an empty
		// lambda, so executing the command before SetCreateAction does nothing.
		get { return _CreateActionCommand ?? (_CreateActionCommand = new MvxCommand(delegate() { UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate() { if(OnCreateAction != null) OnCreateAction(); }); })); }
	}

	/// <summary>
	/// Returns this so the call can be chained onto construction.
	/// </summary>
	public ChatElementViewModel SetCreateAction(Action action)
	{
		OnCreateAction = action;
		return this;
	}

	public ICommand ShowSendingCommand
	{
		// A new command is built on every read; its bool argument becomes IsSending.
		get { return new MvxCommand<bool>((isSending)=>{ IsSending =isSending;}); }
	}
	
	
}
