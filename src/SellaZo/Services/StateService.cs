/*
 * Turns each requested screen change into a ChangeStateMessage and publishes it on the MvvmCross
 * messenger, where whatever has subscribed to ChangeStateMessage receives it. Every GoTo method
 * builds a parameter object whose constructor already fixes the target MainState, fills in only
 * the ids and flags that differ from their defaults, and hands the message to Publish. The
 * messenger is resolved from the MvvmCross container on first use and cached in the service.
 * StateService itself holds no other state, so calls can be made in any order.
 */
using System;
using SellaZo;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace SellaZo.Services
{
	public class StateService 
	{
		/*Notification*/
		private IMvxMessenger _mvxMessenger;

		public StateService ()
		{
			
		}

		protected IMvxMessenger MvxMessenger
		{
			get
			{
				// Resolved here rather than in the constructor, so IMvxMessenger only has to be
				// registered by the time the first message is published.
				if (_mvxMessenger == null)
				{
					_mvxMessenger = Cirrious.CrossCore.Mvx.Resolve<IMvxMessenger> ();
				}
				return _mvxMessenger;
			}
		}

		/// <summary>
		/// Accepts any MvxMessage, not only state changes; all the GoTo methods below route through
		/// here.
		/// </summary>
		public void Publish(MvxMessage message)
		{
			MvxMessenger.Publish (message);
		}

		/// <summary>
		/// Every id defaults to 0, the same value the parameter's constructor assigns, so omitted
		/// arguments leave the message exactly as if the field were never set.
		/// </summary>
		public void GoToOrderState(int productId = 0, int brandId = 0, int categoryId = 0)
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToOrderStateParameter {ProductId = productId, BrandId = brandId, CategoryId = categoryId};
			Publish (message);
		}

		/// <summary>
		/// The only method that attaches a callback; every other GoTo method leaves CallBack null.
		/// </summary>
		public void GoToNormalState(Action callback = null)
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToNormalStateParameter ();
			message.CallBack = callback;
			Publish(message);
		}

		public void GoToMapState()
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToMapStateParameter ();
			Publish(message);
		}

		public void GoToBoostTipsState()
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToBoostTipsStateParameter ();
			Publish(message);
		}

		public void GoToBoostSoldOutState()
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToBoostSoldOutStateParameter ();
			Publish(message);
		}

		/// <summary>
		/// Ids are forced to 0 here rather than taken as arguments, and the target is DailySpecial
		/// with the Staff sub-state.
		/// </summary>
		public void GoToDailySpecialDressupStaffState(OmgCharacter character)
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToDressUpStateParameter 
			{ 
				Character = character, 
				ProductId = 0, 
				BrandId = 0,
				CategoryId = 0,
				SubState = ChangeToDressUpStateParameter.DressupSubState.Staff,
				TargetObjectType = ChangeToDressUpStateParameter.DressupObjectType.DailySpecial, 
			};
			Publish(message);
		}

		public void GoToFashionDressUpStaffState(OmgCharacter character, int productId = 0, int brandId = 0, int categoryId = 0)
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToDressUpStateParameter 
			{ 
				Character = character, 
				ProductId = productId, 
				BrandId = brandId,
				CategoryId = categoryId,
				SubState = ChangeToDressUpStateParameter.DressupSubState.Staff,
				TargetObjectType = ChangeToDressUpStateParameter.DressupObjectType.Product, 
			};
			Publish(message);
		}

		/// <summary>
		/// Fills YouCustomizationId instead of ProductId, so ProductId keeps its constructor value
		/// of 0 and TargetObjectType is YouCustomization.
		/// </summary>
		public void GoToLookDressUpStaffState(OmgCharacter character, int youCustId = 0, int brandId = 0, int categoryId = 0)
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToDressUpStateParameter 
			{ 
				Character = character, 
				YouCustomizationId = youCustId, 
				BrandId = brandId,
				CategoryId = categoryId,
				SubState = ChangeToDressUpStateParameter.DressupSubState.Staff,
				TargetObjectType = ChangeToDressUpStateParameter.DressupObjectType.YouCustomization, 
			};
			Publish(message);
		}

		/// <summary>
		/// TargetObjectType is not set, so it stays None, and ProductId, BrandId and CategoryId
		/// stay 0.
		/// </summary>
		public void GoToDressUpContestState(OmgCharacter character, int contestId, bool showContestTip)
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToDressUpStateParameter 
			{ 
				Character = character, 
				SubState = ChangeToDressUpStateParameter.DressupSubState.Contest,
				ContestId = contestId,
				ShowContestTip = showContestTip,
			};
			Publish(message);
		}

		/// <summary>
		/// No Character is passed, so it stays null; the mannequin is identified only by
		/// userFurnitureId with the Mannequin sub-state.
		/// </summary>
		public void GoToDressUpMannequinState(int userFurnitureId, int productId = 0, int brandId = 0, int categoryId = 0)
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToDressUpStateParameter 
			{ 
				UserFurnitureId = userFurnitureId, 
				ProductId = productId, 
				BrandId = brandId,
				CategoryId = categoryId,
				SubState = ChangeToDressUpStateParameter.DressupSubState.Mannequin,
				TargetObjectType = ChangeToDressUpStateParameter.DressupObjectType.Product, 
			};
			Publish(message);
		}

		/// <summary>
		/// manufacturerId is stored under the shorter name ManuId on the parameter.
		/// </summary>
		public void GoToDecorateState(int furnitureId = 0, int typeId = 0, int manufacturerId = 0, bool showContestIndicator = false, bool showContestTip = false)
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToDecorateStateParameter {	FurnitureId = furnitureId, 
																	TypeId = typeId, 
																	ManuId = manufacturerId, 
																	ShowContestIndicator = showContestIndicator,
																	ShowContestTip = showContestTip,
																};
			Publish(message);
		}

		/// <summary>
		/// isSnapshot defaults to false, matching the parameter's constructor, so a plain call
		/// produces the same values as an untouched parameter.
		/// </summary>
		public void GoToContestState(int contestId = 0, bool isSnapshot = false)
		{
			var message = new ChangeStateMessage(this);
			message.Param = new ChangeToContestStateParameter { ContestId = contestId, IsSnapshot = isSnapshot };
			Publish(message);
		}

		public void GoToPopupState()
		{
			var message = new ChangeStateMessage (this);
			message.Param = new ChangeToPopupStateParameter ();
			Publish(message);
		}

		/// <summary>
		/// Resolves from the container on every access instead of caching, so whether callers share
		/// one instance depends on how StateService was registered.
		/// </summary>
		public static StateService Instance
		{
			get
			{
				return Cirrious.CrossCore.Mvx.Resolve<StateService> ();
			}
		}
	}

	/// <summary>
	/// Carries only the target State; this constructor leaves it at the enum's default value, so
	/// each subclass assigns its own state.
	/// </summary>
	public class ChangeStateBaseParameter
	{
		public ChangeStateBaseParameter ()
		{
		}

		public MainState State { get; set; }
	}

	public class ChangeToNormalStateParameter : ChangeStateBaseParameter
	{
		public ChangeToNormalStateParameter()
		{
			this.State = MainState.Normal;
		}
	}

	public class ChangeToMapStateParameter : ChangeStateBaseParameter
	{
		public ChangeToMapStateParameter()
		{
			this.State = MainState.Map;
		}
	}

	public class ChangeToBoostSoldOutStateParameter : ChangeStateBaseParameter
	{
		public ChangeToBoostSoldOutStateParameter()
		{
			this.State = MainState.BoostSoldOut;
		}
	}

	public class ChangeToBoostTipsStateParameter : ChangeStateBaseParameter
	{
		public ChangeToBoostTipsStateParameter()
		{
			this.State = MainState.BoostTips;
		}
	}

	public class ChangeToOrderStateParameter : ChangeStateBaseParameter
	{
		public ChangeToOrderStateParameter()
		{
			ProductId = 0;
			BrandId = 0;
			CategoryId = 0;
			// State is set alongside the zeroed ids, so a freshly built parameter is already a
			// complete order request.
			State = MainState.Order;
		}

		/// <summary>
		/// Gets or sets the Product Id
		/// </summary>
		public int ProductId { get; set; }
		/// <summary>
		/// Gets or sets the brand Id
		/// </summary>
		public int BrandId { get; set; }
		/// <summary>
		/// Gets or sets the category Id
		/// </summary>
		public int CategoryId { get; set; }
	}

	public class ChangeToDecorateStateParameter : ChangeStateBaseParameter
	{
		public ChangeToDecorateStateParameter()
		{
			FurnitureId = 0;
			TypeId = 0;
			ManuId = 0;
			// Both contest flags start false, so the decorate screen is requested without contest
			// extras unless the caller opts in.
			State = MainState.Decorate;
			ShowContestIndicator = false;
			ShowContestTip = false;
		}

		public int FurnitureId { get; set; }

		public int TypeId { get; set; }

		public int ManuId { get; set; }

		public bool ShowContestIndicator { get; set; }

		public bool ShowContestTip { get; set; }
	}
		
	public class ChangeToDressUpStateParameter : ChangeStateBaseParameter
	{
		public ChangeToDressUpStateParameter()
		{
			Character = null;
			ProductId = 0;
			BrandId = 0;
			CategoryId = 0;
			// State is DressUpStaff for every sub-state, including Mannequin and Contest, since
			// none of the GoTo methods change it; receivers must check SubState to tell them
			// apart.
			State = MainState.DressUpStaff;
			SubState = DressupSubState.Staff;
			UserFurnitureId = 0;
			YouCustomizationId = 0;
			TargetObjectType = DressupObjectType.None;
			ShowContestTip = false;
		}

		/// <summary>
		/// Says which kind of item the dress-up request targets; the constructor starts it at None.
		/// </summary>
		public enum DressupObjectType
		{
			None,
			Product,
			YouCustomization,
			Pose,
			DailySpecial,
		}

		/// <summary>
		/// Selects who or what is being dressed; it is independent of State, which stays
		/// DressUpStaff.
		/// </summary>
		public enum DressupSubState
		{			
			Staff,
			Mannequin,
			Contest,
		}


		/// <summary>
		/// Gets or sets the Character
		/// </summary>
		public OmgCharacter Character { get; set; }	

		/// <summary>
		/// Gets or sets the Product Id
		/// </summary>
		public int ProductId { get; set; }
		/// <summary>
		/// Gets or sets the brand Id
		/// </summary>
		public int BrandId { get; set; }
		/// <summary>
		/// Gets or sets the category Id
		/// </summary>
		public int CategoryId { get; set; }

		/// <summary>
		/// Gets or sets the User Furniture Id
		/// </summary>
		public int UserFurnitureId { get; set; }

		/// <summary>
		/// Gets or sets the Contest Id
		/// </summary>
		public int ContestId { get; set; }

		/// <summary>
		/// Gets or sets the YouCustomizationId
		/// </summary>
		public int YouCustomizationId { get; set; }

		/// <summary>
		/// Gets or sets the dress up sub state
		/// </summary>
		public DressupSubState SubState { get; set; }

		/// <summary>
		/// Gets or sets the target object type
		/// </summary>
		public DressupObjectType TargetObjectType { get; set; }

		/// <summary>
		/// Only GoToDressUpContestState sets this flag; the other dress-up requests keep the
		/// constructor's false.
		/// </summary>
		public bool ShowContestTip { get; set; }
	}

	public class ChangeToPopupStateParameter : ChangeStateBaseParameter
	{
		public ChangeToPopupStateParameter()
		{
			this.State = MainState.Popup;
		}
	}

	/// <summary>
	/// Unlike the other parameters, ContestId and IsSnapshot are public fields, not properties.
	/// </summary>
	public class ChangeToContestStateParameter : ChangeStateBaseParameter
	{
		/// <summary>
		/// Gets or sets the Contest Id
		/// </summary>
		public int ContestId;
		public bool IsSnapshot;
		public ChangeToContestStateParameter()
		{
			this.State = MainState.Contest;
			ContestId = 0;
			IsSnapshot = false;
		}
	}

	/// <summary>
	/// The sender passed in is the StateService that built the message; Param stays null unless a
	/// GoTo method assigns it.
	/// </summary>
	public class ChangeStateMessage : MvxMessage
	{
		public ChangeStateMessage(object sender) : base (sender)
		{
		}

		public ChangeStateBaseParameter Param { get; set; }

		/// <summary>
		/// This type only carries the callback and never invokes it; running it is left to whoever
		/// receives the message.
		/// </summary>
		public Action CallBack { get; set; }
	}
}
