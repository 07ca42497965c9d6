/*
 * Displays one completed quest: bindings drive the character and reward textures, their
 * visibility, the title, and the replay start and end buttons with their commands. Two property
 * subscriptions copy quest data into public fields and recolour the icon background, and both
 * handlers are also called once directly after binding. A change hook on the reward texture
 * resizes and tints it depending on whether its name contains "Occasions".
 */
using Cirrious.CrossCore.WeakSubscription;
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Binding.BindingContext;
using UnityEngine;

public class QuestCompletedElementView : BaseCollectionViewCell<QuestCompletedElementViewModel>
{
	public int QuestId;

	public String character;

	public String item;

	public UILabel LabelQuestTitle;

	public UILabel LabelState;

	public UITexture TextureCharacter;

	public UITexture TextureRewardedItem;

	public UIButton ButtonStart;

	public UIButton ButtonEnd;

	public UISprite IconBg;

	protected override void Awake()
	{
		base.Awake();
		this.DelayBind(() =>
		{
			var set = this.CreateBindingSet<QuestCompletedElementView, QuestCompletedElementViewModel>();
			set.Bind(TextureCharacter).To(vm => vm.CharacterTextureName);
			// The texture object is active only while the name differs from an empty string, so an
			// empty name hides it.
			set.Bind(TextureCharacter.gameObject).For("active").To(vm => vm.CharacterTextureName).WithConversion(Converters.NotEqualTo, String.Empty);
			set.Bind(TextureRewardedItem).To(vm => vm.TextureRewardedItemName);
			set.Bind(TextureRewardedItem.gameObject).For("active").To(vm => vm.TextureRewardedItemName).WithConversion(Converters.NotEqualTo, String.Empty);
			set.Bind(IconBg.gameObject).For("active").To(vm => vm.IconBgEnabled);
			set.Bind(LabelQuestTitle).To(vm => vm.QuestTitle);
			set.Bind(ButtonStart.gameObject).For("active").To(vm => vm.HaveOpenDialog);
			set.Bind(ButtonStart).To(vm => vm.ReplayStartCommand);
			set.Bind(ButtonEnd.gameObject).For("active").To(vm => vm.HaveCloseDialog);
			set.Bind(ButtonEnd).To(vm => vm.ReplayEndCommand);
			set.Apply();
			AddDisposable(ViewModel.WeakSubscribe<int>(() => ViewModel.QuestId, QuestIdChanged));
			AddDisposable(ViewModel.WeakSubscribe<bool>(() => ViewModel.UpdateContent, UpdateContent));
			QuestIdChanged(null, null);
			TextureRewardedItem.onChange += onChange;
			UpdateContent(null, null);
		});
	}

	private void onChange()
	{
		// Occasion rewards are drawn tinted at 57x57 near y 8, and any other non-null reward is
		// white at 100x100 near y 2. MakePixelPerfect runs before the fixed size, so the width and
		// height set afterwards win; a null name changes nothing.
		if (ViewModel.TextureRewardedItemName != null && ViewModel.TextureRewardedItemName.Contains("Occasions"))
		{
			TextureRewardedItem.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			TextureRewardedItem.MakePixelPerfect();
			TextureRewardedItem.color = new UnityEngine.Color(0.26f, 0.22f, 0.21f);
			TextureRewardedItem.gameObject.transform.localPosition = new Vector3(320f, 8f, 0f);
			TextureRewardedItem.width = 57;
			TextureRewardedItem.height = 57;
			TextureRewardedItem.MarkAsChanged();
		}
		else if (ViewModel.TextureRewardedItemName != null)
		{
			TextureRewardedItem.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			TextureRewardedItem.MakePixelPerfect();
			TextureRewardedItem.color = UnityEngine.Color.white;
			TextureRewardedItem.gameObject.transform.localPosition = new Vector3(320f, 2f, 0f);
			TextureRewardedItem.width = 100;
			TextureRewardedItem.height = 100;
			TextureRewardedItem.MarkAsChanged();
		}
	}

	public void QuestIdChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// Copies the current values into the public fields and ignores the sender and event
		// arguments, which is why Awake can pass null.
		QuestId = ViewModel.QuestId;
		character = ViewModel.CharacterTextureName;
		item = ViewModel.TextureRewardedItemName;
	}

	public void UpdateContent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// Only occasion rewards get a background colour from GameController; for any other reward
		// IconBg keeps its current colour.
		if (ViewModel.TextureRewardedItemName != null && ViewModel.TextureRewardedItemName.Contains("Occasions"))
		{
			IconBg.color = GameController.Instance.GetOccasionBgColor(ViewModel.TextureRewardedItemName);
		}
	}
}
