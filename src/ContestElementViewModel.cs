/*
 * Wraps one Contest as a bindable list element whose state the owner advances by calling
 * UpdateInEnter, UpdateInVote and UpdateInResult with server timestamps. Most setters raise a
 * change notification only when the value really changes. SelectCommand and CheatCommand forward
 * to callbacks supplied by the owner. The ChangeElement overloads let an existing element be
 * reused for another contest, either by copying another element's state or by only swapping
 * contest and callbacks. Once the state reaches Finished, the ContestNowState setter rejects every
 * new value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using UnityEngine;

public class ContestElementViewModel : BaseViewModel
{
	private Contest _TargetContest;
	public Action<ContestElementViewModel> CB;
	public Action<ContestElementViewModel, int> CheatCB;
	private bool _selected;
	private ICommand _selectCommand;
	private bool _canEnter;
	private bool _hasEntered;
	private ContestElementViewModel.ContestTabs _currentTab;
	private int _voteRewardAmount;
	private ContestElementViewModel.ContestState _contestState;
	private bool _InVotingFinalRound;
	private bool _InVotingEarlylRoundd;
	private bool _canCollect;
	private float _remainTime;
	private ICommand _cheatCommand;
	/// <summary>
	/// Seconds from the contest's end to the first UpdateInVote call; a negative value means it has
	/// not been measured yet.
	/// </summary>
	private int VotedTime = -1;

	public enum ContestState
	{
		InProcess,
		Voting,
		Finished,
		NotStart
	}

	public enum ContestTabs
	{
		None,
		Enter,
		Vote,
		Result
	}

	public Contest TargetContest
	{
		get
		{
			return this._TargetContest;
		}
		set
		{
			this._TargetContest = value;
		}
	}

	public bool IsCheating { get; set; }

	public bool IsDisableVoteReward { get; set; }

	public bool IsFashionType
	{
		get
		{
			return this.TargetContest != null && this.TargetContest.IsFashionContest;
		}
	}

	public bool IsBoutiqueType
	{
		get
		{
			return this.TargetContest != null && this.TargetContest.IsBoutiqueContest;
		}
	}

	public bool IsMakeupType
	{
		get
		{
			return this.TargetContest != null && this.TargetContest.IsMakeupContest;
		}
	}

	public bool IsDailyType
	{
		get
		{
			return this.TargetContest != null && this.TargetContest.IsDailyContest;
		}
	}

	public string Title
	{
		get
		{
			if (this.TargetContest != null)
			{
				return this.TargetContest.Title;
			}
			return string.Empty;
		}
	}

	public Contest Contest
	{
		get
		{
			if (this.TargetContest != null)
			{
				return this.TargetContest;
			}
			return null;
		}
	}

	public bool ShowKeyReward = true;

	public ContestElementViewModel(Contest c, Action<ContestElementViewModel> cb, Action<ContestElementViewModel, int> cheatCB)
	{
		this.TargetContest = c;
		this.CB = cb;
		this.CheatCB = cheatCB;
	}

	public bool IsSelected
	{
		get
		{
			return this._selected;
		}
		set
		{
			if (this._selected != value)
			{
				this._selected = value;
				this.RaisePropertyChanged(() => this.IsSelected);
			}
		}
	}

	public ICommand SelectCommand
	{
		get
		{
			// Built once and cached; the delegate reads CB when it runs, so a callback replaced by
			// ChangeElement takes effect at once, and a null CB makes it a no-op.
			return this._selectCommand ?? (this._selectCommand = new MvxCommand(delegate
			{
				if (this.CB != null)
				{
					this.CB(this);
				}
			}));
		}
	}

	public bool CanEnter
	{
		get
		{
			return this._canEnter;
		}
		set
		{
			if (this._canEnter != value)
			{
				this._canEnter = value;
				this.RaisePropertyChanged(() => this.CanEnter);
			}
		}
	}

	public bool HasEntered
	{
		get
		{
			return this._hasEntered;
		}
		set
		{
			if (this._hasEntered != value)
			{
				this._hasEntered = value;
				this.RaisePropertyChanged(() => this.HasEntered);
			}
		}
	}

	public ContestElementViewModel.ContestTabs CurrentTab
	{
		get
		{
			return this._currentTab;
		}
		set
		{
			if (this._currentTab != value)
			{
				this._currentTab = value;
				this.RaisePropertyChanged(() => this.CurrentTab);
			}
		}
	}

	public int VoteRewardAmount
	{
		get
		{
			return this._voteRewardAmount;
		}
		set
		{
			if (this._voteRewardAmount != value)
			{
				this._voteRewardAmount = value;
				this.RaisePropertyChanged(() => this.VoteRewardAmount);
			}
		}
	}

	public ContestElementViewModel.ContestState ContestNowState
	{
		get
		{
			return this._contestState;
		}
		set
		{
			// Finished is terminal: after it no value is accepted, so later UpdateInEnter or
			// UpdateInVote calls cannot move a finished contest back to InProcess or Voting.
			if (this._contestState != value && this._contestState != ContestElementViewModel.ContestState.Finished)
			{
				this._contestState = value;
				this.RaisePropertyChanged(() => this.ContestNowState);
			}
		}
	}

	public bool InVotingFinalRound
	{
		get
		{
			return this._InVotingFinalRound;
		}
		set
		{
			if (this._InVotingFinalRound != value)
			{
				this._InVotingFinalRound = value;
				this.RaisePropertyChanged(() => this.InVotingFinalRound);
			}
		}
	}

	public bool InVotingEarlylRound
	{
		get
		{
			return this._InVotingEarlylRoundd;
		}
		set
		{
			if (this._InVotingEarlylRoundd != value)
			{
				this._InVotingEarlylRoundd = value;
				this.RaisePropertyChanged(() => this.InVotingEarlylRound);
			}
		}
	}

	/// <summary>
	/// Comparisons are strict, so at exactly StartTimestamp or EndTimestamp no branch matches and
	/// nothing changes. Example: start 1000 and end 2000 with server 1500 give InProcess and
	/// RemainTime 500; server 2500 gives Voting with RemainTime untouched; server 900 gives
	/// NotStart.
	/// </summary>
	public void UpdateInEnter(int serverTimestamp)
	{
		if (this.TargetContest == null)
		{
			return;
		}
		if (this.TargetContest.StartTimestamp < serverTimestamp && this.TargetContest.EndTimestamp > serverTimestamp)
		{
			this.RemainTime = this.TargetContest.EndTimestamp - serverTimestamp;
			if (this.ContestNowState != ContestElementViewModel.ContestState.InProcess)
			{
				this.ContestNowState = ContestElementViewModel.ContestState.InProcess;
			}
		}
		else if (this.TargetContest.EndTimestamp < serverTimestamp)
		{
			if (this.ContestNowState != ContestElementViewModel.ContestState.Voting)
			{
				this.ContestNowState = ContestElementViewModel.ContestState.Voting;
			}
		}
		else if (this.TargetContest.StartTimestamp > serverTimestamp)
		{
			this.ContestNowState = ContestElementViewModel.ContestState.NotStart;
		}
	}

	public void UpdateInVote(int serverTimestamp)
	{
		// Requires a non-null TargetContest. VotedTime is measured on the first call and then
		// reused; if that call comes before EndTimestamp, the value is negative and is measured
		// again next time.
		if (this.VotedTime < 0)
		{
			this.VotedTime = serverTimestamp - this.TargetContest.EndTimestamp;
		}
		// The measured delay is scaled by 51 over the average vote count plus one, then clamped
		// between the minimum and maximum voting hours. Example: AverageVotedCount 50 and
		// VotedTime 600 give 600 s, which is raised to a 1-hour minimum of 3600; with EndTimestamp
		// 2000 and server 2600, RemainTime is 2000 + 3600 - 2600 = 3000.
		float estimatedVotingSeconds = 51f / (this.TargetContest.AverageVotedCount + 1f) * this.VotedTime;
		int maxVotingSeconds = this.TargetContest.MaxVotingHours * 3600;
		int minVotingSeconds = this.TargetContest.MinVotingHours * 3600;
		float votingSeconds = Mathf.Min(Mathf.Max(minVotingSeconds, estimatedVotingSeconds), maxVotingSeconds);
		this.RemainTime = Mathf.Max(0f, this.TargetContest.EndTimestamp + votingSeconds - serverTimestamp);
		// The round flags apply only in the Voting state; in any other state both are cleared.
		if (this.ContestNowState == ContestElementViewModel.ContestState.Voting)
		{
			this.InVotingFinalRound = this.TargetContest.FinalRoundStarted;
			if (!this.InVotingFinalRound)
			{
				// Early round holds while at least (MaxVotingHours - EarlyRoundHours) hours
				// remain; max 24 and early 4 give a 72000 s threshold, so RemainTime 80000 counts
				// as early.
				this.InVotingEarlylRound = (this.RemainTime >= (this.TargetContest.MaxVotingHours - this.TargetContest.EarlyRoundHours) * 3600);
			}
			else
			{
				this.InVotingEarlylRound = false;
			}
		}
		else
		{
			this.InVotingFinalRound = false;
			this.InVotingEarlylRound = false;
		}
	}

	/// <summary>
	/// Read-only; UpdateInResult and ChangeElement write the field directly, so its changes raise
	/// no notification of their own.
	/// </summary>
	public bool CanCollect
	{
		get
		{
			return this._canCollect;
		}
	}

	public void UpdateInResult(bool canCollect)
	{
		this._canCollect = canCollect;
		// After this, every assignment through ContestNowState is a no-op.
		this.ContestNowState = ContestElementViewModel.ContestState.Finished;
	}

	public float RemainTime
	{
		get
		{
			return this._remainTime;
		}
		set
		{
			if (this._remainTime != value)
			{
				this._remainTime = value;
				this.RaisePropertyChanged(() => this.RemainTime);
			}
		}
	}

	public ICommand CheatCommand
	{
		get
		{
			// Cached like SelectCommand; the int from the binding is passed on to CheatCB together
			// with this element.
			return this._cheatCommand ?? (this._cheatCommand = new MvxCommand<int>(delegate(int cheatIndex)
			{
				if (this.CheatCB != null)
				{
					this.CheatCB(this, cheatIndex);
				}
			}));
		}
	}

	public void ChangeElement(ContestElementViewModel cevm)
	{
		// Both elements must have a contest; an element with the same ContestId is ignored
		// entirely, so none of its state is copied.
		if (this.TargetContest.ContestId == cevm.TargetContest.ContestId)
		{
			return;
		}
		this.TargetContest = cevm.TargetContest;
		this.CB = cevm.CB;
		this.CheatCB = cevm.CheatCB;
		this.IsSelected = cevm.IsSelected;
		this.CanEnter = cevm.CanEnter;
		this.HasEntered = cevm.HasEntered;
		this.CurrentTab = cevm.CurrentTab;
		this.VoteRewardAmount = cevm.VoteRewardAmount;
		this._canCollect = cevm.CanCollect;
		this.RemainTime = cevm.RemainTime;
		// The state is copied straight into the field so it also replaces a Finished state, and
		// the next line forces a refresh of the state either way.
		this._contestState = cevm.ContestNowState;
		this.VotedTime = cevm.VotedTime;
		base.RaisePropertyChanged(() => this.ContestNowState);
		// Raised again so views refresh even when the copied value equalled the old one and the
		// setter stayed silent.
		base.RaisePropertyChanged(() => this.IsSelected);
	}

	/// <summary>
	/// Swaps contest and callbacks and resets VotedTime so the next UpdateInVote measures afresh.
	/// Flags, RemainTime and state are kept, and a kept Finished state stays locked.
	/// </summary>
	public void ChangeElement(Contest c, Action<ContestElementViewModel> cb, Action<ContestElementViewModel, int> cheatCB)
	{
		this.TargetContest = c;
		this.CB = cb;
		this.CheatCB = cheatCB;
		this.VotedTime = -1;
		base.RaisePropertyChanged(() => this.ContestNowState);
	}
}
