/*
 * Assembles a spawned CharacterComponent into a working game character and then controls it. Init
 * names the object with a shared running count, builds the body and head, and attaches either an
 * AnimationController or a legacy Animation. It then adds an AI rig for customers and staff, and
 * finally an EquipmentController. StartAI places the character and activates the rig,
 * ShowCharacter toggles it, and Despawn tears down animation, AI and equipment before passing the
 * component to a callback and dropping every reference. The AI prefab cache is looked up once and
 * shared by all instances through static fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RAIN.Animation;
using RAIN.Core;
using RAIN.Minds;
using EvdaFen;
using EvdaFen.Solvavo;
using SellaZo.Models.DB;
using Cirrious.MvvmCross.ViewModels;
using Character = SellaZo.Models.DB.Character;
using Animation = UnityEngine.Animation;

namespace SellaZo.Services
{
	public class OmgCharacter : MvxNotifyPropertyChanged
	{
		public enum CharacterType
		{
			None = 0,
			Staff = 1,
			Customer = 2,
			Dialog = 3,
			Othographic = 4
		}

		/// <summary>
		/// Shared by all instances and incremented in each Init, so every character gets a distinct
		/// number that is appended to its GameObject name and copied into _characterCount.
		/// </summary>
		static int _characterIncrementCount = 0;
		/// <summary>
		/// Set on the first LoadMindFromAICache call even when no cache is found, so the tag search
		/// runs at most once and later calls reuse aiCache, which may stay null.
		/// </summary>
		static bool aiCacheInited = false;
		static AICacheComponent aiCache = null;

		private bool _show = true;

		protected Character _characterInfo;
		protected AssetSolvavoService _assetSolvavoService;

		// SimpleCharacter
		protected CharacterComponent _characterComponent;
		protected Transform _aiInstance;
		protected AIRig _aiRig;
		protected CharacterAIModel _aiModel;
		protected CharacterType _type;
		private int _characterCount;
		protected string _name;
		protected string _displayName;
		protected int _styleScore;
		protected string _styleName;
		protected static string[] Styles = new string[]{"casual", "classy", "cute"};
		private Occasions _AssistMode;
		private CharacterQueue<CharacterAIModel> _characterQueue;
		private bool _Assisted = false;
		private bool _Adviced = false;

		/// <summary>
		/// Leaves every field unset; a subclass using it must call Init itself.
		/// </summary>
		protected OmgCharacter()
		{
		}

		/// <summary>
		/// spawnCharacter is invoked once inside Init; overrideName replaces only Name, not
		/// DisplayName or the GameObject name.
		/// </summary>
		public OmgCharacter(CharacterType type, System.Func<CharacterComponent> spawnCharacter,
			Character c, AssetSolvavoService aes, List<SellaZo.Models.DB.Item> defaultWearItem, EquipmentController.EquipmentQualityEnum equipmentQuality = EquipmentController.EquipmentQualityEnum.NONE, string overrideName = null)
		{
			Init(type, spawnCharacter, c, aes, defaultWearItem,
				equipmentQuality, overrideName);
		}

		public CharacterComponent CharacterComponent
		{
			get { return _characterComponent; }
		}

		public EquipmentController EquipmentController
		{
			get;
			private set;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public string DisplayName
		{
			get
			{
				return _displayName;
			}
		}

		public int StyleScore
		{
			get
			{
				return _styleScore;
			}
		}

		public string StyleName
		{
			get
			{
				return _styleName;
			}
		}

		public SellaZo.Models.DB.Occasions AssistMode
		{
			get
			{
				return _AssistMode;
			}
			set
			{
				_AssistMode = value;
			}
		}

		protected void Init(CharacterType type, System.Func<CharacterComponent> spawnCharacter,
			Character c, AssetSolvavoService aes, List<SellaZo.Models.DB.Item> defaultWearItem, EquipmentController.EquipmentQualityEnum equipmentQuality = EquipmentController.EquipmentQualityEnum.NONE, string overrideName = null)
		{
			// Incremented before naming, so the first character is suffixed 1; a second character
			// whose record Name is "Shopper" becomes "Shopper 2".
			_characterIncrementCount++;
			_characterInfo = c;
			_assetSolvavoService = aes;
			_characterComponent = spawnCharacter();
			_characterComponent.gameObject.name = string.Format("{0} {1}", _characterInfo.Name, _characterIncrementCount);
			_characterCount = _characterIncrementCount;
			_type = type;

			// CreateAnimator runs before CreateAI so that a legacy Animation it adds already
			// exists when CreateAI wires a reused rig's CharacterAnimator to it.
			CreateBody();
			CreateAnimator();
			CreateAI();
			AddEquipmentController(equipmentQuality, defaultWearItem);
			DebugTextureProblem();

			_name = overrideName ?? _characterInfo.Name;
			_displayName = _characterInfo.DisplayName;
		}

		/// <summary>
		/// A fresh controller is added on each Init and destroyed in Despawn; subscribing the
		/// virtual hooks lets subclasses react to equip changes by overriding them.
		/// </summary>
		private void AddEquipmentController(EquipmentController.EquipmentQualityEnum equipmentQuality, List<SellaZo.Models.DB.Item> defaultWearItem)
		{
			EquipmentController = _characterComponent.gameObject.AddComponent<EquipmentController>();
			EquipmentController.SetQuality(equipmentQuality);
			EquipmentController.GameController = GameController.Instance;
			EquipmentController.AssetSolvavoService = _assetSolvavoService;
			EquipmentController.CharacterComponent = _characterComponent;
			EquipmentController.EquippedAsset += EquippedAsset;
			EquipmentController.UnequippedAsset += UnequippedAsset;
		}

		private void DebugTextureProblem() {
		}

		private void CreateBody()
		{
			try
			{
				// A component that already has a body keeps its existing body, head, scale and
				// transforms untouched.
				if (_characterComponent.Body)
				{
					return;
				}

				// Missing asset file names reported during spawning are handed to the bundle
				// update service for download.
				_characterComponent.Body = _assetSolvavoService.SpawnBody(
					(fileName) =>
					{
						GameController.Instance.OmgBundleUpdateService.DownloadMissingFile(fileName);
					});
				_characterComponent.Head = _assetSolvavoService.SpawnHead(
					(fileName) =>
					{
						GameController.Instance.OmgBundleUpdateService.DownloadMissingFile(fileName);
					});

				// Must follow SpawnHead, since it reads Head and its renderers.
				SetHeadScaleForNewUX();

				_characterComponent.Body.transform.localEulerAngles = new Vector3(0, 180f, 0);
				_characterComponent.Body.gameObject.SetActive(true);
				_characterComponent.Head.gameObject.SetActive(true);
				// The stored local transform is taken after the 180-degree Y turn and activation,
				// so it includes that facing.
				_characterComponent.StoreLocalTransform();
			}
			catch (System.Exception ex)
			{
				// Failures are logged, not rethrown, so Init carries on and later steps may run
				// against a body or head that was never set.
				Debug.LogError("CreateBody Fail");
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Scales the head to 0.93 and adjusts position and scale of two renderers matched by exact
		/// name; renderers with any other name are left alone.
		/// </summary>
		private void SetHeadScaleForNewUX() {
			SetHeadScale(0.93f);

			MeshRenderer[] entirehead = _characterComponent.Head.MeshRenderers;

			for (int i = 0; i < entirehead.Length; i++)
			{
				if (entirehead[i].name == "tooth_up.0") {
					entirehead[i].transform.localPosition = new Vector3(0, 0.001f, -0.005f);
					entirehead[i].transform.localScale = new Vector3(1.6f, 2.1f, 1.5f);
				}
				if (entirehead[i].name == "tooth_up01.0") {
					entirehead[i].transform.localPosition = new Vector3(0, 0.0001f, -0.0098f);
					entirehead[i].transform.localScale = new Vector3(1.35f, 1.7f, 1f);
				}
			}
		}

		public void SetHeadScale(float scale) {
			// Scales the head's parent uniformly rather than the head itself; 0.93 gives (0.93,
			// 0.93, 0.93).
			_characterComponent.Head.transform.parent.localScale = new Vector3(scale, scale, scale);
		}

		private Transform FindLocator(string locatorName)
		{
			Transform locator;
			// Returns null when the body's bone dictionary has no entry with this name.
			if (!_characterComponent.Body.Bones.TryGetValue(locatorName, out locator))
			{
				return null;
			}
			return locator;
		}

		private void CreateAnimator()
		{
			try
			{
				// Only customers and staff take the Mecanim path; other types, or Mecanim turned
				// off, get a legacy Animation. Existing components are reused rather than added
				// twice.
				if (GameController.Instance.UseMecanim && IsCustomer())
				{
					var animController = _characterComponent.GetComponent<AnimationController>();
					if (!animController)
					{
						animController = _characterComponent.gameObject.AddComponent<AnimationController>();
					}

					animController.AssetSolvavoService = _assetSolvavoService;
					animController.InitCustomerCharacter();
				}
				else if (GameController.Instance.UseMecanim && IsStaff())
				{
					var animController = _characterComponent.GetComponent<AnimationController>();
					if (!animController)
					{
						animController = _characterComponent.gameObject.AddComponent<AnimationController>();
					}

					animController.AssetSolvavoService = _assetSolvavoService;
					animController.InitStaffCharacter();
				}
				else
				{
					var animation = _characterComponent.GetComponent<Animation>();
					if (!animation)
					{
						animation = _characterComponent.gameObject.AddComponent<Animation>();
					}
				}

				// Legacy Animation
				Animation anim = _characterComponent.GetComponent<Animation>();
				// Whatever animation components now exist are copied onto the CharacterComponent;
				// an absent one leaves that field as it was.
				if (anim)
				{
					_characterComponent.Animation = anim;
				}

				// Mechanim
				Animator animator = _characterComponent.GetComponent<Animator>();
				if (animator)
				{
					_characterComponent.Animator = animator;
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError("CreateBody Fail");
				Debug.LogException(ex);
			}
		}

		private void CreateAI()
		{
			// Only customers and staff get AI; for other types _aiRig, _aiInstance and _aiModel
			// stay null.
			if (!IsCustomer() && !IsStaff())
			{
				return;
			}

			// Do not create new one if we have one :)
			_aiRig = (AIRig)_characterComponent.GetComponentInChildren(typeof(AIRig));
			// A rig already under the component is reused, and its parent becomes the AI instance
			// so DestroyAI removes the whole subtree.
			if (_aiRig)
			{
				_aiInstance = _aiRig.transform.parent;

				// Initialize AI animator
				var characterAnimator = _aiRig.AI.Animator as CharacterAnimator;
				if (characterAnimator != null)
				{
					characterAnimator.UnityAnimation = _characterComponent.GetComponent<Animation>();
				}
			}
			else
			{
				var mind = ChooseMind();

				GameObject aiPrefab = null;
				// The shared cache is tried first, then Resources with the mind name as path.
				LoadMindFromAICache(mind, ref aiPrefab);
				if (! aiPrefab)
				{
					aiPrefab = Resources.Load<GameObject>(mind);
				}
				if (! aiPrefab)
				{
					Debug.LogErrorFormat("Mind={0} Failed to load", mind);
				}

				// Created at (0, 1.5, 0) and parented with worldPositionStays false, so that
				// vector becomes its local offset under the character.
				_aiInstance = Object.Instantiate<GameObject>(aiPrefab, new Vector3(0, 1.5f, 0), Quaternion.identity).transform;
				_aiInstance.SetParent(_characterComponent.transform, false);
				_aiRig = (AIRig)_aiInstance.GetComponentInChildren(typeof(AIRig));
			}

			// Initialise all the framework stuff...
			_aiRig.AI.IsActive = false;
			// The rig stays inactive until StartAI; the model comes from the AI's custom elements
			// and may be null.
			_aiModel = _aiRig.AI.GetCustomElement<CharacterAIModel>();
			if (_aiModel != null) {
				_aiModel.Initialise ();

				if (_characterInfo != null)
				{
					// The global NeedAssist flag is consumed by the first customer or unique
					// customer created while it is set; that character alone gets NeedAssist,
					// HasAssist is raised, and the flag is cleared.
					if (_characterInfo.CharacterType == "customer" || _characterInfo.CharacterType == "unique customer")
					{
						if (GameController.Instance.NeedAssist)
						{
							GameController.Instance.CharacterService.HasAssist = true;
							_aiModel.NeedAssist = true;
							GameController.Instance.NeedAssist = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// On a cache miss TryGetValue writes null into aiPrefab; with no cache at all aiPrefab
		/// keeps the caller's value.
		/// </summary>
		private void LoadMindFromAICache(string mind, ref GameObject aiPrefab)
		{
			if (! aiCacheInited)
			{
				aiCacheInited = true;

				var aiCacheGameObject = GameObject.FindGameObjectWithTag("AICache");
				if (aiCacheGameObject)
				{
					aiCache = aiCacheGameObject.GetComponent<AICacheComponent>();
				}

				if (! aiCache)
				{
					Debug.LogWarningFormat("Mind={0} Cannot find AICache", mind);
				}
			}

			if (aiCache && ! aiCache.AIPrefabsDictionary.TryGetValue(mind, out aiPrefab))
			{
				Debug.LogWarningFormat("Mind={0} Cannot find from AICache, please set up", mind);
			}

			if (! aiPrefab) {
				Debug.LogWarningFormat("Mind={0} Fallback to load from Resources", mind);
			}
		}

		private string ChooseMind()
		{
			// Mecanim characters use the minds with suffix 2; any type that is not a customer maps
			// to the staff mind.
			if (GameController.Instance.UseMecanim) 
			{
				return IsCustomer() ? "ShoppingDogAI2" : "StaffAI2";
			}

			return IsCustomer() ? "ShoppingDogAI" : "StaffAI";
		}

		/// <summary>
		/// Needs a rig from CreateAI. Binds the body, clears memory and behaviour, moves to
		/// spawnPosition and clears the path target before activating, so the AI starts fresh at
		/// the new spot.
		/// </summary>
		public void StartAI(Vector3 spawnPosition, Vector3 entrancePosition)
		{
			if (!_aiRig)
			{
				Debug.LogError("Could not find AIRig!");
				return;
			}
			_aiRig.AI.Body = _characterComponent.gameObject;
			ResetAI();
			_characterComponent.transform.position = spawnPosition;

			AstarAIPath aiPath = _characterComponent.GetComponentInChildren<AstarAIPath>();
			aiPath.TargetPosition = null;
			_aiRig.AI.IsActive = true;
		}

		/// <summary>
		/// Used by StartAI before activation and by DespawnAI after deactivation; clears working
		/// memory and restarts the mind's behaviour.
		/// </summary>
		private void ResetAI()
		{
			if (_aiRig && _aiRig.AI != null)
			{
				_aiRig.AI.WorkingMemory.Clear();
				var mind = _aiRig.AI.Mind as BasicMind;
				mind.ResetBehavior ();
			}
		}
	
		protected virtual void EquippedAsset(Equipment equipment)
		{

		}

		protected virtual void UnequippedAsset(Equipment equipment)
		{

		}

		/// <summary>
		/// Each set raises a change notification, even when the value is unchanged.
		/// </summary>
		public bool Show {
			get {
				return this._show;
			}
			set {
				this._show = value;
				RaisePropertyChanged(() => Show);
			}
		}
		/// <summary>
		/// Show is updated and notified before the null checks, so bindings see the new value even
		/// when the scene objects cannot be toggled.
		/// </summary>
		public void ShowCharacter(bool show)
		{
			Show = show;

			if (!_characterComponent)
			{
				EvdaFenDebugTrace.TaggedError("OmgCharacter", "Cannot show character. CharacterComponent is null.");
				return;
			}
			if (!_characterComponent.Body)
			{
				EvdaFenDebugTrace.TaggedError("OmgCharacter", "Cannot show character. CharacterComponent body is null.");
				return;
			}
			if (!_aiRig)
			{
				EvdaFenDebugTrace.TaggedError("OmgCharacter", "Cannot show character. AiRig is null.");
				return;
			}

			_aiModel.CharacterTimer.SetActive(show);
			_aiRig.gameObject.SetActive(show);
			_characterComponent.Body.gameObject.SetActive(show);
		}

		/// <summary>
		/// Detaches, releases animation and AI, unequips and destroys the controller, then hands
		/// the component to the callback; afterwards all references are null, so the instance has
		/// no scene objects until Init runs again.
		/// </summary>
		public void Despawn(System.Action<EvdaFen.Solvavo.CharacterComponent> despawn)
		{
			_characterComponent.transform.parent = null;
			DestroyAnimator();
			DestroyAI();
			EquipmentController.UnequipAllItems(true);
			EquipmentController.AdjustHeelHeight();
			Object.Destroy(EquipmentController);
			EquipmentController = null;
			despawn(_characterComponent);
			Show = false;

			_characterComponent.ClearTattooTemporaries();
			_characterComponent = null;
			_aiInstance = null;
			_aiRig = null;
			_aiModel = null;
		}

		/// <summary>
		/// Clips the asset service counts are released back to it; any others are removed and
		/// destroyed at once.
		/// </summary>
		private void DestroyAnimator()
		{
			var animation = _characterComponent.GetComponent<Animation>();
			if (animation)
			{
				// States are copied into an array first because RemoveClip changes the collection
				// being iterated.
				var clips = animation.Cast<AnimationState>().ToArray();
				foreach (var animationState in clips)
				{
					var clip = animationState.clip;
					if (!clip)
					{
						continue;
					}

					// If it is reference counted, releasing it from AssetSolvavoService so that it will
					// eventually be removed along with the bundle. Otherwise, remove the clip and destroy it.
					if (_assetSolvavoService.IsReferenceCounted(clip))
					{
						_assetSolvavoService.ReleaseAnimationClip(clip);
					}
					else
					{
						animation.RemoveClip(clip);
						Object.DestroyImmediate(clip);
					}
				}
				Object.DestroyImmediate(animation);
			}

			// The Mecanim controller gets its own Destroy call before the component is removed.
			var mechanimController = _characterComponent.GetComponent<AnimationController>();
			if (mechanimController)
			{
				mechanimController.Destroy();
				Object.DestroyImmediate(mechanimController);
			}
		}

		private void DestroyAI()
		{
			// _aiInstance is set in both CreateAI branches, so this removes a reused rig as well
			// as a newly created one.
			if (_aiInstance)
			{
				Object.DestroyImmediate(_aiInstance.gameObject);
			}
		}

		/// <summary>
		/// Deactivates and resets the AI but keeps the rig and instance, unlike Despawn, so StartAI
		/// can reactivate it later.
		/// </summary>
		public void DespawnAI()
		{
			_aiRig.AI.IsActive = false;
			_aiModel.Despawn();
			ResetAI();
		}

		public bool IsCustomer()
		{
			return _type == CharacterType.Customer;
		}

		public bool IsStaff()
		{
			return _type == CharacterType.Staff;
		}

		public bool IsDialog()
		{
			return _type == CharacterType.Dialog;
		}

        public bool IsYou()
        {
            // CharacterId is 0 without a record, so a record-less character is never reported as
            // id 1.
            return CharacterId == 1;
        }

        public int CharacterId
		{
			get
			{
                // This and the record-backed properties below fall back to 0 or an empty string
                // when no record is set.
                if (_characterInfo != null)
                {
                    return _characterInfo.CharacterId;
                }

                return 0;
			}
		}

        public string CharacterTypeInCharacter
        {
            get
            {
                if (_characterInfo != null)
                {
                    return _characterInfo.CharacterType;
                }

                return string.Empty;
            }
        }

		public int BoutiqueId
		{
			get
			{
				if (_characterInfo != null)
				{
					return _characterInfo.BoutiqueId;
				}

				return 0;
			}
		}

		public float CashChance
		{
			get
			{
				if (_characterInfo != null)
				{
					return _characterInfo.CashChance;
				}

				return 0f;
			}
		}

		public float GemChance
		{
			get
			{
				if (_characterInfo != null)
				{
					return _characterInfo.GemChance;
				}

				return 0f;
			}
		}

		public float TicketChance
		{
			get
			{
				if (_characterInfo != null)
				{
					return _characterInfo.TicketChance;
				}

				return 0f;
			}
		}

		public float XPChance
		{
			get
			{
				if (_characterInfo != null)
				{
					return _characterInfo.XPChance;
				}

				return 0f;
			}
		}

		public float RewardFactor
		{
			get
			{
				if (_characterInfo != null)
				{
					return _characterInfo.RewardFactor;
				}

				return 0f;
			}
		}

		public int CharacterCount
		{
			get
			{
				// The shared counter's value at this character's Init, unique for each instance
				// created.
				return _characterCount;
			}
		}

		public CharacterQueue<CharacterAIModel> CharacterQueue
		{
			get
			{
				// Created lazily on first read, one queue per character.
				if (_characterQueue == null)
				{
					_characterQueue = new CharacterQueue<CharacterAIModel>();
				}
				return _characterQueue;
			}
		}

		public T GetAI<T>() where T : CharacterAIModel
		{
			// Null when there is no model or it is not of type T.
			return _aiModel as T;
		}

		/// <summary>
		/// Diffs equipped against requested items with Except, which also drops duplicates.
		/// Equipped {A, B} and requested {B, C} unequips A and equips C. The CosmeticPart flags
		/// from both calls are OR'd, heel height is always adjusted, and materials are refreshed
		/// only when some part changed and refreshAllMaterial is true.
		/// </summary>
		public virtual CosmeticPart SyncItems(System.Collections.Generic.IEnumerable<SellaZo.Models.DB.Item> items, bool refreshAllMaterial)
		{
			var outfitItems = EquipmentController.GetEquippedItems();

			SellaZo.Models.DB.Item[] itemsToUndress = outfitItems.Except(items).ToArray();
			SellaZo.Models.DB.Item[] itemsToWear = items.Except(outfitItems).ToArray();


			CosmeticPart cp = EquipmentController.UnequipItems(itemsToUndress, false);
			cp |= EquipmentController.EquipAllItems(itemsToWear, false);
			EquipmentController.AdjustHeelHeight();

			if (cp != CosmeticPart.None)
			{
				if (refreshAllMaterial)
				{
					EquipmentController.RefreshMaterials(cp);
				}
			}

			return cp;
		}

		public bool HasShopperAssist(){
			// Both request flags are read straight from the AI model.
			return _aiModel.RequestAssist;
		}

		public bool HasShopperAdvice(){
			return _aiModel.RequestAdvice;
		}

		/// <summary>
		/// Assisted and Adviced are stored on this wrapper, while the properties below read and
		/// write the AI model.
		/// </summary>
		public bool Assisted {
			get {
				return this._Assisted;
			}
			set {
				this._Assisted = value;
			}
		}

		public bool Adviced {
			get {
				return this._Adviced;
			}
			set {
				this._Adviced = value;
			}
		}

		public bool WaitForAssist {
			get {
				return _aiModel.WaitForAssist;
			}
			set {
				_aiModel.WaitForAssist = value;
			}
		}

		public bool OnNormalLeave {
			get {
				return _aiModel.OnNormalLeave;
			}
			set {
				_aiModel.OnNormalLeave = value;
			}
		}

		public bool OnNormalEnterAgain {
			get {
				return _aiModel.OnNormalEnterAgain;
			}
			set {
				_aiModel.OnNormalEnterAgain = value;
			}
		}

		public bool Sync {
			get {
				return _aiModel.Sync;
			}
			set {
				_aiModel.Sync = value;
			}
		}

		public bool NeedAssist {
			get {
				return _aiModel.NeedAssist;
			}
			set {
				_aiModel.NeedAssist = value;
			}
		}

		public bool AssistTask {
			get {
				return _aiModel.AssistTask;
			}
			set {
				_aiModel.AssistTask = value;
			}
		}
	}
}
