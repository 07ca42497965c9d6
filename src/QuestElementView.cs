/*
 * Displays one quest in a list, with bindings for its buttons, character texture, state, boutique
 * and special deal labels, and direct assignment for title and detail. Quests that are
 * time-limited, duration-based or events show a countdown instead of the bound FinishedTask text:
 * Awake registers OnGameTicks with GameController under the key Title + QuestId, and OnDestroy
 * removes it under the same key. UpdateState, subscribed to the view model's UpdateState flag,
 * toggles the state image and rewrites the finish label.
 */
using Cirrious.CrossCore.WeakSubscription;
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Binding.BindingContext;
using UnityEngine;

public class QuestElementView : BaseCollectionViewCell<QuestElementViewModel>
{
	public UILabel LabelQuestTitle;

	public UILabel LabelQuestDetail;

	public UIButton BtnQuest;

	public UIButton BtnGo;

	public UILabel LabelGo;

	public UILabel LabelFinishTask;

	public UISprite ImageState;

	public UILabel LabelState;

	public UITexture TextureCharacter;

	public UISprite ImageCharacter;

	public GameObject TimeImageContainer;

	public UILabel BoutiqueName;

	public UILabel UnlockSpecialDealLabel;

	protected override void Awake()
	{
		base.Awake();
		this.DelayBind(() =>
		{
			var set = this.CreateBindingSet<QuestElementView, QuestElementViewModel>();

			if (!ViewModel.Quest.QuestInfo.IsTimeLimitQuest && !ViewModel.Quest.QuestInfo.IsDurationQuest && !ViewModel.Quest.QuestInfo.IsQuestEvent)
				set.Bind(LabelFinishTask).To(vm => vm.FinishedTask);
			else
			{
				LabelFinishTask.color = Color.white;
				// This key has to match the one built in OnDestroy, or the tick action is not
				// removed.
				String key = ViewModel.Quest.QuestInfo.Title + ViewModel.Quest.QuestId;
				GameController.Instance.AddGameTickAction(key, OnGameTicks);
			}

			TimeImageContainer.SetActive(ViewModel.Quest.QuestInfo.IsTimeLimitQuest || ViewModel.Quest.QuestInfo.IsDurationQuest || ViewModel.Quest.QuestInfo.IsQuestEvent);
			set.Bind(BtnQuest).To(vm => vm.SelectQuestCommand);
			set.Bind(BtnGo).To(vm => vm.SelectQuestCommand);
			set.Bind(TextureCharacter).To(vm => vm.CharacterTextureName);
			set.Bind(ImageCharacter.gameObject).For("active").To(vm => vm.CharacterTextureName).WithConversion(Converters.IsNull, null);
			set.Bind(LabelState).To(vm => vm.QuestState);
			set.Bind(BoutiqueName).To(vm => vm.BoutiqueName);
			set.Bind(UnlockSpecialDealLabel).To(vm => vm.UnlockSpecialDealName);
			set.Apply();

			//Do not bind quest title and quest detail, they might contain wrong symbols in some Asian mode that might break binding
			LabelQuestTitle.text = ViewModel.QuestTitle;
			// Long details are cut to 28 characters plus an ellipsis, so a 35-character detail
			// becomes 31 characters, while one of exactly 30 is shown whole.
			if (ViewModel.QuestDetail != null && ViewModel.QuestDetail.Length > 30)
			{
				LabelQuestDetail.text = string.Format("{0}...", ViewModel.QuestDetail.Substring(0, 28));
			}
			else
			{
				LabelQuestDetail.text = ViewModel.QuestDetail;
			}

			AddDisposable(ViewModel.WeakSubscribe<bool>(() => ViewModel.UpdateState, UpdateState));
			UpdateState(null, null);
		});
	}

	public void OnGameTicks(float gameTime)
	{
		try
		{
			// Unity's overloaded equality reports a destroyed component as null, so ticks arriving
			// after the cell is gone return early.
			if (this == null || gameObject == null)
			{
				return;
			}

			TimeSpan span;
			var end = ViewModel.Quest.UserQuest.EndTime;
			// The current time is the session start in UTC plus elapsed game time plus paused
			// time, and the remaining span is the end time minus that.
			var t = GameController.Instance.StartGameTimeInUTC.AddSeconds(gameTime).AddSeconds(EvdaFen.GameTime.TotalPausedGameTimeWithinSession);
			span = end.Subtract(t);

			if (span.TotalSeconds > 0)
			{
				// Zero parts are left out and seconds appear only when under a day: 1d 0h 5m 30s
				// gives "1d5m", and 0d 2h 0m 15s gives "2h15s".
				LabelFinishTask.text = ConvertBlue(
					(span.Days <= 0 ? String.Empty : String.Format("{0}d", span.Days))
					+ (span.Hours <= 0 ? String.Empty : String.Format("{0}h", span.Hours))
					+ (span.Minutes <= 0 ? String.Empty : String.Format("{0}m", span.Minutes))
					+ (span.Days == 0 && span.Seconds > 0 ? String.Format("{0}s", span.Seconds) : String.Empty));
			}
			else
			{
				if (TimeImageContainer.activeSelf)
				{
					TimeImageContainer.SetActive(false);
				}

				LabelFinishTask.text = ConvertBlue("Expiring soon!");
			}
		}
		catch (Exception e)
		{
			// Exceptions are logged as warnings and do not propagate to the tick caller.
			GameController.Instance.LogWarning(e.ToString());
		}
	}

	private string ConvertBlue(string text)
	{
		return String.Format("[057ed8]{0}[-]", text);
	}

	public void UpdateState(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (!ViewModel.ShowQuestState)
		{
			ImageState.gameObject.SetActive(false);
		}
		else
		{
			ImageState.gameObject.SetActive(true);
		}

		// For timed quests this text is replaced by the countdown on the next tick.
		LabelFinishTask.text = ViewModel.FinishedTask;
	}

	protected override void OnDestroy()
	{
		// While the quest panel is showing, the tick action stays registered.
		if(!GameController.Instance.IsQuestPanelViewShowing)
		{
			String key = ViewModel.Quest.QuestInfo.Title + ViewModel.Quest.QuestId;
			if (ViewModel.Quest.QuestInfo.IsTimeLimitQuest || ViewModel.Quest.QuestInfo.IsDurationQuest || ViewModel.Quest.QuestInfo.IsQuestEvent)
			{
				GameController.Instance.RemoveGameTickAction(key);
			}
		}

		base.OnDestroy();
	}
}
