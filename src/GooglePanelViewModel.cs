/*
 * Drives a panel for leaderboards and achievements through
 * GameController.Instance.OmgGooglePlayGameServices, tracking sign-in status and whether the panel
 * is active. Choosing leaderboard or achievements signs the player in first if needed, then
 * deactivates the panel and records the choice in _state. Nothing is shown until
 * DisplayGoogleFunction is called, which opens the view matching _state. A ResumeGameMessage
 * re-reads the sign-in status, reactivates the panel and resets _state to None, so
 * DisplayGoogleFunction does nothing after a resume until another choice is made.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using Cirrious.CrossCore;
using JetBrains.Annotations;
using SellaZo.Services;

public class GooglePanelViewModel : BaseViewModel 
{
    /// <summary>
    /// Selects which view DisplayGoogleFunction opens; None opens nothing.
    /// </summary>
    public enum GooglePanelState
    {
        None,
        Leaderboard,
        Achievement,
    }

    private GooglePanelState _state;
    private bool _active;
    private bool _isSignedIn;

    public bool Active
    {
        get { return _active; }
        set { _active = value; RaisePropertyChanged(() => Active); }
    }

    public bool IsSignedIn
    {
        get { return _isSignedIn; }
        set { _isSignedIn = value; RaisePropertyChanged(() => IsSignedIn); }
    }

    public GooglePanelViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
		// Reads the live status so the first command already takes the right branch.
		IsSignedIn = GameController.Instance.OmgGooglePlayGameServices.IsSignedIn();

        Subscribe<ResumeGameMessage>(ResumeGame);

        Active = true;
		OmgGoogleAnalyticsService.Instance.LogScreen("GooglePlay");
    }
        
    protected override bool DoClose()
    {
        return Close(this);
    }

    protected override void Dispose(bool disposing)
    {
        // Reports back to whoever requested this panel, with a null result, before the base
        // disposal runs.
        if (RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack(null);
        }
        base.Dispose(disposing);
    }

    #region Command

    private ICommand _showLeaderboardCommand;
    public ICommand ShowLeaderboardCommand
    {
        get
        {
            return _showLeaderboardCommand
                ?? (_showLeaderboardCommand = new MvxCommand(() =>
                {
					if (IsSignedIn)
					{
						_showLeaderboard();
					}
					else
					{
						// On a successful sign-in the callback selects the leaderboard, so one tap
						// both signs in and chooses the view.
						_signIn(() => _showLeaderboard());
					}
                }));
        }
    }

    private ICommand _showAchievementCommand;
    public ICommand ShowAchievementCommand
    {
        get
        {
            return _showAchievementCommand
                ?? (_showAchievementCommand = new MvxCommand(() =>
                {
					if (IsSignedIn)
					{
						_showAchievement();
					}
					else
					{
						_signIn(_showAchievement);
					}
                }));
        }
    }

    private ICommand _signInOutCommand;
    public ICommand SignInOutCommand
    {
        get
        {
            return _signInOutCommand
                ?? (_signInOutCommand = new MvxCommand(() =>
                {
					// Acts as a toggle: signed-in players are signed out, others are signed in
					// with no follow-up action.
					if (IsSignedIn)
					{
					    _signOut();
					}
					else
					{
						_signIn();
					}
                }));
        }
    }

    #endregion
    #region Lib Unity
    /// <summary>
    /// On success, marks the player signed in, runs the achievement unlock check, then the optional
    /// callback; on failure, shows an alert only and the callback never runs.
    /// </summary>
    private void _signIn(Action callback = null)
    {
		GameController.Instance.OmgGooglePlayGameServices.SignIn(
			(st) => 
			{
				IsSignedIn = true;
				GameController.Instance.OmgGooglePlayGameServices.CheckUnlockableAchievements();

				if (callback != null)
					callback();
			},
			(st) => 
			{
				ShowAlert(AlertFactory.CreateGooglePlayServicesFailLoginAlert());
			});
    }

    private void _signOut(Action callback = null)
    {
		// IsSignedIn is cleared right after this call without waiting for any result, then the
		// signed-out alert is shown.
		GameController.Instance.OmgGooglePlayGameServices.SignOut();
        IsSignedIn = false;
        ShowAlert( AlertFactory.CreateSignedOutAlert());
    }

    private void _showLeaderboard()
    {
        // Only deactivates the panel and stores the choice; the actual display happens in
        // DisplayGoogleFunction.
        Active = false;
        _state = GooglePanelState.Leaderboard;
    }

    private void _showAchievement()
    {
        Active = false;
        _state = GooglePanelState.Achievement;
    }
    #endregion
    private void ResumeGame(ResumeGameMessage message)
    {
        IsSignedIn = GameController.Instance.OmgGooglePlayGameServices.IsSignedIn();

        Active = true;
        _state = GooglePanelState.None;
    }

    /// <summary>
    /// Opens whichever view was chosen last; with state None it does nothing.
    /// </summary>
    public void DisplayGoogleFunction()
    {
        if (_state == GooglePanelState.Leaderboard)
        {
            GameController.Instance.OmgGooglePlayGameServices.ShowLeaderboards();
        }
        else if (_state == GooglePanelState.Achievement)
        {
            GameController.Instance.OmgGooglePlayGameServices.ShowAchievements();
        }
    }
}
