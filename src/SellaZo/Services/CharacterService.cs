/*
 * Manages the shop's on-screen characters. Customers and staff share one observable list, and
 * dialog and orthographic characters sit in a separate list; all of them are spawned from and
 * returned to one named object pool. Customers are built with names and items from UserDataService
 * and take the assist flags that NeedAssist leaves on GameController, so an assist decision made
 * there shapes the next customer AddCustomer builds. Staff are loaded per boutique or created as
 * database rows inside a transaction, and each is mirrored into a StaffTaskManager that handles
 * staff tasks and the assist staff. Assist timing keeps its own last-time and last-result state,
 * HelpShopper rolls the reward for helping a shopper, and registered CharacterView objects can be
 * looked up and told to refresh their buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;

using EvdaFen.Data;
using EvdaFen.Solvavo;

using SellaZo.Models.DB;
using UnityEngine;
using PathologicalGames;
using Random = UnityEngine.Random;
using Character = SellaZo.Models.DB.Character;
using SellaZo.Services;
using System.Collections.ObjectModel;
using Cirrious.MvvmCross.ViewModels;

using System.Linq.Expressions;


namespace SellaZo.Services
{
    /// <summary>
    /// Derives from MvxNotifyPropertyChanged so that changes to CanDoNormalAction reach bound
    /// views.
    /// </summary>
    public class CharacterService : MvxNotifyPropertyChanged
    {
        
        #region Private variable declaration
        /// <summary>
        /// HideCharacters clears this and ShowCharacters sets it; while it is false,
        /// CanSpawnCustomer returns false and staff added by AddStaff start hidden.
        /// </summary>
        private bool _shouldSpawnCustomers;
        /// <summary>
        /// Every spawn and despawn in this class goes through the pool registered under this name,
        /// so each prefab named below must belong to it.
        /// </summary>
        private const string CharacterSpawnPoolName = "SpawnPool (Character)";
        private UserDataService _userDataService;
        private AssetSolvavoService _solvavoService;

        private StaffTaskManager _staffManager;

        /// <summary>
        /// Holds customers and staff together, so counts, CanSpawnCustomer and show or hide all act
        /// on both kinds.
        /// </summary>
        private ObservableCollection<OmgCharacter> _characterList = new ObservableCollection<OmgCharacter>();

        /// <summary>
        /// Game-time marks of the last normal assist and the last task assist; zero means unset,
        /// and NeedAssist replaces zero with the current game time when it first reaches its timer
        /// checks.
        /// </summary>
        private float _LastAssistTime = 0;
        private float _LastAssistTaskTime = 0;
        /// <summary>
        /// When true, NeedAssist returns true as soon as at least one occasion is available,
        /// skipping every interval check.
        /// </summary>
        private bool _CheatAssistEnabled = false;
        private bool _CheckIconEnabled = false;

        private bool _HasAssist = false;
        private bool _LastAssistSuccessful = false;

        private bool _LastAssistTaskSuccessful = false;
        
        /// <summary>
        /// Kept in step with the visibility set by HideCharacters and ShowCharacters.
        /// </summary>
        public bool IsShowingChataracter = false;
        private bool _canDoNormalAction = true;

        private CharacterChangeEvent _characterChangeEvent;

        /// <summary>
        /// Dialog and orthographic characters are kept out of _characterList so they never count as
        /// shop characters, yet Destroy can still reach them.
        /// </summary>
        public List<DialogCharacter> _dialogCharacterList = new List<DialogCharacter>();

        private List<CharacterView> _characterViewList = new List<CharacterView>();

        public CharacterService(UserDataService userDataService, AssetSolvavoService solvavoService)
        {
            _userDataService = userDataService;
            _solvavoService = solvavoService;
            _shouldSpawnCustomers = true;

            // The staff manager is built here rather than passed in, and it receives every staff
            // character that AddStaff adds.
            _staffManager = new StaffTaskManager();
        }

        public bool CanSelectCharacter { get; set; }
        #endregion

        #region Character Spawning
        private CharacterComponent SpawnCustomer()
        {
            return SpawnCharacterComponent("CharacterComponentCustomer");
        }

        private CharacterComponent SpawnStaff()
        {
            return SpawnCharacterComponent("CharacterComponentStaff");
        }

        private CharacterComponent SpawnDialogCharacter()
        {
            return SpawnCharacterComponent("CharacterComponentDialog");
        }

        /// <summary>
        /// Spawns the named prefab from the character pool and returns its CharacterComponent; the
        /// three wrappers above are handed as spawn callbacks to the character constructors.
        /// </summary>
        private CharacterComponent SpawnCharacterComponent(string prefabName)
        {
            var characterSpawnPool = PoolManager.Pools[CharacterSpawnPoolName];
            return characterSpawnPool.Spawn(prefabName).GetComponent<CharacterComponent>();
        }
        #endregion

        #region Character Despawning
        private void DespawnCustomer(CharacterComponent component)
        {
            DespawnCharacterComponent(component);
        }

        private void DespawnStaff(CharacterComponent component)
        {
            DespawnCharacterComponent(component);
        }

        private void DespawnDialogCharacter(CharacterComponent component)
        {
            DespawnCharacterComponent(component);
        }

        private void DespawnCharacterComponent(CharacterComponent component)
        {
            var characterSpawnPool = PoolManager.Pools[CharacterSpawnPoolName];
            // Parenting the despawned transform back under the pool's own transform takes it out
            // of whatever scene hierarchy it was moved into.
            characterSpawnPool.Despawn(component.transform, characterSpawnPool.transform);
        }
        #endregion

        #region CharacterList Management
        public ObservableCollection<OmgCharacter> CharacterList
        {
            get { return _characterList; }
        }

        public StaffCharacter AssistStaff
        {
            get { return _staffManager != null ? _staffManager.AssistStaff : null; }
        }
        /// <summary>
        /// Counts only entries whose IsCustomer is true; staff in the same list are skipped.
        /// </summary>
        public int GetCustomerCount(){
            int count = 0;
            foreach (OmgCharacter c in _characterList)
            {
                if(c.IsCustomer())
                {
                    count += 1;
                }
            }
            return count;
        }
        public void AddCustomer(Character c)
        {
            // The character's default item list is materialised once and then used both by the
            // constructor and for equipping.
            var itemList = _userDataService.GetItemListForCharacter(c.CharacterId).ToList();
            OmgCharacter character;
            // A unique customer keeps its own display name; any other gets a random customer name
            // in front, so a random name X and display name Y give "X, Y".
            if (c.CharacterType == "unique customer")
                character = new OmgCharacter(OmgCharacter.CharacterType.Customer, SpawnCustomer, c, _solvavoService, itemList, EquipmentController.EquipmentQualityEnum.BOUTIQUE, c.DisplayName);
            else
                character = new OmgCharacter(OmgCharacter.CharacterType.Customer, SpawnCustomer, c, _solvavoService, itemList, EquipmentController.EquipmentQualityEnum.BOUTIQUE, string.Format("{0}, {1}", _userDataService.GetRandomCustomerName(), c.DisplayName));

            character.EquipmentController.EquipAllItems(itemList, false);
            character.EquipmentController.ReloadJsonItems(CosmeticPart.All, true);
            // Copies the assist flags that NeedAssist left on GameController. AssistMode is then
            // cleared so it applies to this one customer only; AssistTask is not reset here.
            character.AssistTask = GameController.Instance.AssistTask;
            character.AssistMode = GameController.Instance.AssistMode;
            GameController.Instance.AssistMode = null;
            character.EquipmentController.AdjustHeelHeight();
            character.CharacterComponent.IsUpdateHeel = true;
            // Added to the list before StartAI, so counts already include it while it walks from
            // the spawn point to the entrance.
            _characterList.Add(character);
            character.StartAI(GameController.Instance.SpawnPoint.position, GameController.Instance.Entrance.position);
        }
        #endregion

        #region Assist Items Management
        /// <summary>
        /// Each interval call draws a fresh random value, so the threshold NeedAssist compares
        /// against changes from call to call. The draw goes to getVipAssistTime with the current
        /// VIP level. Ranges before that call are 240–480 after a success and 60–180 after a
        /// failure; the task intervals below use 180–360 and 60–240.
        /// </summary>
        private float SuccessAssistInterval()
        {
            float ranSeconds = Random.Range(240f, 480f);
            return _userDataService.getVipAssistTime(_userDataService.CurrentVIPLevelConfig.VipLevel, ranSeconds);
        }

        private float FailAssistInterval()
        {

            float ranSeconds = Random.Range(60f, 180f);

            return _userDataService.getVipAssistTime(_userDataService.CurrentVIPLevelConfig.VipLevel, ranSeconds);
        }

        private float SuccessAssistTaskInterval()
        {
            float ranSeconds = Random.Range(180f, 360f);
            return _userDataService.getVipAssistTime(_userDataService.CurrentVIPLevelConfig.VipLevel, ranSeconds);
        }

        private float FailAssistTaskInterval()
        {

            float ranSeconds = Random.Range(60f, 240f);

            return _userDataService.getVipAssistTime(_userDataService.CurrentVIPLevelConfig.VipLevel, ranSeconds);
        }

        public float LastAssistTime
        {
            get { return this._LastAssistTime; }
            set { this._LastAssistTime = value; }
        }

        public float LastAssistTaskTime
        {
            get { return this._LastAssistTaskTime; }
            set { this._LastAssistTaskTime = value; }
        }

        public bool CheatAssistEnabled
        {
            get { return this._CheatAssistEnabled; }
            set { this._CheatAssistEnabled = value; }
        }

        public bool CheckIconEnabled
        {
            get { return this._CheckIconEnabled; }
            set { this._CheckIconEnabled = value; }
        }

        /// <summary>
        /// Decides whether the next customer should need an assist. It first collects the occasions
        /// open to the player in the current boutique: those reached by level and not starting
        /// deactivated, or unlocked through an unlock item. BoutiqueId 0 counts for every boutique.
        /// With no such occasion it returns false, even when the cheat is on.
        /// </summary>
        public bool NeedAssist(int assistTaskCount)
        {
            List<Occasions> occasions = new List<Occasions>();

            foreach(var o in this.UserDataService.OccasionList)
            {
                if((this.UserDataService.UserData.UserLevel >= o.Level && o.StartsDeactivated == false) || this.UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(o.UnlockType), o.OccasionId))
                {
                    if (o.BoutiqueId == 0 || o.BoutiqueId == GameController.Instance.CurrentBoutiqueId)
                    {
                        occasions.Add(o);
                    }
                }
            }

            int occasionCount = occasions.Count();

            if(occasionCount == 0)
            {
                occasions.Clear();

                return false;
            }

            if (CheatAssistEnabled)
                return true;

            // Lazy start of both timers: on the first check the elapsed time is zero, so an assist
            // is due only after a full interval.
            if (LastAssistTime == 0)
                LastAssistTime = this.UserDataService.GameTime;

            if (LastAssistTaskTime == 0)
                LastAssistTaskTime = this.UserDataService.GameTime;

            // While an assist is already pending (HasAssist), no new one is requested.
            if (!HasAssist)
            {
                // When assist tasks are waiting, the task timer is tried first and, once due,
                // flags GameController.AssistTask for the next customer. Otherwise the normal
                // timer decides, and it clears that flag.
                if (assistTaskCount > 0)
                {
                    if (LastAssistTaskSuccessful)
                    {
                        if (this.UserDataService.GameTime - LastAssistTaskTime >= SuccessAssistTaskInterval())
                        {
                            GameController.Instance.AssistTask = true;
                            return true;
                        }
                    }
                    else
                    {
                        if (this.UserDataService.GameTime - LastAssistTaskTime >= FailAssistTaskInterval())
                        {
                            GameController.Instance.AssistTask = true;
                            return true;
                        }
                    }

                    return getNormalAssistNeed();
                }
                else
                {
                    return getNormalAssistNeed();
                }
            }
            return false;
        }

        /// <summary>
        /// Resets GameController.AssistTask first, so a customer built after a normal assist
        /// decision is not a task customer.
        /// </summary>
        private bool getNormalAssistNeed()
        {
            GameController.Instance.AssistTask = false;

            // Below the level's assist cap, the plain interval applies.
            if (this.UserDataService.UserData.SuccessfulAssistCount < this.UserDataService.CurrentLevelConfig.MaxAssistCap)
            {
                if (LastAssistSuccessful)
                {
                    if (this.UserDataService.GameTime - LastAssistTime >= SuccessAssistInterval())
                        return true;
                }
                else
                {
                    if (this.UserDataService.GameTime - LastAssistTime >= FailAssistInterval())
                        return true;
                }
            }
            else
            {
                // Once the count reaches the level cap, the interval is multiplied by 2 to the
                // power (count − VIP cap + 1). With a VIP cap of 4 and 5 successful assists the
                // factor is 2^2 = 4, so the VIP-adjusted interval is four times as long. If the
                // VIP cap exceeds the count, the exponent can be zero or negative and the factor
                // is one or less.
                if (LastAssistSuccessful)
                {
                    if (this.UserDataService.GameTime - LastAssistTime >= SuccessAssistInterval() * (float)Math.Pow(2, (this.UserDataService.UserData.SuccessfulAssistCount - this.UserDataService.getVipAssistCap(this.UserDataService.CurrentVIPLevelConfig.VipLevel, this.UserDataService.CurrentLevelConfig.MaxAssistCap)) + 1))
                        return true;
                }
                else
                {
                    if (this.UserDataService.GameTime - LastAssistTime >= FailAssistInterval() * (float)Math.Pow(2, (this.UserDataService.UserData.SuccessfulAssistCount - this.UserDataService.getVipAssistCap(this.UserDataService.CurrentVIPLevelConfig.VipLevel, this.UserDataService.CurrentLevelConfig.MaxAssistCap)) + 1))
                        return true;
                }
            }
            return false;
        }

        public bool HasAssist
        {
            get { return this._HasAssist; }
            set { this._HasAssist = value; }
        }

        public bool LastAssistSuccessful
        {
            get { return this._LastAssistSuccessful; }
            set { this._LastAssistSuccessful = value; }
        }

        public bool LastAssistTaskSuccessful
        {
            get { return this._LastAssistTaskSuccessful; }
            set { this._LastAssistTaskSuccessful = value; }
        }
        #endregion

        /// <summary>
        /// The character is removed from the list first, then its AI is stopped, then its component
        /// goes back to the pool through DespawnCustomer.
        /// </summary>
        public void RemoveCustomer(OmgCharacter c)
        {
            _characterList.Remove(c);
            c.DespawnAI();
            c.Despawn(DespawnCustomer);
        }

        /// <summary>
        /// Each character goes back through the pool matching its type. The list and the staff
        /// manager are cleared together so they stay in step, and first, as RemoveCustomer does:
        /// the list's views rebuild their cells from the characters left, which must not be
        /// despawned yet.
        /// </summary>
        public void RemoveAllCharacters()
        {
            var characters = _characterList.ToList();
            _characterList.Clear();
            _staffManager.ClearAll();
            foreach (OmgCharacter c in characters)
            {
                // The AI's equipment group is cleared before the AI itself is despawned.
                var ai = c.GetAI<CharacterAIModel>();
                ai.ClearCharacterEquipmentGroup();

                c.DespawnAI();

                // Staff and customers share one pool, so this choice only selects which wrapper is
                // called.
                if (c.IsStaff())
                    c.Despawn(DespawnStaff);
                else
                    c.Despawn(DespawnCustomer);
            }
        }

        #region Staff Management
        /// <summary>
        /// Loads every owned staff whose BoutiqueId matches or is 0, so boutique-independent staff
        /// appear in every boutique. Each one is added through the CharacterService that
        /// GameController holds.
        /// </summary>
        public void LoadStaffByBoutiqueId(int boutiqueId)
        {
            var characterList = _userDataService.UserCharacterList.Where(x => x.Character.BoutiqueId == boutiqueId || x.Character.BoutiqueId == 0).ToList();

            foreach (var c in characterList)
            {
                GameController.Instance.CharacterService.AddStaff(c);
            }
        }

        public int GetStaffCount()
        {
            int count = 0;
            foreach (OmgCharacter c in _characterList)
            {
                if (c.IsStaff())
                {
                    count += 1;
                }
            }

            return count;
        }

        /// <summary>
        /// Registers the staff in both the shared list and the staff manager, then starts its AI at
        /// a random free grid position rather than at the spawn point.
        /// </summary>
        public void AddStaff(UserCharacter uc)
        {
            var staff = new StaffCharacter(uc, SpawnStaff, _solvavoService, _userDataService, EquipmentController.EquipmentQualityEnum.BOUTIQUE);
            _characterList.Add(staff);
            _staffManager.AddStaff(staff);

            var pos = BaseGridSystem.Instance.GetRandomFreePosition();
            staff.StartAI(pos, GameController.Instance.Entrance.position);

            // Staff added while characters are hidden stay invisible until ShowCharacters.
            if(!_shouldSpawnCustomers)
            {
                staff.ShowCharacter(false);
            }
        }

        /// <summary>
        /// Returns true once a UserCharacter exists for the id, that is, once the staff is owned.
        /// </summary>
        public bool HasUserUnlockStaff(int charId)
        {
            var character = _userDataService.GetUserCharacterByCharacterId(charId);

            if (character != null)
            {
                return true; // already had the staff
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless the character exists, has type "staff" and is not yet owned. Inside
        /// one database transaction it creates the UserCharacter row and appends it to the cached
        /// list. It then writes one worn-item row per default item, so the new staff starts out
        /// wearing its default outfit.
        /// </summary>
        public void CreateStaff(int charId)
        {
            var c = _userDataService.GetCharacter(charId);
            var character = _userDataService.GetUserCharacterByCharacterId(charId);

            if(c != null)
            {
                if (c.CharacterType == "staff")
                {
                    if (HasUserUnlockStaff(charId))
                        return;

                        _userDataService.Connection.RunInTransaction(() =>
                        {
                            var newStaff = new UserCharacter()
                            {
                                CharacterId = charId,
                                Character = c
                            }.Create();

                            _userDataService.UserCharacterList.Add(newStaff);

                        var itemList = _userDataService.GetItemListForCharacter(c.CharacterId);
                        foreach (var i in itemList)
                        {
                            // Links each worn item to newStaff.UserCharacterId, taken from the
                            // object that Create returned.
                            new UserCharacterWornItem()
                            {
                                UserCharacterId = newStaff.UserCharacterId,
                                ItemId = i.ItemId,
                            }.Create();
                        }

                        // don't want to create staff in other boutique; staff will be created in the other boutique when the game loads there
                        if (c.BoutiqueId == GameController.Instance.CurrentBoutiqueId)
                            AddStaff(newStaff);
                    });
                }
            }
        }

        #endregion

        /// <summary>
        /// Marks every character as leaving, records Time.time as its AI's disable time and hides
        /// it. It also blocks customer spawning and character selection until ShowCharacters runs.
        /// </summary>
        public void HideCharacters()
        {
            _shouldSpawnCustomers = false;
            CanSelectCharacter = false;

            foreach (OmgCharacter c in _characterList)
            {
                c.OnNormalLeave = true;
                c.OnNormalEnterAgain = false;
                c.GetAI<CharacterAIModel>().OnDisableTime = Time.time;
                c.ShowCharacter(false);
            }
            IsShowingChataracter = false;
        }

        /// <summary>
        /// Reverses HideCharacters: spawning is allowed again, selection follows the argument, and
        /// each character is flagged as entering again.
        /// </summary>
        public void ShowCharacters(bool canSelectCharacter = true)
        {
            _shouldSpawnCustomers = true;
            CanSelectCharacter = canSelectCharacter;

            foreach (OmgCharacter c in _characterList)
            {
                c.ShowCharacter(true);
                c.OnNormalEnterAgain = true;
                c.OnNormalLeave = false;
            }
            IsShowingChataracter = true;
        }

        /// <summary>
        /// The count includes staff, so with a maximum of 10 and 3 staff only 7 customers fit.
        /// </summary>
        public bool CanSpawnCustomer()
        {
            return _shouldSpawnCustomers && (_characterList.Count < _userDataService.GetMaxCharacter());
        }

        /// <summary>
        /// Destroys the GameObjects outright instead of returning them to the pool, then leaves
        /// both lists null; call it last.
        /// </summary>
        public void Destroy()
        {
            foreach (OmgCharacter c in _characterList)
            {
                if (c.CharacterComponent && c.CharacterComponent.gameObject)
                    UnityEngine.Object.Destroy(c.CharacterComponent.gameObject);
            }

            foreach (DialogCharacter dc in _dialogCharacterList)
            {
                if (dc.CharacterComponent && dc.CharacterComponent.gameObject)
                    UnityEngine.Object.Destroy(dc.CharacterComponent.gameObject);
            }

            _characterList = null;
            _dialogCharacterList = null;
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool CanDoNormalAction
        {
            get { return _canDoNormalAction; }
            set {
                _canDoNormalAction = value;
                RaisePropertyChanged(() => CanDoNormalAction);
            }
        }

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public CharacterChangeEvent CharacterChangeEvent
        {
            get {
                if (_characterChangeEvent == null) {
                    _characterChangeEvent = new CharacterChangeEvent();
                }
                return _characterChangeEvent;
            }
        }

        public void RequestStaffTask(StaffTask staffTask)
        {
            _staffManager.RequestStaffTask(staffTask);
        }

        public StaffCharacter GetStaffByCharacterId(int characterId)
        {
            return _staffManager.GetStaffCharacter(characterId);
        }

        /// <summary>
        /// Dialog characters are built at DIALOG quality and recorded so that RemoveDialogCharacter
        /// and Destroy can reach them.
        /// </summary>
        public DialogCharacter CreateDialogCharacter(int characterId, DialogCharacter.DialogPosition p)
        {
            var dialogCharacter = new DialogCharacter(characterId, SpawnDialogCharacter, _solvavoService, _userDataService, p, EquipmentController.EquipmentQualityEnum.DIALOG);
            _dialogCharacterList.Add(dialogCharacter);

            return dialogCharacter;
        }

        public OrthographicCharacter CreateOthographicCharacter(int characterId, DialogCharacter.DialogPosition p)
        {
            var dialogCharacter = new OrthographicCharacter(characterId, SpawnDialogCharacter, _solvavoService, _userDataService, p, EquipmentController.EquipmentQualityEnum.DIALOG);
            _dialogCharacterList.Add(dialogCharacter);
            return dialogCharacter;
        }

        /// <summary>
        /// This overload passes an explicit cloth list to the constructor along with the character
        /// id.
        /// </summary>
        public DialogCharacter CreateDialogCharacter(int characterId, List<string> clothList, DialogCharacter.DialogPosition p)
        {
            var dialogCharacter = new DialogCharacter(characterId, clothList, SpawnDialogCharacter, _solvavoService, _userDataService, p, EquipmentController.EquipmentQualityEnum.DIALOG);
            _dialogCharacterList.Add(dialogCharacter);
            return dialogCharacter;
        }

        /// <summary>
        /// Resets the character to empty before returning it to the pool, then drops it from the
        /// list.
        /// </summary>
        public void RemoveDialogCharacter(DialogCharacter dc)
        {
            dc.ResetToEmpty();
            dc.Despawn(DespawnDialogCharacter);
            _dialogCharacterList.Remove(dc);
        }

        public void RemoveOrthographicCharacter(OrthographicCharacter dc)
        {
            dc.ResetToEmpty();
            dc.Despawn(DespawnDialogCharacter);
            _dialogCharacterList.Remove(dc);
        }

        /// <summary>
        /// For an owned staff, returns the ids of the items it currently wears. For anyone else,
        /// including staff not yet owned, returns the character's default item ids, or an empty
        /// list when that item list is null.
        /// </summary>
        public List<string> GetCharacterWearingIds(int cId)
        {
            var character = _userDataService.GetCharacter(cId);
            var userCharacter = _userDataService.GetUserCharacterByCharacterId(character.CharacterId);

            if (character.CharacterType == "staff" && userCharacter != null)
            {
                var staffWornItems = _userDataService.GetUserCharacterWornItemList(userCharacter);
                return staffWornItems.Select(x => x.ItemId.ToString()).ToList();
            }
            else
            {
                var itemList = _userDataService.GetItemListForCharacter(character.CharacterId);

                if(itemList != null)
                    return itemList.Select(x => x.ItemId.ToString()).ToList();
            }

            return new List<string>();
        }

        /// <summary>
        /// Makes the same choice as GetCharacterWearingIds but returns each item's
        /// AppLibrary3DAssetId; worn items are looked up through GetItem first.
        /// </summary>
        public List<string> GetCharacterWearingAssetIds(int cId)
        {
            var character = _userDataService.GetCharacter(cId);
            var userCharacter = _userDataService.GetUserCharacterByCharacterId(character.CharacterId);

            if (character.CharacterType == "staff" && userCharacter != null)
            {
                var staffWornItems = _userDataService.GetUserCharacterWornItemList(userCharacter);
                return staffWornItems.Select(x => _userDataService.GetItem(x.ItemId).AppLibrary3DAssetId.ToString()).ToList();
            }
            else
            {
                var itemList = _userDataService.GetItemListForCharacter(character.CharacterId);

                if (itemList != null)
                    return itemList.Select(x => x.AppLibrary3DAssetId.ToString()).ToList();
            }

            return new List<string>();
        }

        public UserDataService UserDataService
        {
            get { return _userDataService; }
        }

        /// <summary>
        /// Returns an empty Reward with index 0 for a null character. An assist-task customer
        /// always yields the coin bonus. Otherwise a weighted roll picks cash, gem, XP or ticket
        /// from the customer's chances, and index reports the slot chosen.
        /// </summary>
        public UserDataService.Reward HelpShopper(OmgCharacter c, out int index)
        {
            UserDataService.Reward r = new UserDataService.Reward();
            index = 0;

            // Null check for assisting a null character
            if (c == null)
            {
                return r;
            }

            if (c.AssistTask)
            {
                index = 0;
                r.ShopperAssistCoinGain = this.UserDataService.assistCoinsBonus(c);
            }
            else
            {
                float c2 = 0f;
                float total_spin_chance = c.CashChance + c.GemChance + c.XPChance + c.TicketChance;
                List<float> amount_chance = new List<float>();
                amount_chance.Add(c.CashChance);
                amount_chance.Add(c.GemChance);
                amount_chance.Add(c.XPChance);
                amount_chance.Add(c.TicketChance);
                // With chances 50, 20, 20 and 10 the total is 100. A roll of 65 passes the running
                // sum 50 and stops at 70, so index is 1. If every chance is zero, the roll is 0
                // and index 0 wins.
                float randomChance = Random.Range(0f, total_spin_chance);
                for (int i = 0; i < amount_chance.Count; i++)
                {
                    c2 += amount_chance[i];
                    if (randomChance <= c2)
                    {
                        index = i;
                        break;
                    }
                }

                r.ShopperAssistCoinGain = 0;
                r.ShopperAssistXpGain = 0;

                // Only index 0 (coins) and index 2 (XP) set a gain here; for 1 and 3 both gains
                // stay zero and the caller gets just the index.
                if (index == 0)
                    r.ShopperAssistCoinGain = this.UserDataService.assistCoinsBonus(c);
                else if (index == 2)
                    r.ShopperAssistXpGain = this.UserDataService.assistXPBonus(c);
            }

            return r;
        }


        public List<CharacterView> CharacterViewList
        {
            get { return _characterViewList; }
        }

        /// <summary>
        /// Views register here so that UpdateCharacterViewModelState and the lookups below can
        /// reach them; a view registered twice is held twice.
        /// </summary>
        public void RegisterCharacterView(CharacterView characterView)
        {
            _characterViewList.Add(characterView);
        }

        public void UnregisterCharacterView(CharacterView characterView)
        {
            _characterViewList.Remove(characterView);
        }

        public void UpdateCharacterViewModelState()
        {
            foreach (CharacterView c in _characterViewList)
            {
                c.ViewModel.UpdateButton();
            }
        }

        /// <summary>
        /// Returns the first registered view whose character matches, or null.
        /// </summary>
        public CharacterView GetCharacterView(int characterId)
        {
            return _characterViewList.FirstOrDefault(x => x.Character.CharacterId == characterId);
        }
        public CharacterView GetCharacterViewByCharacterCount(int characterCount)
        {
            return _characterViewList.FirstOrDefault(x => x.Character.CharacterCount == characterCount);
        }
    }
}
