/*
 * Backs a club icon edit panel whose only action is going back. Init must store Parameter before
 * the back command runs. When the panel was opened from the club info edit panel, going back
 * queues that panel again and Dispose reports ClubInfo to the opener's callback.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using SellaZo.Services;
using Vectrosity;


public class ClubIconEditViewModel : BaseNetworkViewModel
{
	#region Initial Methods

	public ClubIconEditViewModel.Params Parameter;
	
	public class Params{
		public Params () { }

		public string PreviousState { get; set; }
	}

	private string _PreviousPopup;

	#endregion

	#region Initial Method
	
	public void Init(ClubIconEditViewModel.Params param) {
		Parameter = param;
	}

	#endregion

	#region Commands
	
	public ICommand BackClickedCommand {
		get {
			return new MvxCommand(DoBackPanel);
		}
	}
	
	private void DoBackPanel() {
		if (Parameter.PreviousState.Equals(QueuePopupService.QueuePopupState.ClubInfoEdit.ToString())) {
			_PreviousPopup = QueuePopupService.QueuePopupState.ClubInfo.ToString();
			GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubInfoEdit);
		}
		DoClose();
	}

	#endregion
	
	#region Method

	protected override bool DoClose() {
		// The selected club is cleared on every close, whichever path led here.
		ClubService.SelectedClubId = string.Empty;
		return Close (this);
	}

	#endregion

	#region Dispose
	
	protected override void Dispose (bool disposing)
	{
		base.Dispose (disposing);
		
		// The callback runs only when going back queued the info edit panel.
		if (_PreviousPopup != null) {
			RequestedBy.CallBack.Invoke(_PreviousPopup);
		}
	}

	#endregion
}
