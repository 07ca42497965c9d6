/*
 * Defines the two dressup strategies the view model switches between, one dressing a staff
 * character's preview copy on a dialog camera and one dressing a mannequin furniture piece, behind
 * a shared abstract base. Item changes alter only the preview until SaveCurrentWornItems or
 * SaveDressup writes the equipped set to UserDataService, unless saveInstantly writes it at once.
 * The character manager rebuilds lists, poses and animations from what UserDataService has
 * persisted, while the mannequin manager keeps its own CurrentlyWornItems list that
 * FurnitureService hands back after each change. CurrentlyWornItem wraps a plain Item so it can be
 * shown and handled like any other dressup object.
 */
using DG.Tweening;
using EvdaFen.Solvavo;
using SellaZo.Models.DB;
using SellaZo.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public partial class DressupViewModel : BaseViewModel, IDressupViewModel {
	/// <summary>
	/// Returning x compiles only because DailySpecialElementViewModel converts to
	/// DressupElementViewModel, either through inheritance or an implicit conversion.
	/// </summary>
	static DressupElementViewModel DressupEVM(DailySpecialElementViewModel x) { return x; }

	#region Protected classes

	/// <summary>
	/// Common contract both managers implement, so the view model can call Equip, Unequip, save,
	/// pose and rotation methods without knowing whether a character or a mannequin is being
	/// dressed.
	/// </summary>
	protected abstract class DressupManager {
		protected UserDataService UserDataService;

		public DressupCameraImpl DressupCameraImpl { get; protected set; }

		public DressupViewModel DressupViewModel { get; protected set; }
		public List<IDressupObject> CurrentlyEquippedItems { get; protected set; }

		/// <summary>
		/// Undo history: the lists start empty and the level starts at 0 in the constructor.
		/// </summary>
		public List<List<IDressupObject>> PreviousWornList { get; set; }
		public List<bool> RemovePrevious { get; set; }

		public int currentUndoLevel { get; set; }

		/// <summary>
		/// Set by UpdateQuestStatus and handed back by SaveDressup, so SaveDressup reports the
		/// quest result only as of the last UpdateQuestStatus call.
		/// </summary>
		public bool PendingQuestComplete { get; protected set; }

		public DressupManager(UserDataService userDataService,
							  DressupViewModel dressupViewModel) {
			UserDataService = userDataService;
			CurrentlyEquippedItems = new List<IDressupObject>();
			PreviousWornList = new List<List<IDressupObject>>();
			RemovePrevious = new List<bool>();
			currentUndoLevel = 0;
			PendingQuestComplete = false;
			DressupViewModel = dressupViewModel;
		}

		public abstract List<IDressupObject> GetCurrentWornList(bool includeDefault = false);

		/// <summary>
		/// Default gives CosmeticPart.None; the mannequin manager keeps this, and only the
		/// character manager resolves a real part.
		/// </summary>
		public virtual CosmeticPart GetCosmeticsPart(IDressupObject dressupObject) {
			return CosmeticPart.None;
		}

		public abstract void Equip(IDressupObject dressupObject, bool saveInstantly = false);
		public abstract void Unequip(IDressupObject dressupObject, bool reSaveSelectedItems = false);
		public abstract bool SaveDressup();
		public abstract void SaveCurrentWornItems();

		public abstract bool IsWearing(IDressupObject dressupObject);
		public abstract bool IsWearing(Item item, UnlockTypeEnum unlockType, int unlockId);

		public abstract void OnClose();
		public abstract void UpdateDressupCamera(int categoryId);

		public abstract void ReloadEquippedItems(bool RefreshMaterials = true);
		public abstract bool UpdateQuestStatus();

		public abstract void PlayPose(int bodyAnimationAssetId, int faceAnimationAssetId);
		public abstract void ResetPose();
        public abstract void DoAction(int bodyAnimationAssetId);
        public abstract void rotateCharacter(int angle);
        public abstract void rotateCharacterBySwipe(float disance, float sizeX);
        public abstract void lerpRotateCharacter(float distance, float sizeX);
        public abstract void ResetCharacterRotation();
	}

	/// <summary>
	/// Dresses a separate DialogCharacter obtained from the camera, not the in-world character; the
	/// in-world staff only picks up the new outfit when SaveDressup syncs it.
	/// </summary>
	protected class CharacterDressupManager : DressupManager {
		public OmgCharacter Character { get; protected set; }
		public DialogCharacter DressupCharacter { get; protected set; }
		private Quaternion startRotation;

		public CharacterDressupManager(UserDataService userDataService,
									   OmgCharacter omgCharacter,
									   DressupViewModel dressupViewModel,
                                       bool resetPose = true)
				: base(userDataService, dressupViewModel) {
			Character = omgCharacter;
			DressupCameraImpl = new OthoCameraImpl(Character.CharacterId);
			DressupCharacter = DressupCameraImpl.GetDialogCharacter();
			// Captured before any swipe or tween, so ResetCharacterRotation can return to this
			// exact orientation.
			startRotation = DressupCharacter.CharacterComponent.transform.localRotation;
            // With resetPose, the preview starts out playing the user's saved pose and expression,
            // or idle when none is saved.
            if (resetPose) {
                ResetPose();
            }
		}

		/// <summary>
		/// Reads the persisted worn list, not the preview, so unsaved equips are absent. Ids that
		/// resolve to no item are skipped, and default items are dropped unless includeDefault is
		/// true.
		/// </summary>
		public override List<IDressupObject> GetCurrentWornList(bool includeDefault = false) {
			var allContests = GameController.Instance.ContestService.AllFinishContestList;

			var result = new List<IDressupObject>();
			var wornItems = UserDataService.GetUserCharacterWornItemList(UserDataService.GetUserCharacterByCharacterId(Character.CharacterId))
											.ToList();
			List<Item> defaultItems = new List<Item>();
			if (!includeDefault) {
				defaultItems = UserDataService.CharacterItemList[Character.CharacterId].ToList();
			}

            foreach (var wornItem in wornItems) {
				var item = UserDataService.GetItem(wornItem.ItemId);
				if (item == null) { continue; }
                if (defaultItems.Contains(item)) { continue; }

                // An award item is listed as a ContestRewardItem for the first finished contest
                // whose great reward is this item; if no contest matches, the item is left out
                // altogether.
                if (item.IsAwardItem) {
                    foreach (var contest in allContests) {
                        if (contest.RewardGreatType == "item" && contest.RewardGreatValue == item.ItemId) {
                            result.Add(new ContestRewardItem(contest.ContestId, item.ItemId, contest.RewardItemName, true));
                            break;
                        }
                    }

                }
                else {
                    result.Add(new CurrentlyWornItem() { Item = item });
                }
            }

			return result;
		}
		/// <summary>
		/// Same filtering as GetCurrentWornList but returns raw Items and keeps award items as they
		/// are, which is what the equipment controller calls need.
		/// </summary>
		public List<Item> GetCurrentWornItemList(bool includeDefault = false) {
			var result = new List<Item>();
			var wornItems = UserDataService.GetUserCharacterWornItemList(UserDataService.GetUserCharacterByCharacterId(Character.CharacterId)).ToList();
			List<Item> defaultItems = new List<Item>();
			if (!includeDefault) {
				defaultItems = UserDataService.CharacterItemList[Character.CharacterId].ToList();
			}

			foreach (var wornItem in wornItems) {
				var item = UserDataService.GetItem(wornItem.ItemId);
				if (item == null) { continue; }
				if (defaultItems.Contains(item)) { continue; }
				result.Add(item);
			}

			return result;
		}

		/// <summary>
		/// Returns None when the id resolves to no item; otherwise the preview's equipment
		/// controller decides the part.
		/// </summary>
		public override CosmeticPart GetCosmeticsPart(IDressupObject dressupObject) {
			CosmeticPart part = CosmeticPart.None;
			var item = UserDataService.GetItem(dressupObject.GetItemId());
			if (item != null) {
				part = DressupCharacter.EquipmentController.GetCosmeticPart(item);
			}
			return part;
		}

		public override void Equip(IDressupObject dressupObject, bool saveInstantly = false) {

			// Only staff characters can be dressed; for anyone else this is a no-op, which also
			// keeps the StaffCharacter casts below from yielding null.
			if (!Character.IsStaff()) { return; }

			var userChar = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);

			// Pose keeps the saved expression's face animation; an id of 0 makes PlayPose fall
			// back to idle.
			if (dressupObject.UnlockType == UnlockTypeEnum.Pose) {
				var pose = UserDataService.GetPose(dressupObject.UnlockId);
				if (pose == null) {
					Debug.LogError("Pose Id: " + dressupObject.UnlockId + " is null, ignore ...");
					return;
				}

				var equippedExpression = UserDataService.GetUserCharacterEquippedExpression(userChar);
				PlayPose(pose.BodyAnimationAssetId, equippedExpression != null ? equippedExpression.FaceAnimationAssetId : 0);
                // Json items are reloaded from the saved worn list so they follow the new body
                // animation.
                DressupCharacter.EquipmentController.ReloadJsonItems(DressupCharacter.SyncItems(GetCurrentWornItemList(true), false), false);
                DressupCharacter.EquipmentController.PlayAssetAnimations(GetCurrentWornItemList(true));
				// The pose is persisted only when saveInstantly; otherwise it plays on the preview
				// alone.
				if (saveInstantly) {
					UserDataService.SaveUserCharacterPose(userChar, pose);
				}
			}
			else if (dressupObject.UnlockType == UnlockTypeEnum.Expression) {
				var expr = UserDataService.GetExpression(dressupObject.UnlockId);
				if (expr == null) {
					Debug.LogError("Expression Id: " + dressupObject.UnlockId + " is null, ignore ...");
					return;
				}

				var equippedPose = UserDataService.GetUserCharacterEquippedPose(userChar);
				// Mirror of the pose branch: the new face plays over the saved pose's body
				// animation, or idle body when none is saved.
				PlayPose(equippedPose != null ? equippedPose.BodyAnimationAssetId : 0, expr.FaceAnimationAssetId);

				if (saveInstantly) {
					UserDataService.SaveUserCharacterExpression(userChar, expr);
				}
			}
			else {
				// Any previewed pose is dropped before an item change, returning to the saved pose
				// and expression.
				ResetPose();

				var item = UserDataService.GetItem(dressupObject.GetItemId());
				if (item == null) { return; }

				var staff = Character as StaffCharacter;
				// The staff's default items are passed so the checked equip can take them into
				// account; the returned part drives the refresh below.
				var part = DressupCharacter.EquipmentController.EquipItemChecked(item, staff.DefaultItems, false);
				DressupCharacter.EquipmentController.AdjustHeelHeight();

				// save instantly for preview at ZallaZa side or Community side
				if (saveInstantly) {
					// Saving happens before the final PlayAssetAnimations, which reads the saved
					// worn list, so an instantly saved item's animations play right away.
					SaveCurrentWornItems();
				}

				// Json items need a reload of their part; other assets just refresh materials, and
				// nothing is refreshed when the part is None.
				if (item.AssetType == "json") {
					DressupCharacter.EquipmentController.ReloadJsonItems(part, true);
				}
				else if (part != CosmeticPart.None) {
					DressupCharacter.EquipmentController.RefreshMaterials(part);
				}
			}
			DressupCharacter.EquipmentController.PlayAssetAnimations(GetCurrentWornItemList(true));
		}

		/// <summary>
		/// Unlike Equip, removing a pose or expression is written to user data immediately whatever
		/// saveInstantly says.
		/// </summary>
		public override void Unequip(IDressupObject dressupObject, bool saveInstantly = false) {

			if (!Character.IsStaff()) { return; }

			if (dressupObject.UnlockType == UnlockTypeEnum.Pose) {
				var pose = UserDataService.GetPose(dressupObject.UnlockId);
				if (pose == null) { return; }

				var userChar = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
				UserDataService.RemoveCharacterPose(userChar);

				var equippedExpression = UserDataService.GetUserCharacterEquippedExpression(userChar);
				// Body drops to idle (0) while the saved expression's face keeps playing.
				PlayPose(0, equippedExpression != null ? equippedExpression.FaceAnimationAssetId : 0);
			}
			else if (dressupObject.UnlockType == UnlockTypeEnum.Expression) {

				var expr = UserDataService.GetExpression(dressupObject.UnlockId);
				if (expr == null) { return; }

				var userChar = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
				UserDataService.RemoveCharacterExpression(userChar);


				var equippedPose = UserDataService.GetUserCharacterEquippedPose(userChar);
				// Face drops to idle (0) while the saved pose's body keeps playing.
				PlayPose(equippedPose != null ? equippedPose.BodyAnimationAssetId : 0, 0);
			}
			else {
				var item = UserDataService.GetItem(dressupObject.GetItemId());
				if (item == null) { return; }

				var staff = Character as StaffCharacter;

				// Here the item is removed before ResetPose, whereas Equip resets the pose first.
				var part = DressupCharacter.EquipmentController.UnequipItemChecked(item, staff.DefaultItems, false);
				ResetPose();
				DressupCharacter.EquipmentController.AdjustHeelHeight();

				if (item.AssetType == "json") {
					DressupCharacter.EquipmentController.ReloadJsonItems(part, true);
				}
				else if (part != CosmeticPart.None) {
					DressupCharacter.EquipmentController.RefreshMaterials(part);
				}

				// save instantly for preview at ZallaZa side or Community side
				if (saveInstantly) {
					SaveCurrentWornItems();
				}
			}

			// Runs for every branch, replaying asset animations from the saved worn list including
			// default items.
			DressupCharacter.EquipmentController.PlayAssetAnimations(GetCurrentWornItemList(true));

		}

		/// <summary>
		/// Counts the dressup in the stats (a total plus either the You or the other-staff
		/// counter), saves the preview's equipped items, then pushes them onto the in-world staff
		/// so it matches the preview. Returns false without saving for a null or non-staff
		/// character.
		/// </summary>
		public override bool SaveDressup() {
			if (Character != null && Character.IsStaff()) {

				++UserDataService.UserStatLogger.TotalStaffDressup;

				if (Character.IsYou()) {
					++UserDataService.UserStatLogger.TotalYoufDressup;
				}
				else {
					++UserDataService.UserStatLogger.TotalOtherStaffDressup;
				}

				SaveCurrentWornItems();

				var staff = Character as StaffCharacter;

				// Syncing the live character must come after saving; it takes its items from the
				// preview controller, not from user data.
				staff.EquipmentController.ReloadJsonItems(staff.SyncItems(DressupCharacter.EquipmentController.GetEquippedItems(), false), true);

				return PendingQuestComplete;
			}

			return false;
		}
		/// <summary>
		/// Writes the preview's full equipped list to the staff's user character record.
		/// </summary>
		public override void SaveCurrentWornItems() {
			var staff = Character as StaffCharacter;
			UserDataService.SaveUserCharacterWornItems(staff.UserCharacter, DressupCharacter.EquipmentController.GetEquippedItems());
		}

		/// <summary>
		/// Pose and expression are judged by id alone, so no item lookup is made for them.
		/// </summary>
		public override bool IsWearing(IDressupObject dressupObject) {

			if (dressupObject.UnlockType == UnlockTypeEnum.Pose || dressupObject.UnlockType == UnlockTypeEnum.Expression) {
				return IsWearing(null, dressupObject.UnlockType, dressupObject.UnlockId);
			}

			var item = UserDataService.GetItem(dressupObject.GetItemId());
			return IsWearing(item, dressupObject.UnlockType, dressupObject.UnlockId);

		}
		/// <summary>
		/// Every check compares against persisted data, so an item equipped on the preview but not
		/// yet saved reports false. A null character, no saved pose or expression, or a null item
		/// also give false.
		/// </summary>
		public override bool IsWearing(Item item, UnlockTypeEnum unlockType, int unlockId) {
			if (Character == null) { return false; }

			if (unlockType == UnlockTypeEnum.Pose) {
				var poseId = unlockId;
				var userChar = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
				var equippedPose = UserDataService.GetUserCharacterEquippedPose(userChar);
				if (equippedPose == null) { return false; }
				return equippedPose.PoseId == poseId;
			}
			else if (unlockType == UnlockTypeEnum.Expression) {
				var expressionId = unlockId;
				var userChar = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
				var equippedExpression = UserDataService.GetUserCharacterEquippedExpression(userChar);
				if (equippedExpression == null) { return false; }
				return equippedExpression.ExpressionId == expressionId;
			}

			var userChar1 = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);

			if (item == null) { return false; }
			return UserDataService.GetUserCharacterWornItemList(userChar1).Count(x => x.ItemId == item.ItemId) > 0;
		}
		public override void OnClose() {
			DressupCameraImpl.OnClose();
		}
		public override void UpdateDressupCamera(int categoryId) {

			// Listed categories sit around the head and upper body and zoom the camera to the
			// face; any other id, including unknown ones, resets the zoom.
			switch (categoryId) {
				// 14 = FACE
				case 14:
				// 15 = EYE
				case 15:
				// 16 = HAIR
				case 16:
				// 17 = HAIR ACC
				case 17:
				// 18 = MAKEUP
				case 18:
				// 21 = HEAD DOWN
				case 21:
				// 22 = HEAD WEAR
				case 22:
				// 24 = GLASSES
				case 24:
				// 25 = GLASSES CHAIN
				case 25:
				// 35 = EAR LEFT
				case 35:
				// 37 = EARRINGS
				case 37:
				// 38 = NECKLACE
				case 38:
				// 39 = NECKWEAR
				case 39:
				// 40 = BADGE LEFT
				case 40:
				// 41 = BADGE RIGHT
				case 41:
				// 42 = BACKPACK
				case 42:
				// 43 = LOWER HAIR ACCESSORY
				case 43:
				// 44 = CALL ME
				case 44:
				// 74 = REACH OUT
				case 74:
					DressupViewModel.ZoomToFace();
					break;
				default:
					DressupViewModel.ResetZoom();
					break;
			}
		}

		/// <summary>
		/// Discards unsaved preview changes by rebuilding the preview from the saved list, defaults
		/// included, then replaying its animations.
		/// </summary>
		public override void ReloadEquippedItems(bool RefreshMaterials = true) {
			ResetPose();
			DressupCharacter.EquipmentController.ReloadJsonItems(DressupCharacter.SyncItems(GetCurrentWornItemList(true), false), RefreshMaterials);
			DressupCharacter.EquipmentController.PlayAssetAnimations(GetCurrentWornItemList(true));
		}
		public override bool UpdateQuestStatus() {
			var staff = Character as StaffCharacter;
			// Only newly added items count: those on the preview that the live character is not
			// wearing and that are not defaults. For example, live wears A and B, preview has A, C
			// and D, D is a default, so only C is passed on.
			var items = DressupCharacter.EquipmentController.GetEquippedItems().Except(Character.EquipmentController.GetEquippedItems()).Except(staff.DefaultItems);
			GameController.Instance.QuestService.UpdateDressUp(DressupCharacter, items);
			PendingQuestComplete = GameController.Instance.QuestService.HaveFinishedQuest;
			return PendingQuestComplete;
		}

		/// <summary>
		/// An id of 0 means none and is replaced by the idle face or idle body, so
		/// PlayIdleAnimation always gets two real animation paths.
		/// </summary>
		public override void PlayPose(int bodyAnimationAssetId, int faceAnimationAssetId) {
			if (faceAnimationAssetId == 0) {
				faceAnimationAssetId = DressupIdleFaceAnimationAssetId;
			}
			if (bodyAnimationAssetId == 0) {
				bodyAnimationAssetId = DialogCharacter.IdleBodyAnimationAssetId;
			}

			DressupCharacter.PlayIdleAnimation(AssetSolvavoService.GetAnimationPath(faceAnimationAssetId), AssetSolvavoService.GetAnimationPath(bodyAnimationAssetId));
		}
		/// <summary>
		/// Replays the saved pose and expression, using idle for whichever is missing.
		/// </summary>
		public override void ResetPose() {
			var userChar = UserDataService.GetUserCharacterByCharacterId(Character.CharacterId);
			var equippedPose = UserDataService.GetUserCharacterEquippedPose(userChar);
			var equippedExpression = UserDataService.GetUserCharacterEquippedExpression(userChar);
			PlayPose(
					equippedPose != null ? equippedPose.BodyAnimationAssetId : 0,
					equippedExpression != null ? equippedExpression.FaceAnimationAssetId : 0
			);
		}
        public override void DoAction(int bodyAnimationAssetId) {
            // The action always pairs the body animation with the idle face, ignoring any saved
            // expression.
            DressupCharacter.DoAction(AssetSolvavoService.GetAnimationPath(DressupIdleFaceAnimationAssetId), AssetSolvavoService.GetAnimationPath(bodyAnimationAssetId));
        }
        public override void rotateCharacter(int angle) {
            // Relative turn about the Y axis by angle degrees, added on top of the current
            // rotation.
            DressupCharacter.CharacterComponent.transform.Rotate(0, angle, 0);
		}
        public override void ResetCharacterRotation() {
            // Puts the model back to the rotation it had when the manager was created.
            DressupCharacter.CharacterComponent.transform.localRotation = startRotation;
        }

        public override void lerpRotateCharacter(float deltaY, float sizeX) {
            Transform characterTransform = DressupCharacter.CharacterComponent.transform;
            // A drag the full width sizeX adds 720 degrees over one second; deltaY 100 with sizeX
            // 400 targets current Y plus 180. FastBeyond360 lets the tween spin through full turns
            // instead of taking the shortest path, and the tween is kept on the view model's
            // rotateTween.
            DressupViewModel.rotateTween = ShortcutExtensions.DORotate(characterTransform, new Vector3(0f, deltaY/sizeX*720+characterTransform.rotation.eulerAngles.y, 0), 1, RotateMode.FastBeyond360);
            ShortcutExtensions.DOPlay(characterTransform);
        }

        public override void rotateCharacterBySwipe(float delta, float sizeX) {
            // A swipe the full width turns the model 180 degrees, against the swipe direction:
            // delta 100 with sizeX 400 turns it by -45 degrees.
            DressupCharacter.CharacterComponent.transform.Rotate(0, -delta/sizeX*180, 0);
        }
	}

	/// <summary>
	/// Mannequins have no poses, expressions, rotation or camera zoom, so those calls do nothing
	/// here and only items are handled.
	/// </summary>
	protected class MannequinDressupManager : DressupManager {
		public OmgFurniture OmgFurniture { get; protected set; }
		public IList<Item> CurrentlyWornItems { get; protected set; }

		public MannequinDressupManager(UserDataService userDataService,
									   OmgFurniture omgFurniture,
									   DressupViewModel dressupViewModel) : base(userDataService, dressupViewModel) {
			OmgFurniture = omgFurniture;
			CurrentlyWornItems = new List<Item>();

			// Starts from the saved worn list, skipping ids that resolve to no item.
			var savedWornItems = UserDataService.GetUserMannequinWornItemList(OmgFurniture.UserFurniture.UserFurnitureId).ToList();

			foreach (var x in savedWornItems) {
				var item = UserDataService.GetItem(x.ItemId);
				if (item == null) { continue; }
				CurrentlyWornItems.Add(item);
			}

			// Paired with TurnOffDialogCamera in OnClose.
			GameController.Instance.TurnOnDialogCamera();
		}

		/// <summary>
		/// Reads the in-memory list, so unsaved changes are included; includeDefault has no effect
		/// here.
		/// </summary>
		public override List<IDressupObject> GetCurrentWornList(bool includeDefault = false) {
			var allContests = GameController.Instance.ContestService.AllFinishContestList;

			var result = new List<IDressupObject>();
			var wornItems = CurrentlyWornItems;
			
			foreach (var item in wornItems) {
				// Unlike the character manager there is no break, so one entry is added for each
				// contest whose great reward is this item, and none when no contest matches.
				if (item.IsAwardItem) {
					foreach (var contest in allContests) {
						if (contest.RewardGreatType == "item" && contest.RewardGreatValue == item.ItemId) {
							var model = new ContestRewardItem(contest.ContestId, item.ItemId, contest.RewardItemName, true);
							result.Add(model);
						}
					}
				}
				else {
					result.Add(new CurrentlyWornItem() { Item = item });
				}
			}

			return result;
		}

		public override void Equip(IDressupObject dressupObject, bool saveInstantly = false) {
			if (dressupObject.UnlockType == UnlockTypeEnum.Pose || dressupObject.UnlockType == UnlockTypeEnum.Expression) {
				return;
			}

			var item = UserDataService.GetItem(dressupObject.GetItemId());
			if (item == null) { return; }

			// FurnitureService returns the mannequin's whole new worn list, which replaces the
			// local one rather than being merged.
			CurrentlyWornItems = GameController.Instance.FurnitureService.EquipMannequinItem(OmgFurniture, item).ToList();

			if (saveInstantly) {
				SaveCurrentWornItems();
			}
			
		}
		public override void Unequip(IDressupObject dressupObject, bool saveInstantly = false) {
			if (dressupObject.UnlockType == UnlockTypeEnum.Pose || dressupObject.UnlockType == UnlockTypeEnum.Expression) {
				return;
			}

			var item = UserDataService.GetItem(dressupObject.GetItemId());
			if (item == null) { return; }
			CurrentlyWornItems = GameController.Instance.FurnitureService.UnequipMannequinItem(OmgFurniture, item).ToList();

			if (saveInstantly) {
				SaveCurrentWornItems();
			}
		}

		/// <summary>
		/// No quest or character checks here: the counter is bumped and the current list saved on
		/// every call.
		/// </summary>
		public override bool SaveDressup() {
			++UserDataService.UserStatLogger.TotalMannequinfDressup;
			SaveCurrentWornItems();
			return PendingQuestComplete;
		}
		public override void SaveCurrentWornItems() {
			UserDataService.SaveUserMannequinWornItems(OmgFurniture.UserFurniture, this.CurrentlyWornItems);
			
		}

		public override bool IsWearing(IDressupObject dressupObject) {

			if (dressupObject.UnlockType == UnlockTypeEnum.Pose || dressupObject.UnlockType == UnlockTypeEnum.Expression) {
				return false;
			}

			var item = UserDataService.GetItem(dressupObject.GetItemId());
			return IsWearing(item, dressupObject.UnlockType, dressupObject.UnlockId);
		}
		/// <summary>
		/// Checks the saved list, not CurrentlyWornItems, so unsaved equips report false.
		/// </summary>
		public override bool IsWearing(Item item, UnlockTypeEnum unlockType, int unlockId) {
			if (unlockType == UnlockTypeEnum.Pose || unlockType == UnlockTypeEnum.Expression) {
				return false;
			}
			if (item == null) { return false; }
			return UserDataService.GetUserMannequinWornItemList(OmgFurniture.UserFurniture.UserFurnitureId).Count(x => x.ItemId == item.ItemId) > 0;
		}

		public override void OnClose() {
			// Reverts the mannequin to its saved outfit before the camera is switched off, so
			// unsaved changes do not stay on the furniture.
			ReloadEquippedItems();
			GameController.Instance.TurnOffDialogCamera();
		}
		public override void UpdateDressupCamera(int categoryId) {
			
		}

		/// <summary>
		/// RefreshMaterials is ignored; the list is rebuilt from saved data, dropping unresolved
		/// ids, and the mannequin is synced to it.
		/// </summary>
		public override void ReloadEquippedItems(bool RefreshMaterials = true) {
			CurrentlyWornItems = UserDataService.GetUserMannequinWornItemList(OmgFurniture.UserFurniture.UserFurnitureId)
												.Select(x => UserDataService.GetItem(x.ItemId))
												.Where(y => y != null).ToList();
			GameController.Instance.FurnitureService.SyncMannequin(OmgFurniture, CurrentlyWornItems);
		}
		public override bool UpdateQuestStatus() {
			var furnitureView = GameController.Instance.FurnitureService.GetFurnitureView(OmgFurniture.UserFurniture.UserFurnitureId);
			// With no view for the furniture, false is returned and PendingQuestComplete is left
			// as it was.
			if (furnitureView == null) { return false; }
			GameController.Instance.QuestService.UpdateMannequin();
			PendingQuestComplete = GameController.Instance.QuestService.HaveFinishedQuest;
			return PendingQuestComplete;
		}

		public void PrepareSnapshot() {
		}
		public void RestoreAfterSnapshot() {
		}

		public override void PlayPose(int bodyAnimationAssetId, int faceAnimationAssetId) {
			//IGNORE
		}
		public override void ResetPose() {
			//IGNORE
		}
        public override void DoAction(int bodyAnimationAssetId) {
            //IGNORE
        }
        public override void rotateCharacter(int angle) {
            //IGNORE
        }
        public override void rotateCharacterBySwipe(float distance, float sizeX) {
            //IGNORE
        }
        public override void lerpRotateCharacter(float time, float sizeX) {
            //IGNORE
        }
        public override void ResetCharacterRotation() {
            //IGNORE
        }
	}

	#endregion

	#region Protected elements

    /// <summary>
    /// Adapts a plain Item to IDressupObject; its unlock type is NotSpecified, so the managers
    /// always take their item branch for it.
    /// </summary>
    public class CurrentlyWornItem : IDressupObject, IUnlockableElement {
		public CurrentlyWornItem() {

		}

		public int GetQuestEventId() { return 0; }
		public Item Item { get; set; }

		/// <summary>
		/// The flag caches a lookup that found nothing too, so a missing product is searched once;
		/// Item must be set before the first read.
		/// </summary>
		bool ProductSearched = false;
		Product _Product;
		public Product Product {
			get {
				if (!ProductSearched) {
					ProductSearched = true;
					this._Product = GameController.Instance.UserDataService.GetProductByItemId(this.Item.ItemId);
				}

				return _Product;
			}
		}

		bool YCSearched;
		YouCustomization _YouCustomization;
		public YouCustomization YouCustomization {
			get {
				if (!this.YCSearched) { 
					this.YCSearched = true;
					this._YouCustomization = GameController.Instance.UserDataService.GetYouCustomizationByItemId(this.Item.ItemId);
				}

				return this._YouCustomization;
			}
		}

		public int GetMinVipLevel() { return 0; }
		public int GetUnlockLevel() { return 0; }
		public int GetUnlockQuestId() { return 0; }

		public bool IsProduct() {
			return this.Product != null;
		}
		public int GetProductId() {
			return this.Product == null ? 0 : this.Product.ProductId;
		}
		/// <summary>
		/// Product name first, then customization name, then an empty string when neither exists.
		/// </summary>
		public string GetName() {
			return this.Product == null 
				? this.YouCustomization == null 
					? string.Empty 
					: this.YouCustomization.GetName() 
				: this.Product.GetName();
		}
		/// <summary>
		/// Gives 0 when no Item is set, which makes UserDataService.GetItem lookups in the managers
		/// treat it as absent only if no item has id 0.
		/// </summary>
		public int GetItemId() {
			return this.Item != null ? this.Item.ItemId : 0;
		}
		/// <summary>
		/// Unlike GetItemId, this reads Item directly, so Item must be set.
		/// </summary>
		public string GetThumbnail() {
			return Item.Thumbnail;
		}

        public UnlockTypeEnum UnlockType {
			get {
				return UnlockTypeEnum.NotSpecified;
			}
		}
		public int UnlockId {
			get {
				return 0;
			}
		}

        public bool RequiresPurchaseInDressup {
			get {
				return false;
			}
		}


		public int SortId {
			get {
				return 0;
			}
		}
		public bool IsHidden {
			get {
				return false;
			}
		}

		public bool IsShowingInfo { get; set; }

		#region implicit relays
		public int ColorTagId1 {
			get {
				// These relays read through Product, and give 0 when the item has no product.
				return this.Product == null ? 0 : ((IDressupObject)this.Product).ColorTagId1;
			}
		}
		public int ColorTagId2 {
			get {
				return this.Product == null ? 0 : ((IDressupObject)this.Product).ColorTagId2;
			}
		}
		public int ColorTagId3 {
			get {
				return this.Product == null ? 0 : ((IDressupObject)this.Product).ColorTagId3;
			}
		}

		public int FeatureTagId1 {
			get {
				return this.Product == null ? 0 : ((IDressupObject)this.Product).FeatureTagId1;
			}
		}
		public int FeatureTagId2 {
			get {
				return this.Product == null ? 0 : ((IDressupObject)this.Product).FeatureTagId2;
			}
		}
		public int FeatureTagId3 {
			get {
				return this.Product == null ? 0 : ((IDressupObject)this.Product).FeatureTagId3;
			}
		}
		public int FeatureTagId4 {
			get {
				return this.Product == null ? 0 : ((IDressupObject)this.Product).FeatureTagId4;
			}
		}
		public int FeatureTagId5 {
			get {
				return this.Product == null ? 0 : ((IDressupObject)this.Product).FeatureTagId5;
			}
		}
		public int FeatureTagId6 {
			get {
				return this.Product == null ? 0 : ((IDressupObject)this.Product).FeatureTagId6;
			}
		}
		#endregion
        
        public DateTime GetDailyLimitedDate() { return DateTime.MinValue; }
	}
	#endregion
}
