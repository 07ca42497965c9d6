/*
 * Runs the club-creation panel: Init stores where the panel was opened from, reads the gem price
 * from general config and logs the screen. Creating a club first passes the controller's gem
 * check, then validates the name, creates the club, saves its id and registers the social media
 * service. The gems are spent and the panel closes only after all of that. Going back queues the
 * club-finding popup, and Dispose tells the requester which popup, if any, comes next.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using EvdaFen.Threading;
using SellaZo.Services;
using SellaZo.Models.DB;
using SellaZo;

public class ClubCreatePanelViewModel : BaseNetworkViewModel
{
	///////////////////////////////////////////////////////////////////////////////
	/// PRIVATE
	///////////////////////////////////////////////////////////////////////////////

	private string _SelfPopup = null;
	private ICommand _CreateClubCommand = null;	

	///////////////////////////////////////////////////////////////////////////////
	/// PUBLIC
	///////////////////////////////////////////////////////////////////////////////

	public string FROM = string.Empty;
	
	public ClubCreatePanelViewModel(UserDataService userDataService)
	{
		this.UserDataService = userDataService;
	}	

	public int Gem
	{
		get;
		set;
	}

	public void Init(Params param)
	{		
		FROM = param.FROM;
		// The config value must parse as an int, or Init throws.
		Gem = int.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.SocialCreateClubGemRequire));		
		OmgGoogleAnalyticsService.Instance.LogScreen("SocialCreateClub");
	}

	/// BACK
	public ICommand BackClickedCommand
	{
		get { return new MvxCommand(DoBackPanel); }
	}

	private void DoBackPanel()
	{		
		// Setting _SelfPopup before DoClose makes Dispose pass this panel's state name to the
		// requester instead of showing the characters again.
		_SelfPopup = QueuePopupService.QueuePopupState.ClubCreate.ToString();
		GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubFind);		
		DoClose();
	}

	/// CREATE
	public ICommand CreateClubCommand
	{
		get { return _CreateClubCommand ?? (_CreateClubCommand = new MvxCommand<string>(DoCreateClub)); }
	}

	/// <summary>
	/// The gems are only checked (and confirmed) first; the name is checked inside the callback, and
	/// the gems are spent once the club is created and registered.
	/// </summary>
	private void DoCreateClub(string name)
	{
		GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, Gem, delegate(bool success)
		{
			if (success)
			{
				// An empty name, a name the filter rejects, or a name over the limit ends the flow
				// here with an alert, before any gems are deducted.
				if (string.IsNullOrEmpty(name)) { ShowAlert(AlertFactory.CreateAttentionAlert("Please enter a club name.")); return; }
				name = FilterService.RemoveEmoji(name, false);
				
				if (!FilterService.IsValidString(name)) 
				{ 
					ShowAlert(AlertFactory.CreateAttentionAlert("Please try another club name.")); 
					return; 
				}
				
				if (name.Length > ClubService.CLUB_NAME_LIMIT)
				{
					ShowAlert(AlertFactory.CreateAttentionAlert(string.Format("Max {0} characters (now {1})",ClubService.CLUB_NAME_LIMIT, name.Length)), () => {});
					return;
				}
				
				GameController.Instance.LogWarning("Try Create Club: " + name);
				// The loading state stays on until creation fails or social registration finishes.
				LoadStatus = LoadingStatus.LOADING;
					
				this.ClubService.CreateClub(DynamoDBService.MyUserProfile, name, delegate(LoadingStatus status, string reason)
				{
					// UI state and alerts are updated through the main-thread dispatcher.
					UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate()
					{
						if (status == LoadingStatus.FAIL)
						{
							LoadStatus = status;
							ShowAlert(AlertFactory.CreateAttentionAlert(reason));
						}
						else
						{													
							this.ClubService.SaveClubId();
							
							Setup.RegisterSocialMediaService(delegate(LoadingStatus state)
							{
								// LoadStatus takes the create result rather than the registration
								// state, so loading ends even when registration fails.
								LoadStatus = status;
								
								if(state == LoadingStatus.SUCCESS)
								{									
									OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Create_Club", int.Parse(DynamoDBService.MyUserProfile.user_level));								
									OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("BuyContestItem", int.Parse(DynamoDBService.MyUserProfile.user_level), Gem);
									// Gems are deducted only here, after both creation and
									// registration succeed.
									UserDataService.SpendGem(Gem, TransactionPlace.CREATE_CLUB);
									ShowAlert(AlertFactory.CreateCustomAlert("SUCCESS!", string.Format("Your new club {0} has been created", this.ClubService.MyClubInfo.ClubDisplayName)), () => 
									{ 
										GameController.Instance.StatusBarViewModel.SocialCommand.Execute(null);				
									});
									StatisticsService.LogClubStatus("create_club");

									DoClose();
								}
								else
								{
									ShowAlert(AlertFactory.CreateCustomAlert("SORRY", string.Format("We couldn't create the club {0} - please try later.", this.ClubService.MyClubInfo.ClubDisplayName)));
								}
							}, false);
						}
					});					
				});
			}
		}, TransactionPlace.CREATE_CLUB, true);
	}

	protected override bool DoClose()
	{
		return Close(this);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		
		// Only the back button sets _SelfPopup; on every other close the characters are shown
		// again and the callback gets null.
		if(_SelfPopup != null)
		{
			RequestedBy.CallBack(_SelfPopup);
		}
		else
		{
			GameController.Instance.CharacterService.ShowCharacters(true);
			RequestedBy.CallBack(null);		
		}
	}

	///////////////////////////////////////////////////////////////////////////////
	/// INNER CLASS
	///////////////////////////////////////////////////////////////////////////////
	public class Params
	{
		public string FROM
		{
			get;
			set;
		}
	}
}
