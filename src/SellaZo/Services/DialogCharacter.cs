/*
 * Builds a character for dialog scenes, dresses it, places it under the shared dialog camera and
 * plays its idle, action and prop animations. Each constructor loads the character record through
 * UserDataService and picks what it wears, either from that record or from a list of item ids. It
 * then calls Init, parents the body under the dialog camera, moves it to the Dialog layer and
 * applies a DialogPosition. Idle and action animations go through an AnimationController when the
 * body has one. Otherwise clips are fetched per animation layer from the asset service and added
 * to a legacy Animation component. The equip and unequip hooks keep each equipment root on the
 * same layer as the body.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Cirrious.CrossCore;
using SellaZo.Models.DB;
using EvdaFen.Solvavo;
using EvdaFen.WebService;
using EvdaFen.Imaging;
using UnityExtensions;
using Animation = UnityEngine.Animation;

namespace SellaZo.Services
{
	/// <summary>
	/// Both constructors fill _userDataService before anything else, since GetWearCloth reads it.
	/// Root setup, the layer change and SetPosition all use _characterComponent, so they run after
	/// Init.
	/// </summary>
	public class DialogCharacter : OmgCharacter
	{
		/// <summary>
		/// SetPosition has no branch for Center, so choosing it only records the value and leaves
		/// the transform and the camera as they were.
		/// </summary>
		public enum DialogPosition
		{
			Left,
			Right,
			Dressup,
			Profile,
			ShareOutfit,
			Center,
		};

		/// <summary>
		/// Written only by SetPosition and read through Position, so it holds the last position
		/// requested, including Center.
		/// </summary>
		private DialogPosition _position;
		private UserDataService _userDataService;

		public DialogCharacter(int cid, Func<CharacterComponent> spawnCharacter, AssetSolvavoService aes, UserDataService userDataService, DialogPosition p, EquipmentController.EquipmentQualityEnum equipmentQuality = EquipmentController.EquipmentQualityEnum.DIALOG)
		{
			_userDataService = userDataService;
			var cInfo = _userDataService.GetCharacter(cid);
			var wearClothList = GetWearCloth(cInfo);

			Init(CharacterType.Dialog, spawnCharacter, cInfo, aes, wearClothList, equipmentQuality);

			_setupRootPosition();
			_characterComponent.gameObject.SetLayerRecursively(LayerMask.NameToLayer(DialogLayer));
			SetPosition(p);
		}

		/// <summary>
		/// Each entry of clothList must be an item id in decimal text, because GetWearCloth parses
		/// it with int.Parse and a non-numeric entry throws FormatException.
		/// </summary>
		public DialogCharacter(int cid, List<string> clothList, Func<CharacterComponent> spawnCharacter, AssetSolvavoService aes, UserDataService userDataService, DialogPosition p, EquipmentController.EquipmentQualityEnum equipmentQuality = EquipmentController.EquipmentQualityEnum.DIALOG)
		{
			_userDataService = userDataService;
			var cInfo = _userDataService.GetCharacter(cid);
			var wearClothList = GetWearCloth(clothList);

			Init(CharacterType.Dialog, spawnCharacter, cInfo, aes, wearClothList, equipmentQuality);

			_setupRootPosition();
			_characterComponent.gameObject.SetLayerRecursively(LayerMask.NameToLayer(DialogLayer));
			SetPosition(p);
		}

		public DialogPosition Position
		{
			get
			{
				return _position;
			}
		}

		// Cloth
		public BundleDownloadProgress BundleDownloadProgress { get; set; }

		// Wear Equipment
		public void WearEquipment()
		{
		}

		/// <summary>
		/// Both names are resolved with LayerMask.NameToLayer on each use, which gives -1 if the
		/// project defines no layer by that name.
		/// </summary>
		const string DialogLayer = "Dialog";
		const string DefaultLayer = "Default";

		/// <summary>
		/// The local positions that SetPosition writes are relative to the dialog camera, because
		/// the body is parented to it here. Both rotations start from identity so that the
		/// per-position yaw is applied from a known base.
		/// </summary>
		protected virtual void _setupRootPosition()
		{
			_characterComponent.transform.parent = GameController.Instance.DialogCamera.transform;
			_characterComponent.transform.localRotation = Quaternion.identity;
			_characterComponent.Body.transform.localRotation = Quaternion.identity;
		}

		/// <summary>
		/// Each position also sets the shared dialog camera's depth and clip planes, so the latest
		/// call applies to every character under that camera. The near and far planes must contain
		/// the z offset; for example Left puts z 2.25 between 1.5 and 3.7.
		/// </summary>
		public virtual void SetPosition(DialogPosition p)
		{
			// Only ShareOutfit and Profile write localScale, so another position chosen afterwards
			// keeps the earlier scale; for example, Left after Profile stays at 0.7.
			_position = p;
			if (p == DialogPosition.Left)
			{
				GameController.Instance.DialogCamera.depth = 3.0f;
				GameController.Instance.DialogCamera.nearClipPlane = 1.5f;
				GameController.Instance.DialogCamera.farClipPlane = 3.7f;
				_characterComponent.transform.localPosition = new Vector3(-0.62f, -1.38f, 2.25f);
				_characterComponent.transform.localRotation = Quaternion.Euler(0.0f, -15.0f, 0.0f);
			}
			else if (p == DialogPosition.Right)
			{
				GameController.Instance.DialogCamera.depth = 3.0f;
				GameController.Instance.DialogCamera.nearClipPlane = 1.5f;
				GameController.Instance.DialogCamera.farClipPlane = 3.7f;
				_characterComponent.transform.localPosition = new Vector3(1.1f, -1.5f, 3.0f);
				_characterComponent.transform.localRotation = Quaternion.Euler(0.0f, 15.0f, 0.0f);
			}
			else if (p == DialogPosition.Dressup)
			{
				GameController.Instance.DialogCamera.depth = 2.0f;
				GameController.Instance.DialogCamera.nearClipPlane = 0.88f;
				GameController.Instance.DialogCamera.farClipPlane = 3.7f;
				_characterComponent.transform.localPosition = new Vector3(-1.0f, -0.94f, 3.3f);
				_characterComponent.transform.localRotation = Quaternion.Euler(0.0f, -10.0f, 0.0f);
			}
			else if (p == DialogPosition.ShareOutfit)
			{
				// ShareOutfit centres the body at x 0 and draws it at 0.8 scale, with the same
				// clip planes as Dressup and Profile.
				GameController.Instance.DialogCamera.depth = 4.0f;
				GameController.Instance.DialogCamera.nearClipPlane = 0.88f;
				GameController.Instance.DialogCamera.farClipPlane = 3.7f;
				_characterComponent.transform.localPosition = new Vector3(0.0f, -0.7f, 3.3f);
				_characterComponent.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
				_characterComponent.transform.localRotation = Quaternion.Euler(0.0f, -10.0f, 0.0f);
			}
			else if (p == DialogPosition.Profile)
			{
				GameController.Instance.DialogCamera.depth = 4.0f;
				GameController.Instance.DialogCamera.nearClipPlane = 0.88f;
				GameController.Instance.DialogCamera.farClipPlane = 3.7f;
				_characterComponent.transform.localPosition = new Vector3(-0.59f, -0.63f, 3.3f);
				_characterComponent.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
				_characterComponent.transform.localRotation = Quaternion.Euler(0.0f, -10.0f, 0.0f);
			}
		}

		/// <summary>
		/// For a "staff" character with a user record, the exact and case-sensitive string match
		/// returns the items that user record currently wears, each resolved with GetItem. Any
		/// other character gets its default item list, or an empty list when that lookup returns
		/// null.
		/// </summary>
		public List<Item> GetWearCloth(SellaZo.Models.DB.Character cInfo)
		{
			var userCharacter = _userDataService.GetUserCharacterByCharacterId(cInfo.CharacterId);
			if (cInfo.CharacterType == "staff" && userCharacter != null)
			{
				var userCharacterWornItems = _userDataService.GetUserCharacterWornItemList(userCharacter).ToList();
				return userCharacterWornItems.Select(x => _userDataService.GetItem(x.ItemId)).ToList();
			}
			else
			{
				var itemSlots = _userDataService.GetItemListForCharacter(cInfo.CharacterId);
				if (itemSlots != null)
				{
					return itemSlots.ToList();
				}
				else
				{
					return new List<Item>();
				}
			}
		}

		/// <summary>
		/// The result keeps the order and any duplicates of clothList, and an empty list gives an
		/// empty result.
		/// </summary>
		public List<Item> GetWearCloth(List<string> clothList)
		{
			return clothList.Select(x => _userDataService.GetItem(int.Parse(x))).ToList();

		}

		/// <summary>
		/// SetPosition runs before the identity check, so asking for the character already shown
		/// still moves it and updates the camera.
		/// </summary>
		public void ChangeCharacter(int cid, DialogPosition p)
		{
			SetPosition(p);
			var cInfo = _userDataService.GetCharacter(cid);
			if (cInfo == _characterInfo) return;

			// The body stays on the Default layer while its items are swapped and goes back to
			// Dialog only after the reload finishes. During the swap, UnequippedAsset and
			// EquippedAsset also switch each equipment root between the two layers.
			_characterComponent.gameObject.SetLayerRecursively(LayerMask.NameToLayer(DefaultLayer));

			_characterInfo = cInfo;

			// Items come off before the new list goes on. Asset animations, heel height and the
			// JSON items for every cosmetic part are then refreshed against the new set.
			var unequipped = EquipmentController.UnequipAllItems(false);
			var equipped = EquipmentController.EquipAllItems(GetWearCloth(_characterInfo), false);
			var reloadedParts = equipped | unequipped;
			EquipmentController.PlayAssetAnimations();
			EquipmentController.AdjustHeelHeight();
			EquipmentController.ReloadJsonItems(CosmeticPart.All, true);

			_characterComponent.gameObject.SetLayerRecursively(LayerMask.NameToLayer(DialogLayer));
		}

		public void ResetToEmpty()
		{
			// The body is left on the Default layer with nothing equipped, and it goes back to
			// Dialog only through a later ChangeCharacter call for a different character.
			_characterComponent.gameObject.SetLayerRecursively(LayerMask.NameToLayer(DefaultLayer));

			EquipmentController.UnequipAllItems(false);
			EquipmentController.AdjustHeelHeight();
		}

		// Idle Animation
		public void PlayIdleAnimation()
		{
			// Both paths come from the static asset ids below.
			PlayIdleAnimation(AssetSolvavoService.GetAnimationPath(IdleFaceAnimationAssetId), AssetSolvavoService.GetAnimationPath(IdleBodyAnimationAssetId));
		}

		public static int IdleFaceAnimationAssetId { get { return 611; } }

		/// <summary>
		/// The helper writes 689, so this returns 689. The 610 fallback applies only when the
		/// helper leaves the value at zero.
		/// </summary>
		public static int IdleBodyAnimationAssetId 
		{ 
			get 
			{
				int bodyAnimation = 0;
				GetNewNUXBodyAnimation(ref bodyAnimation);
				if (bodyAnimation == 0)
				{
					bodyAnimation = 610;

				}
				return bodyAnimation;
			}
		}
		/// <summary>
		/// New NUX
		/// </summary>
		private static void GetNewNUXBodyAnimation(ref int bodyAnimationId)
		{
			bodyAnimationId = 689;
		}

		public void PlayIdleAnimation(string faceAnimationPath, string bodyAnimationPath)
		{
			// With an AnimationController, both paths are handed to it as StreamingAssets settings
			// and SetPose applies them. Otherwise the clips play at once through PlayAnimation,
			// and ResetLocalTransform runs 0.1 s later.
			var ac = _characterComponent.GetComponent<AnimationController>();
			if (ac != null)
			{
				ac.BodyAnimation = new AnimationSettings
				{
					LoadFrom = AnimationSettingsLoadFrom.StreamingAssets,
					Path = bodyAnimationPath
				};
				ac.HeadAnimation = new AnimationSettings
				{
					LoadFrom = AnimationSettingsLoadFrom.StreamingAssets,
					Path = faceAnimationPath
				};
				ac.SetPose();
			}
			else
			{
				GameController.Instance.Delay(0.1f, () =>
				{
				ResetLocalTransform();
					});
				PlayAnimation(_characterComponent, faceAnimationPath, bodyAnimationPath);
			}
		}

		public void ResetLocalTransform()
		{
			// This check covers the delayed call from PlayIdleAnimation in case
			// _characterComponent is null by then.
			if (_characterComponent != null)
			{
				_characterComponent.ResetLocalTransform();
			}
		}

		public void PlayPropAnimation(string propAnimation, string assetPath)
		{
			PlayPropAnimation_New(propAnimation, assetPath);
		}

		public void PlayPropAnimation_New(string propAnimation, string assetPath)
		{
			// The propAnimation argument is not read here, because clips are looked up by
			// assetPath and layer.
			Debug.Log("Play Prop Animation new");
			bool playFirstTime = false;
			var animation = _characterComponent.GetComponent<Animation>();
			if (animation == null)
			{
				animation = _characterComponent.gameObject.AddComponent<Animation>();
			}
			// An Animation with no clips starts each layer with Play. Once it holds clips, it
			// cross-fades over 0.01 s instead.
			if (animation.GetClipCount() == 0)
			{
				playFirstTime = true;
			}
			var assetId = SolvavoBundle.GetAssetIdFromPath(assetPath);

			var assetSolvavoService = GameController.Instance.AssetSolvavoService;
			var layer = EvdaFen.Solvavo.Character.AnimLayers.ExceptHead;
			var hasAnim = new List<string>();
			ushort intAnimLayer = (ushort)layer;
			// The loop visits every bit of the ExceptHead mask, shifting intAnimLayer right and i
			// left together until intAnimLayer reaches zero. For a mask of 0b0110, i takes the
			// values 1, 2 and 4, and only 2 and 4 produce a layer.
			int i = 1;
			while (intAnimLayer > 0)
			{
				var currentAnimLayer = (EvdaFen.Solvavo.Character.AnimLayers)((int)layer & i);

				if ((int)currentAnimLayer > 0)
				{
					// AddAnimation stores each clip under clip.name. The lookup and the Play call
					// use this built name, so the two names must match or the clip is added again
					// on each call.
					var clipName = SolvavoAssetImporter.AnimationClipBuilder.GetAnimationClipName(assetId, currentAnimLayer);
					var clip = GameController.Instance.AssetSolvavoService.GetAnimationClip(assetPath, currentAnimLayer, false);
					if (clip != null)
					{
						Debug.Log("Found " + currentAnimLayer + " clip:" + clip.name);
						if (animation[clipName] == null)
						{
							Debug.Log("Adding clip:" + clipName);
							// Passing the flag value as the Animation layer gives each body part
							// its own layer. StopSameLayer then replaces only that part's clip.
							AddAnimation(animation, "body", assetPath, currentAnimLayer, (int)currentAnimLayer);
						}
						if (playFirstTime)
						{
							animation.Play(clipName, PlayMode.StopSameLayer);
						}
						else
						{
							animation.CrossFade(clipName, 0.01f, PlayMode.StopSameLayer);
						}
					}
				}
				intAnimLayer >>= 1;
				i <<= 1;
			}
		}

		/// <summary>
		/// Clips come from the asset service's _animationClips by the propAnimation key. The clip
		/// is stored under clip.name but played by propAnimation, so the two must be equal for the
		/// cross-fade to find it.
		/// </summary>
		public void PlayPropAnimation_Old(string propAnimation)
		{
			bool playFirstTime = false;
			var animation = _characterComponent.GetComponent<Animation>();
			if (animation == null)
			{
				animation = _characterComponent.gameObject.AddComponent<Animation>();
			}
			if (animation.GetClipCount() == 0)
			{
				playFirstTime = true;
			}
			var assetSolvavoService = GameController.Instance.AssetSolvavoService;
			if (animation[propAnimation] == null)
			{
				Debug.Log("Not found");
				var clip = assetSolvavoService._animationClips[propAnimation];
				if (clip != null)
				{
					var uniqueKey = clip.name;
					animation.AddClip(clip, uniqueKey);
					var state = animation[uniqueKey];
					if(state != null)
					{
						// Prop clips loop on layer 0 in both branches.
						state.layer = 0;
						state.wrapMode = WrapMode.Loop;
					}
					animation.CrossFade(propAnimation, 0.01f, PlayMode.StopSameLayer);
				}
			}
			else
			{
				Debug.Log("Found prop animation");
				var newClip = assetSolvavoService._animationClips[propAnimation];
				var uniqueKey = newClip.name;
				var state = animation[uniqueKey];
				if (state != null)
				{
					state.layer = 0;
					state.wrapMode = WrapMode.Loop;
				}
				animation.CrossFade(propAnimation, 0.01f, PlayMode.StopSameLayer);
			}
		}

		void PlayAnimation(CharacterComponent characterComponent, string faceAnimationPath, string bodyAnimationPath)
		{
			PlayAnimation_New(characterComponent, faceAnimationPath, bodyAnimationPath);
		}

		void PlayAnimation_New(CharacterComponent characterComponent, string faceAnimationPath, string bodyAnimationPath)
		{
			bool playFirstTime = false;
			// The same first-play rule as in PlayPropAnimation_New applies here.
			var animation = characterComponent.GetComponent<Animation>();

			if (animation == null)
			{
				animation = characterComponent.gameObject.AddComponent<Animation>();
			}
			if (animation.GetClipCount() == 0)
			{
				playFirstTime = true;
			}

			// The face clip goes on Animation layer 1 under the Head mask before the body layers
			// are walked.
			var anClipName = AssetSolvavoService.GetAnimationClipNameByPath(faceAnimationPath, EvdaFen.Solvavo.Character.AnimLayers.Head);

			if (animation[anClipName] == null)
			{
				AddAnimation(animation, "face", faceAnimationPath, EvdaFen.Solvavo.Character.AnimLayers.Head, 1);
			}

			if (playFirstTime)
			{
				animation.Play(anClipName, PlayMode.StopSameLayer);
			}
			else
			{
				animation.CrossFade(anClipName, 0.01f, PlayMode.StopSameLayer);
			}

			var layer = EvdaFen.Solvavo.Character.AnimLayers.ExceptHead;
			var assetId = SolvavoBundle.GetAssetIdFromPath(bodyAnimationPath);

			var hasAnim = new List<string>();
			ushort intAnimLayer = (ushort)layer;
			int i = 1;
			while (intAnimLayer > 0)
			{
				var currentAnimLayer = (EvdaFen.Solvavo.Character.AnimLayers)((int)layer & i);

				if ((int)currentAnimLayer > 0)
				{
					var clipName = SolvavoAssetImporter.AnimationClipBuilder.GetAnimationClipName(assetId, currentAnimLayer);

					// A body asset that is missing locally is passed to DownloadMissingFile. A
					// clip that comes back null skips that layer for this call.
					var clip = GameController.Instance.AssetSolvavoService.GetAnimationClip(bodyAnimationPath, currentAnimLayer, false, (assetName) =>
						{
							GameController.Instance.OmgBundleUpdateService.DownloadMissingFile(assetName);
						});

					if (clip != null)
					{
						if (animation[clipName] == null)
						{
							AddAnimation(animation, "body", bodyAnimationPath, currentAnimLayer, (int)currentAnimLayer);
						}

						if (playFirstTime)
						{
							animation.Play(clipName, PlayMode.StopSameLayer);
						}
						else
						{
							animation.CrossFade(clipName, 0.01f, PlayMode.StopSameLayer);
						}
					}
				}

				intAnimLayer >>= 1;
				i <<= 1;
			}
		}

		void PlayAnimation_Old(CharacterComponent characterComponent, string faceAnimationPath, string bodyAnimationPath)
		{
			UnityEngine.Debug.Log("Play Animation old");
			var playFirstTime = false;
			var animation = characterComponent.GetComponent<Animation>();
			if (animation == null)
			{
				animation = characterComponent.gameObject.AddComponent<Animation>();
			}
			if (animation.GetClipCount() == 0)
			{
				playFirstTime = true;
			}

			// Here the body plays as one ExceptHead clip on layer 0 and the face plays on layer 1.
			var bodyAnClipName = AssetSolvavoService.GetAnimationClipNameByPath(bodyAnimationPath, EvdaFen.Solvavo.Character.AnimLayers.ExceptHead);
			if (animation[bodyAnClipName] == null)
			{
				AddAnimation(animation, "body", bodyAnimationPath, EvdaFen.Solvavo.Character.AnimLayers.ExceptHead, 0);
			}

			var faceAnClipName = AssetSolvavoService.GetAnimationClipNameByPath(faceAnimationPath, EvdaFen.Solvavo.Character.AnimLayers.Head);
			if (animation[faceAnClipName] == null)
			{
				AddAnimation(animation, "face", faceAnimationPath, EvdaFen.Solvavo.Character.AnimLayers.Head, 1);
			}

			if (playFirstTime)
			{
				// The body starts first with StopAll, which halts every running state. The face
				// then starts on its own layer, so swapping these two lines would stop the face.
				animation.Play(bodyAnClipName, PlayMode.StopAll);
				animation.Play(faceAnClipName, PlayMode.StopSameLayer);
			}
			else
			{
				animation.CrossFade(bodyAnClipName, 0.01f, PlayMode.StopAll);
				animation.CrossFade(faceAnClipName, 0.01f, PlayMode.StopSameLayer);
			}
		}

		void AddAnimation(Animation animation, string part, string animationFileName, EvdaFen.Solvavo.Character.AnimLayers animLayers, int layer)
		{
			// The callback requests a download for any asset the service reports as missing.
			var clip = GameController.Instance.AssetSolvavoService.GetAnimationClip(animationFileName, animLayers, false, (assetName) =>
			{
				GameController.Instance.OmgBundleUpdateService.DownloadMissingFile(assetName);
			});
			// Unity's bool conversion is false for a null or destroyed clip, in which case nothing
			// is added and nothing is logged.
			if (clip)
			{
				var uniqueKey = clip.name;
				animation.AddClip(clip, uniqueKey);

				var state = animation[uniqueKey];

				if (state != null)
				{
					// Every added clip loops, and layer sets which other clips StopSameLayer stops
					// when this one plays.
					state.layer = layer;
					state.wrapMode = WrapMode.Loop;
				}
				else
				{
					// A clip that was added but has no state under its own name is reported with
					// its part and file name.
					Mvx.Resolve<StatisticsService>().LogDialogAnimationError(part, animationFileName);
				}
			}
		}

		// Do Action
		public void DoAction(string faceActionAnimationPath, string bodyActionAnimationPath)
		{
			Debug.Log("DoAction");
			// With an AnimationController, the paths go into its action settings and DoAction
			// plays them. Otherwise they play through the same legacy path as idle clips, without
			// the delayed transform reset.
			var ac = _characterComponent.GetComponent<AnimationController>();
			if (ac != null)
			{
				ac.ActionBodyAnimation = new AnimationSettings
				{
					LoadFrom = AnimationSettingsLoadFrom.StreamingAssets,
					Path = bodyActionAnimationPath
				};
				ac.ActionHeadAnimation = new AnimationSettings
				{
					LoadFrom = AnimationSettingsLoadFrom.StreamingAssets,
					Path = faceActionAnimationPath
				};
				ac.DoAction();
			}
			else
			{
				PlayAnimation(_characterComponent, faceActionAnimationPath, bodyActionAnimationPath);
			}
		}

		protected override void EquippedAsset(Equipment equipment)
		{
			// Newly equipped roots join the Dialog layer that the body uses.
			if (equipment.solvavoRootComponent != null)
			{
				equipment.solvavoRootComponent.SetLayer(LayerMask.NameToLayer(DialogLayer));
			}
		}

		protected override void UnequippedAsset(Equipment equipment)
		{
			if (equipment.solvavoRootComponent != null)
			{
				// Removed roots return to the Default layer.
				equipment.solvavoRootComponent.SetLayer(LayerMask.NameToLayer(DefaultLayer));
			}
		}
	}
}
