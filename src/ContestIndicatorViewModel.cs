/*
 * Shows a contest-requirement indicator at one position, dressup or boutique, for whichever
 * contest is active. Each ContestRequirementUpdateMessage sets or clears ActiveContestId, then
 * rebuilds the met-of-total text, recomputes visibility and plays a sound when more requirements
 * are met than at the previous check. Requirement data comes from the shared
 * ContestRequirementService on GameController. ShowContestDetailsCommand opens the requirement
 * panel and passes its result to Callback.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using UnityEngine;

public class ContestIndicatorViewModel : BaseViewModel
{
	public ContestIndicatorPosition ContestIndicatorType;
	private MvxSubscriptionToken _updateStatusToken;
	private string _texture = string.Empty;
	private bool _isShow;
	private bool _showTick;
	private bool _isShowDetails;
	private ICommand _showContestDetailsCommand;
	public bool ShowingRequirementPanel;
	private string _statusMessage;
	/// <summary>
	/// Met count from the previous fulfilment check; a sound plays only when the new count is
	/// higher.
	/// </summary>
	private int _lastFullfill;
	private bool _createdCountDown;
	/// <summary>
	/// Game time at which entry stops: current game time plus the contest's remaining entry
	/// seconds, or 100000 seconds ahead for a cheating user.
	/// </summary>
	private float _stopGameTime;

	public ContestIndicatorViewModel(UserDataService userDataService, ContestIndicatorPosition type)
	{
		this.ContestIndicatorType = type;
		this.UserDataService = userDataService;
		// Every requirement update message is routed to OnContestRequirementUpdated from
		// construction on.
		base.Subscribe<ContestRequirementUpdateMessage>(delegate(ContestRequirementUpdateMessage obj)
		{
			this.OnContestRequirementUpdated(obj);
		}, null);
	}

	public string Texture
	{
		get
		{
			return this._texture;
		}
		set
		{
			this._texture = value;
			this.RaisePropertyChanged(() => this.Texture);
		}
	}

	public bool IsShow
	{
		get
		{
			return this._isShow;
		}
		set
		{
			this._isShow = value;
			this.RaisePropertyChanged(() => this.IsShow);
		}
	}

	public bool ShowTick
	{
		get
		{
			return this._showTick;
		}
		set
		{
			this._showTick = value;
			this.RaisePropertyChanged(() => this.ShowTick);
		}
	}

	public bool IsShowDetails
	{
		get
		{
			return this._isShowDetails;
		}
		set
		{
			this._isShowDetails = value;
			this.RaisePropertyChanged(() => this.IsShowDetails);
		}
	}

	public int ActiveContestId { get; protected set; }

	public Action<object> Callback { get; set; }

	public ICommand ShowContestDetailsCommand
	{
		get
		{
			return this._showContestDetailsCommand ?? (this._showContestDetailsCommand = new MvxCommand(new Action(this._showRequirementPanel)));
		}
	}

	/// <summary>
	/// ShowingRequirementPanel stays true until the panel returns; the status bar flag is flipped,
	/// not set, so its value changes on each opening.
	/// </summary>
	private void _showRequirementPanel()
	{
		this.ShowingRequirementPanel = true;
		GameController.Instance.MainMenuViewModel.OrderViewModel.HideCloseUpAsset();
		GameController.Instance.StatusBarViewModel.UpdateIndicatorPosition = !GameController.Instance.StatusBarViewModel.UpdateIndicatorPosition;
		ContestRequirementPanelViewModel.Parameters parameters = new ContestRequirementPanelViewModel.Parameters();
		parameters.Type = this.ContestIndicatorType;
		base.ShowViewModel<ContestRequirementPanelViewModel>(parameters, null, delegate(object t)
		{
			try
			{
				// The flag is cleared before Callback runs, so it stays false even if Callback
				// throws; the exception is logged and not propagated.
				this.ShowingRequirementPanel = false;
				if (this.Callback != null)
				{
					this.Callback(t);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
			}
		});
	}

	protected override bool DoClose()
	{
		return base.DoClose();
	}

	public void Init()
	{
	}

	public void Refresh()
	{
		this.IsShow = (this.ActiveContestId > 0 && this._isCorrectTab());
	}

	public string StatusMessage
	{
		get
		{
			return this._statusMessage;
		}
		set
		{
			this._statusMessage = value;
			this.RaisePropertyChanged(() => this.StatusMessage);
		}
	}

	/// <summary>
	/// On SetActiveContest, _setActiveContest has already refreshed the text and checked
	/// fulfilment, so both run twice; the second check plays no sound because _lastFullfill already
	/// holds the current count.
	/// </summary>
	public void OnContestRequirementUpdated(ContestRequirementUpdateMessage message)
	{
		switch (message.UpdateType)
		{
		case ContestRequirementUpdateMessage.UpdateTypeEnum.SetActiveContest:
			this._setActiveContest(message.ContestId);
			break;
		case ContestRequirementUpdateMessage.UpdateTypeEnum.RemoveActiveContest:
			this._removeActiveContest();
			break;
		}
		this.RefreshStatusMessage();
		this.Refresh();
		this._checkFullfillment();
	}

	/// <summary>
	/// Example with 5 requirements and a previous count of 2: 3 met plays QuestProgress, 5 met
	/// plays QuestComplete, and 2 or fewer is silent but stored, so a later rise sounds again. Null
	/// or empty lists leave _lastFullfill untouched.
	/// </summary>
	private void _checkFullfillment()
	{
		if (GameController.Instance.ContestRequirementService.CurrentContestRequirements != null)
		{
			int totalReq = GameController.Instance.ContestRequirementService.CurrentContestRequirements.Count<ContestRequirement>();
			int currentFullfill = GameController.Instance.ContestRequirementService.CurrentContestRequirements.Count((ContestRequirement x) => x.IsMetRequirement);
			if (totalReq == 0)
			{
				return;
			}
			if (currentFullfill > this._lastFullfill)
			{
				if (currentFullfill >= totalReq)
				{
					GameController.Instance.SoundService.PlaySoundEffect("QuestComplete", false);
				}
				else
				{
					GameController.Instance.SoundService.PlaySoundEffect("QuestProgress", false);
				}
			}
			this._lastFullfill = currentFullfill;
		}
	}

	protected void _setActiveContest(int contestId)
	{
		// An unknown id leaves the previous active contest, texture and timing in place.
		Contest contest = this.UserDataService.GetContest(contestId);
		if (contest != null)
		{
			this.ActiveContestId = contestId;
			this.Texture = contest.MoodboardIconPath;
			if (this.UserDataService.UserData.IsCheating)
			{
				this._stopGameTime = this.UserDataService.GameTime + 100000f;
			}
			else
			{
				this._stopGameTime = this.UserDataService.GameTime + GameController.Instance.ContestService.GetContestEnterRemainingTimeSecs(contest);
			}
			this.RefreshStatusMessage();
			this._checkFullfillment();
		}
	}

	protected void _removeActiveContest()
	{
		// Only the id is cleared, so texture and status text keep their values; any
		// CheckProcessCountDown loop ends at its next one-second check.
		this.ActiveContestId = 0;
	}

	public void RefreshStatusMessage()
	{
		if (this.ActiveContestId == 0)
		{
			return;
		}
		// The tick is cleared before the null check, so missing requirements hide it while the
		// text stays. Example: 2 of 3 met shows "2 of 3" without a tick, 3 of 3 shows the tick,
		// and an empty list shows "view".
		this.ShowTick = false;
		var requirements = GameController.Instance.ContestRequirementService.CurrentContestRequirements;
		if (requirements == null)
		{
			return;
		}
		int requirementCount = 0;
		int metCount = 0;
		foreach (ContestRequirement item in requirements)
		{
			requirementCount++;
			if (item.IsMetRequirement)
			{
				metCount++;
			}
		}
		if (requirementCount == 0)
		{
			this.StatusMessage = "view";
		}
		else
		{
			this.StatusMessage = string.Format("{0} of {1}", metCount, requirementCount);
			if (metCount >= requirementCount)
			{
				this.ShowTick = true;
			}
		}
	}

	public void OnCanShowChanged(bool canShow)
	{
		// Same rule as Refresh plus the caller's flag; a later Refresh recomputes without it.
		this.IsShow = (canShow && this.ActiveContestId > 0 && this._isCorrectTab());
	}

	private bool _isCorrectTab()
	{
		// Boutique contests show only at the Boutique position, and all other contests only at
		// Dressup.
		return (!GameController.Instance.ContestRequirementService.IsBoutiqueContest) ? (this.ContestIndicatorType == ContestIndicatorPosition.Dressup) : (this.ContestIndicatorType == ContestIndicatorPosition.Boutique);
	}

	private IEnumerator CheckProcessCountDown()
	{
		this._createdCountDown = true;
		while (this.ActiveContestId > 0)
		{
			yield return new ContinueAfterSeconds(1f);
		}
		this._createdCountDown = false;
		yield break;
	}

	protected override void Dispose(bool disposing)
	{
		// Unsubscribes, hands the requester a null result, then lets the base class finish
		// disposal.
		base.Unsubscribe(this._updateStatusToken);
		if (this.RequestedBy != null && this.RequestedBy.CallBack != null)
		{
			this.RequestedBy.CallBack(null);
		}
		base.Dispose(disposing);
	}
}
