/*
 * Connects a settings screen's widgets to its view model through data binding, then keeps the
 * layout and two notification toggles consistent. ViewDidLoad builds one binding set. It binds
 * buttons to commands, toggles and labels to properties, and panel objects' active flags to the
 * view model's panel-choice booleans, then applies everything at once. Update repositions the
 * advanced panel according to which of the restore and reset buttons are active, and index records
 * the last layout chosen. Two change handlers make the first-stock and all-stock notification
 * toggles mutually exclusive.
 */
using EvdaFen.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Views;
using UnityEngine;
using Cirrious.CrossCore.Core;

[MvxUnityView("Views/UI/NewSettingsView")]
public class SettingsView : BaseNetworkViewController<SettingsViewModel>,
	IMvxModalUnityView, IMvxView, IMvxDataConsumer
{

	public UIButton StyleGroupsButton;
	public UIButton FacebookLoginButton;
	public UIButton FAQButton;
	public UIButton BackupHintsButton;
	public UIButton EmailUsButton;
	public UIButton CloseButton;
	public UIButton AdvancedButton;
	public UIButton RestoreButton;
	public UIButton ExitButton;
	public UIButton FacebookInfoButton;
	public UIButton ResetButton;
	public UIButton BoutiqueSnapshotButton;

	public UIToggle MusicToggle;
	public UIToggle SoundToggle;

	public UILabel VersionNumberLabel;
	public UILabel RestoreLabel;
	public UILabel LastBackUpTimeLabel;
	public UILabel FacebookConnectLabel;

	public UIButton SettingsTitleButton;

	public UIPanel MainPanel;
	public UIPanel AdvancedPanel;
	public UIPanel StyleGroupsPanel;

	public UIButton AdvancedBackButton;
	public UIButton StyleGroupsBackButton;

	public UIToggle ConfirmGemToggle;
	public UIToggle ConfirmCoinToggle;
	public UIToggle ConfirmGemSlotPurchaseToggle;
	public UIToggle ConfirmQuickSellToggle;
	public UIToggle ConfirmGemLookPurchaseToggle;
	public UIToggle ConfirmOrderUnlockToggle;
	public UIToggle ConfirmExpandToggle;
    public UIToggle NoFurnitureToSellNotificationToggle;
	public UIToggle RemoveFurnitureWithStockToggle;

	public AnimatedToggle MysteryBoxNoticationToggle;
	public AnimatedToggle FirstStockNoticationToggle;
	public AnimatedToggle AllStockNoticationToggle;
	public AnimatedToggle ChallengeResultNoticationToggle;
	public AnimatedToggle ChallengeStartNoticationToggle;

	public UITable AdvTable;

	public UIKit.UICollectionView StyleGroupCollectionView;

	protected override void ViewDidLoad()
	{
		base.ViewDidLoad ();
		// Bindings added to this set take effect together only when Apply runs at the end of the
		// method.
		var set = this.CreateBindingSet<SettingsView, SettingsViewModel>();

		set.Bind(FacebookLoginButton).To(vm => vm.FacebookLoginCommand);
		set.Bind(FAQButton).To(vm => vm.FAQCommand);
		set.Bind(EmailUsButton).To(vm => vm.EmailCommand);
		set.Bind(CloseButton).To(vm => vm.CloseCommand);
		set.Bind(SettingsTitleButton).To(vm => vm.SettingsTitleButtonCommand);
		set.Bind(FacebookInfoButton).To(vm => vm.FacebookLoginInfoCommand);
		set.Bind(BackupHintsButton).To(vm => vm.BackupHintsCommand);
		set.Bind(AdvancedButton).To(vm => vm.AdvancedButtonCommand);
		set.Bind (StyleGroupsButton).To (vm => vm.StyleGroupsButtonCommand);
		set.Bind (BoutiqueSnapshotButton).To (vm => vm.OpenTakeBoutiqueSnapshotPanelCommand);
		set.Bind (ExitButton).To (vm => vm.ExitCommand);

		set.Bind(MusicToggle).To(vm => vm.MusicOn);
		set.Bind(SoundToggle).To(vm => vm.SoundOn);

		set.Bind(VersionNumberLabel).To(vm => vm.VersionNumber);
		set.Bind(LastBackUpTimeLabel).To(vm => vm.LastBackUpTime);
		set.Bind(FacebookConnectLabel).To(vm => vm.FacebookConnect);

		// Binding the GameObject's active flag means ShowMain, ShowAdvanced and ShowGroups decide
		// which panel is visible.
		set.Bind(MainPanel.gameObject).For("active").To(vm => vm.ShowMain);
		set.Bind(AdvancedPanel.gameObject).For("active").To(vm => vm.ShowAdvanced);
		set.Bind (StyleGroupsPanel.gameObject).For ("active").To (vm => vm.ShowGroups);
		// Both back buttons share one command, so each sub-panel returns to the main panel the
		// same way.
		set.Bind(AdvancedBackButton).To(vm => vm.BackButtonToMainPanelCommand);
		set.Bind (StyleGroupsBackButton).To (vm => vm.BackButtonToMainPanelCommand);

		set.Bind(ConfirmGemToggle).To(vm => vm.ConfirmGemPurchase);
		set.Bind(ConfirmCoinToggle).To(vm => vm.ConfirmCoinPurchase);
		set.Bind (ConfirmGemSlotPurchaseToggle).To (vm => vm.ConfirmGemSlotPurchase);
		set.Bind (ConfirmQuickSellToggle).To (vm => vm.ConfirmQuickSell);
		set.Bind (ConfirmGemLookPurchaseToggle).To (vm => vm.ConfirmGemLookPurchases);
		set.Bind (ConfirmOrderUnlockToggle).To (vm => vm.ConfirmOrderUnlock);
		set.Bind (ConfirmExpandToggle).To (vm => vm.ConfirmExpandToggle);
		set.Bind(NoFurnitureToSellNotificationToggle).To(vm => vm.NoFurnitureToSellNotification);
		set.Bind (RemoveFurnitureWithStockToggle).To (vm => vm.RemoveFurnitureWithStock);

		// Each AnimatedToggle wraps a toggle; its inner Toggle is bound through the
		// NotificationController property path.
		set.Bind (MysteryBoxNoticationToggle.Toggle).To (vm => vm.NotificationController.IsScheduleMysteryBoxNotication);
		set.Bind (FirstStockNoticationToggle.Toggle).To (vm => vm.NotificationController.IsScheduleFirstStockNotification);
		set.Bind (AllStockNoticationToggle.Toggle).To (vm => vm.NotificationController.IsScheduleAllStockNotification);
		set.Bind (ChallengeResultNoticationToggle.Toggle).To (vm => vm.NotificationController.IsScheduleChallengeResultNotification);
		set.Bind (ChallengeStartNoticationToggle.Toggle).To (vm => vm.NotificationController.IsScheduleChallengeStartNotification);

		// These handlers are assigned in addition to the bindings and run the exclusivity logic
		// below.
		FirstStockNoticationToggle.OnChange = OnFirstStockToggleChanged;
		AllStockNoticationToggle.OnChange = OnAllStockToggleChanged;

		set.Bind(RestoreButton).To(vm => vm.RestoreButtonCommand);
		// Whether the restore and reset buttons are active is driven by the view model, and Update
		// reads that to lay out the advanced panel.
		set.Bind(RestoreButton.gameObject).For("active").To(vm => vm.ShowRestoreButton);
		set.Bind(RestoreLabel).To(vm => vm.RestoreText);
		set.Bind(ResetButton).To(vm => vm.ResetButtonCommand);
		set.Bind(ResetButton.gameObject).For("active").To(vm => vm.ShowResetButton);

		// With the mystery feature off, the whole row holding the mystery-box toggle is hidden,
		// and repositionNow makes the table lay out again without a gap.
		if (!GameController.Instance.MysteryFeature)
		{
			MysteryBoxNoticationToggle.transform.parent.gameObject.SetActive (false);
			AdvTable.repositionNow = true;
		}

		// The collection view gets a source, which is then bound to StyleGroupList so the list
		// populates its cells.
		var source = new MvxCollectionViewSource(StyleGroupCollectionView);
		StyleGroupCollectionView.Source = source;

		set.Bind (source).To (vm => vm.StyleGroupList);

		set.Apply();
	}

	void Update () {
		if (RestoreButton.gameObject != null && ResetButton.gameObject != null)
		{
			// Both buttons active gives y=123, only restore gives 95, and neither gives 67, so
			// each missing button shifts the panel by 28. The index check stops the same position
			// from being reapplied on every call. Reset active with restore inactive matches no
			// case, so the panel keeps its previous position.
			if (index != 1 && RestoreButton.gameObject.activeSelf && ResetButton.gameObject.activeSelf)
			{
				AdvancedPanel.transform.localPosition = new Vector3(0,123);
				index = 1;
			}
			else if (index != 2 && RestoreButton.gameObject.activeSelf && !ResetButton.gameObject.activeSelf)
			{
				AdvancedPanel.transform.localPosition = new Vector3(0,95);
				index = 2;
			}
			else if (index != 3 && !RestoreButton.gameObject.activeSelf && !ResetButton.gameObject.activeSelf)
			{
				AdvancedPanel.transform.localPosition = new Vector3(0,67);
				index = 3;
			}
		}
	}

	/// <summary>
	/// 0 means no layout applied yet; 1, 2 and 3 are the three layouts chosen in Update.
	/// </summary>
	private int index = 0;

	private void OnFirstStockToggleChanged ()
	{
		// Turning first-stock on clears all-stock in three places: the controller setting, the
		// inner toggle and the wrapper's Value, so none disagree. Turning it off changes nothing
		// else.
		if (FirstStockNoticationToggle.Value) 
		{
			ViewModel.NotificationController.IsScheduleAllStockNotification = false;
			AllStockNoticationToggle.Toggle.value = false;
			AllStockNoticationToggle.Value = false;
		}
	}

	private void OnAllStockToggleChanged ()
	{
		// This mirrors the first-stock handler, so at most one of the two stock notifications
		// stays enabled through these handlers.
		if (AllStockNoticationToggle.Value) 
		{
			ViewModel.NotificationController.IsScheduleFirstStockNotification = false;
			FirstStockNoticationToggle.Toggle.value = false;
			FirstStockNoticationToggle.Value = false;
		}
	}
}
