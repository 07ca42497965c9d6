/*
 * Shows one mystery set as a collection cell and keeps its lock, info, count, state and timer
 * widgets in step with the view model. Awake waits through DelayBind until a view model exists,
 * binds the open button and thumbnail, and subscribes to changes of UserMysterySet and of that
 * object's State. Each change re-subscribes where needed and calls OnUserMysteryBoxChanged, which
 * redraws the widgets. When the timer is shown, a game tick action redraws a countdown label.
 * Subscriptions are registered as disposables of the cell.
 */
using System;
using System.Linq;
using Cirrious.MvvmCross.Binding.BindingContext;
using SellaZo;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using Cirrious.CrossCore.WeakSubscription;
using Random = UnityEngine.Random;

public class MysterySetElementView : BaseCollectionViewCell<MysterySetElementViewModel>
{

	public UITexture SetTexture;
	public UIButton OpenButton;

	public UILabel TitleLabel;
	public UILabel CountLabel;
	public UILabel UnlockLevelLabel;
	public UILabel StateLabel;
	public UILabel TimerLabel;

	public GameObject InfoContainer;
	public GameObject LockContainer;
	public GameObject StateIndicitor;
	public GameObject TimerContainer;

	protected override void Awake()
	{
		base.Awake();

		this.DelayBind(() =>
		{
			var set = this.CreateBindingSet<MysterySetElementView, MysterySetElementViewModel>();
			set.Bind(this.OpenButton).To(vm => vm.OnOpenCommand);
			set.Bind(this.SetTexture).To(vm => vm.Thumbnail);
			// The thumbnail object's active flag comes from comparing Thumbnail with string.Empty
			// through the converter.
			set.Bind(this.SetTexture.gameObject).For("active").To(vm => vm.Thumbnail).WithConversion(Converters.NotEqualTo, string.Empty);
			set.Apply();

			// When the UserMysterySet instance itself is replaced, the State subscription has to
			// move to the new object before the widgets are redrawn.
			this.AddDisposable(this.ViewModel.WeakSubscribe(() => this.ViewModel.UserMysterySet, (s, e) =>
			{
				this.SubscribeToUserMysterySetState();
				this.OnUserMysteryBoxChanged();
			}));
			// Runs once for the values present at bind time.
			this.SubscribeToUserMysterySetState();
			this.OnUserMysteryBoxChanged();
		});
	}

	public void OnUserMysteryBoxChanged()
	{
		ViewModel.OnUserMysteryBoxChanged();

		this.TimerContainer.SetActive((ViewModel.MysterySet.IsTimeLimitSet || ViewModel.MysterySet.IsDurationSet) &&
									  !GameController.Instance.MysteryService.HasUnlockedAllItems(ViewModel.MysterySet));
		if (this.TimerContainer.activeSelf)
		{
			// The tick key joins DisplayName and MysterySetId as text, so "Gold" and 7 give
			// "Gold7". The same set gives the same key on every redraw.
			GameController.Instance.AddGameTickAction(ViewModel.MysterySet.DisplayName + this.ViewModel.MysterySet.MysterySetId, this.OnGameTicks);
		}

		// locked
		this.LockContainer.SetActive(!ViewModel.IsUnLocked);
		if (this.LockContainer.activeSelf)
		{
			this.UnlockLevelLabel.text = string.Format("Lv {0}", this.ViewModel.MysterySet.UnlockLevel);
		}

		this.InfoContainer.SetActive(ViewModel.IsUnLocked);
		if (this.InfoContainer.activeSelf)
		{
			this.TitleLabel.text = this.ViewModel.MysterySet.DisplayName;
			if (!GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(this.ViewModel.MysterySet.UnlockLevel))
			{
				this.CountLabel.text = string.Format("[4D4D4D]{0}[-]", "Downloading...");
			}
			else
			{
				var unlockedCount = 0;
				var totalCount = 0;
				// Counts items in the dictionary entry whose key has this set's id, so 3 unlocked
				// of 5 items shows "3 of 5".
				foreach (var content in GameController.Instance.MysteryService.FullMysterySetDict.Where(x=>x.Key.MysterySetId == ViewModel.MysterySet.MysterySetId).FirstOrDefault().Value)
				{
					if (ViewModel.UserDataService.HasUserUnlockItem(content.ContentTypeName, content.ContentId))
					{
						unlockedCount++;
					}
					totalCount++;
				}

				// A set with no items also gives 0 == 0, which shows Completed.
				if (unlockedCount == totalCount)
				{
					// The RGB colour is turned into a hex string for the label's colour markup
					// tag.
					this.CountLabel.text = string.Format("[{0}]Completed[-]", ColorUtility.ToHtmlStringRGB(new Color(0x17/255f, 0xcc/255f, 0x39/255f)));
				}
				else
				{
					this.CountLabel.text = string.Format("[4D4D4D]{0} of {1}[-]", unlockedCount, totalCount);
				}
			}
		}

		// The indicator only shows for PROGRESS, NEWS and FINISH, and each of these states gets
		// its own label text.
		this.StateIndicitor.SetActive(ViewModel.UserMysterySet.State == MysteryService.UserMysterySetState.PROGRESS ||
									 ViewModel.UserMysterySet.State == MysteryService.UserMysterySetState.NEWS ||
									  ViewModel.UserMysterySet.State == MysteryService.UserMysterySetState.FINISH);
		if (this.StateIndicitor.activeSelf)
		{
			if (ViewModel.UserMysterySet.State == MysteryService.UserMysterySetState.PROGRESS)
			{
				this.StateLabel.text = "progress";
			} else if (ViewModel.UserMysterySet.State == MysteryService.UserMysterySetState.NEWS)
			{
				this.StateLabel.text = "new";
			} else if (ViewModel.UserMysterySet.State == MysteryService.UserMysterySetState.FINISH)
			{
				this.StateLabel.text = "collect";
			}
		}
	}

	public void OnGameTicks(float gameTime)
	{
		try
		{
			// Unity's overloaded == also reports a destroyed cell as null, because the tick action
			// can still fire after the cell is gone.
			if (this == null || this.gameObject == null)
			{
				return;
			}

			TimeSpan timeLeft;
			DateTime endTime = ViewModel.UserMysterySet.EndTime;

			// The current time is StartGameTimeInUTC plus gameTime seconds.
			timeLeft = endTime.Subtract(GameController.Instance.StartGameTimeInUTC.AddSeconds(gameTime));

			if (timeLeft.TotalSeconds > 0)
			{
        		// Zero parts are left out, and seconds are only shown when there are no whole
        		// days. So 1d 2h 0m 30s shows "1d2h", and 0d 0h 5m 3s shows "5m3s".
        		TimerLabel.text = ConvertBlue(
					(timeLeft.Days > 0 ? string.Format("{0}d", timeLeft.Days) : string.Empty)  +
					(timeLeft.Hours > 0 ? string.Format("{0}h", timeLeft.Hours) : string.Empty) +
					(timeLeft.Minutes > 0 ? string.Format("{0}m", timeLeft.Minutes) : string.Empty) +
					((timeLeft.Days == 0 && timeLeft.Seconds > 0) ? string.Format("{0}s", timeLeft.Seconds) : string.Empty));
					}
			else
			{
				TimerLabel.text = ConvertBlue("Expiring soon!");
			}
		}
		catch (Exception ex)
		{
		    GameController.Instance.LogWarning(ex.ToString());
		}
		

	}

	private IDisposable _stateSubscription;

	private void SubscribeToUserMysterySetState()
	{
		// The old subscription is dropped before replacing it, so a replaced UserMysterySet no
		// longer triggers redraws.
		if (this._stateSubscription != null)
		{
			this.RemoveDisposable(this._stateSubscription);
		}
		this._stateSubscription = this.ViewModel.UserMysterySet.WeakSubscribe(
			() => this.ViewModel.UserMysterySet.State,
			(s, e) => this.OnUserMysteryBoxChanged());
		this.AddDisposable(this._stateSubscription);
	}

	private string ConvertBlue(string text)
	{
		// Wraps the text in a colour markup tag, with [-] closing the colour.
		return string.Format("[057ed8]{0}[-]", text);
	}

}
