/*
 * Decides what a shop customer does next and carries out each step. GetBehaviour ranks five
 * behaviours from the customer's state, and the public action methods (find, visit, examine, pick
 * up, try on, pay) change that state. Two self-removing furniture sets hold what the customer
 * still wants to examine or visit, keyed by UserFurnitureId on the furniture service's change
 * event. A carried product and a cart of products to buy make up the rest of the shopping state.
 * Spawn fills the sets from the current boutique, and Despawn resets every field and subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using EvdaFen;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using RAIN.Core;
using RAIN.Serialization;
using Object = UnityEngine.Object;

[RAINSerializableClass, RAINElement("Customer AI Model")]
public class CustomerAIModel : CharacterAIModel {
	/// <summary>
	/// Values returned by GetBehaviour, which the caller acts on.
	/// </summary>
	public enum Behaviour {
		EXAMINE,
		TRY,
		PAY,
		VISIT,
		EXIT
	}

	private static int MAX_VISIT = 3;
	private static float VISIT_CHANCE = 0.3f;
	/// <summary>
	/// With float.MaxValue, every interesting furniture that has a view counts as in range.
	/// </summary>
	private static float EXAMINE_DISTANCE = float.MaxValue;
	/// <summary>
	/// Checked against UnityEngine.Random.value in TryOnCarriedAsset, so about 80% of tried
	/// products go into the cart.
	/// </summary>
	private static float BUY_CHANCE = 0.8f;

	/// <summary>
	/// Set through the out parameter in FindNextFurnitureToVisit and consumed by VisitFurniture.
	/// </summary>
	private UserFurniture _targetFurnitureToVisit;
	/// <summary>
	/// Product picked up from a shelf and held until tried on; while it is set, GetBehaviour can
	/// return TRY.
	/// </summary>
	private CustomerHeldProduct _carriedProduct;

	public CustomerAIModel() {
	}

	#region Interesting Furnitures

	// Furnitures customer visits should not contain the same furniture in interesting ones
	private RemoveSelfOnSubscribedEventGroup<UserFurniture> _mFurnituresToVisit;

	/// <summary>
	/// Created on first access; each added furniture subscribes to FurnitureChangeEvent under its
	/// id, and when that event calls the stored action the entry removes itself.
	/// </summary>
	private RemoveSelfOnSubscribedEventGroup<UserFurniture> _furnituresToVisit {
		get {
			if (_mFurnituresToVisit == null) {
				_mFurnituresToVisit = new RemoveSelfOnSubscribedEventGroup<UserFurniture>(
					GameController.Instance.FurnitureService.FurnitureChangeEvent,
					this, x => x.UserFurnitureId
				);
			}
			return _mFurnituresToVisit;
		}
	}

	// Interesting furnitures = furnitures that have a stocked product that customer can use
	private RemoveSelfOnSubscribedEventGroup<UserFurniture> _mInterestingFurnitures;

	private RemoveSelfOnSubscribedEventGroup<UserFurniture> _interestingFurnitures {
		get {
			if (_mInterestingFurnitures == null) {
				_mInterestingFurnitures = new RemoveSelfOnSubscribedEventGroup<UserFurniture>(
					GameController.Instance.FurnitureService.FurnitureChangeEvent,
					this, x => x.UserFurnitureId
				);
			}
			return _mInterestingFurnitures;
		}
	}

	/// <summary>
	/// Keeps furniture that has a product assigned and stock left, for example ProductId 5 with
	/// Quantity 0 is dropped.
	/// </summary>
	private IList<UserFurniture> GetInterestingFurnitures(IEnumerable<UserFurniture> furnitures) {
		return furnitures.Where(x => x.ProductId > 0).Where(x => x.Quantity > 0).ToList();
	}

	private IList<UserFurniture> GetVisitFurnitures(IEnumerable<UserFurniture> furnitures) {
		var visitFurnitures = new HashSet<UserFurniture>();
		return visitFurnitures.ToList();
	}

	/// <summary>
	/// True for the five decorative furniture types, compared against the furniture definition's
	/// type id.
	/// </summary>
	private bool IsWorthToVisit(UserFurniture furniture) {
		var typeId = furniture.Furniture.FurnitureTypeId;
		return typeId == (int) FurnitureType.TypeIds.deco ||
		       typeId == (int) FurnitureType.TypeIds.mannequin ||
		       typeId == (int) FurnitureType.TypeIds.picture_frame ||
		       typeId == (int) FurnitureType.TypeIds.trophy ||
		       typeId == (int) FurnitureType.TypeIds.wall_picture;
	}

	/// <summary>
	/// Only removes furniture that is no longer stocked and never adds, so restocked furniture does
	/// not come back.
	/// </summary>
	private void UpdateInterestingFurnitures() {
		var newList = GetInterestingFurnitures(_furnituresInCurrentBoutique);

		// Removals are collected first because removing while enumerating the set's dictionary
		// keys would throw.
		var removeList = new List<UserFurniture>();
		foreach (var furniture in _interestingFurnitures) {
			if (!newList.Contains(furniture)) {
				removeList.Add(furniture);
			}
		}
		_interestingFurnitures.RemoveRange(removeList);
	}

	#endregion

	#region Shopping cart assets

	// Keeps allowed assets to buy. Coffee / Deco Aids / Music are not in this list
	private IList<CustomerHeldProduct> _varAssetsToBuy;

	/// <summary>
	/// Lazily recreated, so after Despawn sets it to null the next access gives an empty cart.
	/// </summary>
	private IList<CustomerHeldProduct> _assetsToBuy {
		get {
			if (_varAssetsToBuy == null) {
				_varAssetsToBuy = new List<CustomerHeldProduct>();
			}
			return _varAssetsToBuy;
		}
		set { _varAssetsToBuy = value; }
	}

	#endregion

	#region Customer Behaviours

	/// <summary>
	/// Furniture whose view cannot be found is skipped rather than counted as in range.
	/// </summary>
	private bool HasInterestingFurnitureWithinRange(Transform customer) {
		return _interestingFurnitures.Any(furniture => {
			var furnitureView = GetFurnitureView(furniture);
			if (!furnitureView) {
				return false;
			}
			return Vector3.Distance(customer.position, furnitureView.ContentView.position) <= CustomerAIModel.EXAMINE_DISTANCE;
		});
	}

	#endregion

	/// <summary>
	/// Set by ExitImmediately and cleared only by Despawn; while true, ShouldExit returns true.
	/// </summary>
	private bool _shouldExit;

	public override void ExitImmediately() {
		_shouldExit = true;
		_customerGizmoState.Exit();
	}

	public override void Spawn() {
		base.Spawn();

		// Unsubscribes nothing; Despawn must run before a respawn, or Add logs duplicates and
		// ignores them.
		_interestingFurnitures.AddRange(GetInterestingFurnitures(_furnituresInCurrentBoutique));
		_furnituresToVisit.AddRange(GetVisitFurnitures(_furnituresInCurrentBoutique));
	}

	/// <summary>
	/// Clear on each set also unsubscribes every furniture from the change event.
	/// </summary>
	public override void Despawn() {
		base.Despawn();

		_shouldExit = false;
		_interestingFurnitures.Clear();
		_furnituresToVisit.Clear();
		_assetsToBuy = null;
		_targetFurnitureToVisit = null;
		_carriedProduct = null;

		_customerGizmoState.Despawn();
	}

	/// <summary>
	/// Checks in fixed priority, for example nothing carried, both sets empty, two cart items and a
	/// queueable register gives PAY before EXAMINE or EXIT are considered.
	/// </summary>
	public Behaviour GetBehaviour(Transform customer) {
		if (NeedAssist) {
			return Behaviour.VISIT;
		}

		if (_carriedProduct != null && HasQueueableFurnitureType(UserDataService.GetTryingFurnitureTypeId(_carriedProduct.Product))) {
			return Behaviour.TRY;
		}

		// See if there is visit furniture we can go to pay
		if (_carriedProduct == null && _furnituresToVisit.Count == 0 && _interestingFurnitures.Count == 0 && _assetsToBuy.Count > 0 &&
		    HasQueueableFurnitureType((int) (FurnitureType.TypeIds.register))) {
			// No more interesting furnitures to visit, has assets to pay and has at least 1 register
			return Behaviour.PAY;
		}

		// See if there are furnitures within range that are interesting
		if (HasInterestingFurnitureWithinRange(customer)) {
			return Behaviour.EXAMINE;
		}

		// Reached only when nothing interesting is in range, so a customer with interesting
		// furniture never exits here.
		if (ShouldExit()) {
			return Behaviour.EXIT;
		}
		return Behaviour.VISIT;
	}

	public bool ShouldExit() {
		// Does not look at interesting furniture, since GetBehaviour checks that before calling
		// this.
		return _shouldExit || (_furnituresToVisit.Count == 0 && _assetsToBuy.Count == 0 && _carriedProduct == null);
	}

	#region Gizmo

	private CustomerGizmoState _varCustomerGizmoState;

	private CustomerGizmoState _customerGizmoState {
		get {
			if (_varCustomerGizmoState == null) {
				_varCustomerGizmoState = new CustomerGizmoState();
			}
			return _varCustomerGizmoState;
		}
	}

	public override string GetGizmoStateString() {
		return _customerGizmoState.GetGizmoString();
	}

	#endregion Gizmo

	#region Customer Action

	/// <summary>
	/// Records the chosen furniture for the debug gizmo even when none was found, in which case it
	/// shows an empty id.
	/// </summary>
	public FurnitureView FindNextFurnitureToVisit(Transform customer) {
		FurnitureView furnitureView = FindClosestFurniture(customer, _furnituresToVisit, out _targetFurnitureToVisit);
		_customerGizmoState.VisitFurniture(_targetFurnitureToVisit);
		return furnitureView;
	}

	public bool VisitFurniture() {
		// Assist flags, including the shared CharacterService one, are cleared before the checks,
		// so they reset even when the visit fails.
		WaitForAssist = false;
		RequestAssist = false;
		NeedAssist = false;
		GameController.Instance.CharacterService.HasAssist = false;
		// Fails if there is no target or the target was already removed, for example by its
		// furniture change event.
		if (_targetFurnitureToVisit == null || !_furnituresToVisit.Contains(_targetFurnitureToVisit)) {
			return false;
		}

		// They visited it, it's no longer worth visiting
		_furnituresToVisit.Remove(_targetFurnitureToVisit);
		return true;
	}

	/// <summary>
	/// OnTargetFurnitureChanged is passed to SetTargetFurniture as the handler for this new target.
	/// </summary>
	public FurnitureView FindClosestInterestingFurniture(Transform customer) {
		UserFurniture furniture;
		FurnitureView furnitureView = FindClosestFurniture(customer, _interestingFurnitures, out furniture);
		SetTargetFurniture(furniture, OnTargetFurnitureChanged);
		return furnitureView;
	}

	/// <summary>
	/// MarkTargetFurnitureUninteresting reads _targetFurniture, so it must run before
	/// ClearTargetFurniture.
	/// </summary>
	private void OnTargetFurnitureChanged() {
		VisitFurniture();
		MarkTargetFurnitureUninteresting();
		ClearCarriedAsset();
		ClearTargetFurniture();
		UpdateInterestingFurnitures();
	}

	public override IList<Transform> GetPotentialSpots(FurnitureView furnitureView) {
		var spots = new List<Transform>();
		if (furnitureView && furnitureView.Spots != null) {
			// Registers give one spot, the one with the smallest local z; spots at z 0.5 and -0.5
			// yield the -0.5 spot.
			if (furnitureView.FurnitureTypeId == FurnitureType.TypeIds.register) {
				// closest spot is usually the one farest from the wall. That is used to compensate the register model
				// and make customers sticks with the model (where their position is at the center of the model).
				// Apparently displaying model at the farest spot make them visually properly sticks with
				// the floor tile.
				float closestDistance = float.MaxValue;
				Transform closestSpot = null;
				foreach (var spot in furnitureView.Spots) {
					var zPos = spot.localPosition.z;
					if (zPos < closestDistance) {
						closestDistance = zPos;
						closestSpot = spot;
					}
				}
				spots.Add(closestSpot);
			} else {
				// Any other furniture offers all of its spots; a missing view or spot list gives
				// an empty list.
				spots.AddRange(furnitureView.Spots);
			}
		}
		return spots;
	}

	public bool IsTargetFurnitureEmpty() {
		// A null target gives false, not empty.
		return _targetFurniture != null && _targetFurniture.Quantity == 0;
	}

	public bool IsTargetFurnitureInteresting() {
		return _interestingFurnitures.Contains(_targetFurniture);
	}

	public void MarkTargetFurnitureUninteresting() {
		if (_targetFurniture == null) {
			return;
		}

		// Contains checks prevent the set's Remove from logging an error for absent furniture.
		if (_interestingFurnitures.Contains(_targetFurniture)) {
			_interestingFurnitures.Remove(_targetFurniture);
		}

		if (_furnituresToVisit.Contains(_targetFurniture)) {
			_furnituresToVisit.Remove(_targetFurniture);
		}
	}

	/// <summary>
	/// Pickup needs a target, a queueable trying furniture for its product, no copy of that product
	/// in the cart, and stock left.
	/// </summary>
	public bool ShouldPickUpInterestingAsset() {
		if (_targetFurniture == null) {
			return false;
		}

		if (!HasQueueableFurnitureType(UserDataService.GetTryingFurnitureTypeId(_targetFurniture.Product))) {
			return false;
		}

		// If assets already has the product, ignore
		if (_assetsToBuy.Any(x => x.Product == _targetFurniture.Product)) {
			return false;
		}

		// furniture is empty, ignore
		if (_targetFurniture.Quantity == 0) {
			return false;
		}

		return true;
	}

	public void PickUpInterestingAsset() {
		// Expects a target, so call this only after ShouldPickUpInterestingAsset returns true;
		// TakenFrom lets payment reduce that shelf's stock.
		_carriedProduct = new CustomerHeldProduct(_targetFurniture.Product, _targetFurniture);
		ClearTargetFurniture();
	}

	public FurnitureView FindTryingFurniture() {
		if (_carriedProduct == null) {
			// Throws when nothing is carried, since the trying furniture type comes from the
			// carried product.
			throw new CharacterAIException("FindRandomTryingFurniture", "Cannot find trying furniture if not carrying any asset.");
		}

		int tryingFurnitureTypeId = UserDataService.GetTryingFurnitureTypeId(_carriedProduct.Product);
		// Among available furniture of that type, the one with the shortest queue becomes the
		// target.
		SetTargetFurniture(GetAvailableFurnitureWithShortestQueue(tryingFurnitureTypeId), OnTargetFurnitureChanged);
		return GetFurnitureView(_targetFurniture);
	}

	public FurnitureView FindRandomCashRegister() {
		SetTargetFurniture(GetRandomAvailableFurniture((int) (FurnitureType.TypeIds.register)), OnTargetFurnitureChanged);
		return GetFurnitureView(_targetFurniture);
	}

	public Product GetCarriedProduct() {
		if (_carriedProduct == null) {
			EvdaFenDebugTrace.TaggedError("ai", "_carriedAsset is null. Cannot get carried product.");
			return null;
		}
		return _carriedProduct.Product;
	}

	/// <summary>
	/// Always returns true; with nothing carried it logs, prunes interesting furniture and returns.
	/// </summary>
	public bool TryOnCarriedAsset() {
		if (_carriedProduct == null) {
			EvdaFenDebugTrace.TaggedError("ai", "Attempting to try on an asset without first picking one up.  Examine some furnitures first.");
			UpdateInterestingFurnitures();
			return true;
		}

		// Someone visits the boutique and plays with all sparkly dresses, but only wants to buy one? Possible
		bool buy = UnityEngine.Random.value < BUY_CHANCE;

		// The product reaches the cart only when a register is queueable and the roll succeeds;
		// either way it is then dropped.
		if (HasQueueableFurnitureType((int) FurnitureType.TypeIds.register)) {
			if (buy) {
				_assetsToBuy.Add(_carriedProduct);
			}
		}

		ClearCarriedAsset();
		UpdateInterestingFurnitures();
		return true;
	}

	public void PayForAssets() {
		int totalEarnCoins = 0;
		foreach (CustomerHeldProduct asset in _assetsToBuy) {
			totalEarnCoins += asset.Product.SellPricePerPiece;

			// If the items were taken from shelf, reduce it
			if (asset.TakenFrom != null && asset.TakenFrom.Product == asset.Product) {
				// Also reduce a product to the furniture it took from.
				GameController.Instance.FurnitureService.ReduceProduct(asset.TakenFrom, 1);
			}
		}

		// clear assets to buy first
		_assetsToBuy.Clear();
		// Both collections are cleared before EarnCoin, because listeners triggered by EarnCoin
		// may read this state.
		_interestingFurnitures.Clear();

		// Import: Do this after everything is cleared as event listeners could be triggered
		GameController.Instance.UserDataService.EarnCoin(totalEarnCoins, TransactionPlace.CUSTOMER_DIRECT_PAY);

		// Tips calculation
		int tipEarned = 0;
		if (GameController.Instance.UserDataService.TipsBoosterRemainTime > 0) {
			// The tip is truncated, with a minimum of 1 while the booster runs: 30 coins at 0.1
			// gives 3, and 5 coins at 0.1 gives 0, raised to 1.
			tipEarned = (int) (totalEarnCoins * GameController.Instance.GetTipBoostPercenatage());
			if (tipEarned <= 0) {
				tipEarned = 1;
			}
			GameController.Instance.UserDataService.EarnCoin(tipEarned, TransactionPlace.CUSTOMER_TIPS);
		}

		// Coins and tips are already earned here, so a missing register only skips the staff task,
		// sound, statistics and animations.
		if (_targetFurniture == null) {
			EvdaFenDebugTrace.TaggedError("ai", "Target register not found while paying for assets.");
			return;
		}

		var staffTask = StaffTask.Create(HandleActionType.ReceiveMoney, _targetFurniture.UserFurnitureId, 0);
		GameController.Instance.CharacterService.RequestStaffTask(staffTask);
		GameController.Instance.SoundService.PlaySoundEffect("CollectMoney");

		Mvx.Resolve<StatisticsService>()
			.LogTransaction(StatisticsService.TransactionType.coins_in,
				StatisticsService.TransactionSubType.ai_buy, StatisticsService.TransactionSubSubType.none, totalEarnCoins);

		OmgGoogleAnalyticsService.Instance.CacheAIBuyRevenue(totalEarnCoins);
		if (tipEarned > 0) {
			OmgGoogleAnalyticsService.Instance.CacheAIBuyTipsRevenue(tipEarned);
		}

		// The coin and tip animations need the register's view; without it they are skipped after
		// logging.
		var targetFurnitureView = GetFurnitureView(_targetFurniture);

		if (!targetFurnitureView) {
			EvdaFenDebugTrace.TaggedError("ai", "Target register furnitureView not found while paying for assets.");
			return;
		}

		targetFurnitureView.FurnitureActionPopover.ShowCoinsAnimation(totalEarnCoins);

		if (tipEarned > 0) {
			targetFurnitureView.FurnitureActionPopover.ShowTipsAnimation(tipEarned);
		}
	}

	public override void StopCurrentTask() {
		// Drops the carried product and target, then prunes interesting furniture to the current
		// stock.
		ClearCarriedAsset(true);
		ClearTargetFurniture();
		UpdateInterestingFurnitures();
	}

	public bool ShouldContinueToVisit(Transform customer) {
		// Keep visiting only while nothing interesting is in range and visit furniture remains.
		return !HasInterestingFurnitureWithinRange(customer) && _furnituresToVisit.Count > 0;
	}

	public void ClearCarriedAsset(bool returnProductToRack = false) {
		_carriedProduct = null;
	}

	public void EmptyShoppingCart() {
		_assetsToBuy.Clear();
	}

	/// <summary>
	/// Reset to false on each register request and set to true by that staff task's success action.
	/// </summary>
	public bool HasBeenServedAtRegister { get; private set; }

	public void RequestStaffAtTargetRegister() {
		if (_targetFurniture == null) {
			EvdaFenDebugTrace.TaggedError("ai", "_targetFurniture is null. Player probably removed it.");
			return;
		}

		HasBeenServedAtRegister = false;
		// Throws for a target that is not a register, after the null check above.
		_validateTargetFurnitureAsRegister("RequestStaffAtTargetRegister");
		var staffTask = StaffTask.Create(HandleActionType.WorkRegister, _targetFurniture.UserFurnitureId, 0)
			.AddSuccessAction(() => { HasBeenServedAtRegister = true; });

		GameController.Instance.CharacterService.RequestStaffTask(staffTask);
	}

	/// <summary>
	/// Expects a non-null target and throws with the caller's name on a type mismatch.
	/// </summary>
	protected void _validateTargetFurnitureAsRegister(string caller) {
		if (_targetFurniture.Furniture.FurnitureTypeId != (int) (FurnitureType.TypeIds.register)) {
			throw new CharacterAIException(caller, "Cannot stop working target furniture that is not a register.");
		}
	}

	public override int GetQueuePriority() {
		return 0; // Normal priority
	}

	public Product GetTargetProduct() {
		if (_targetFurniture == null) {
			EvdaFenDebugTrace.TaggedError("ai", "_targetFurniture is null. Cannot get target product.");
			return null;
		}
		Product product = _targetFurniture.Product;
		return product;
	}

	/// <summary>
	/// Looks up the item for the target's product and returns its SolvavoFileName, or null with no
	/// target.
	/// </summary>
	public string GetTargetProductSolvavoFileName() {
		if (_targetFurniture == null) {
			EvdaFenDebugTrace.TaggedError("ai", "_targetFurniture is null. Cannot get target product solvavo file name.");
			return null;
		}
		Product product = _targetFurniture.Product;
		Item item = UserDataService.GetItem(product.ItemId);
		return item.SolvavoFileName;
	}

	public ProductBehaviour GetProductBehaviour(Product product) {
		ProductBehaviour behaviour = UserDataService.GetProductBehaviour(product);
		return behaviour;
	}

	#endregion
}
