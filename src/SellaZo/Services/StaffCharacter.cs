/*
 * Builds a staff character from a stored user character. It loads that character's item list as
 * DefaultItems, resolves the items it wears, drops base and skin categories, and then initializes
 * and equips with what remains. It also hands out staff tasks one at a time from an enumerator.
 * SyncItems applies the same base and skin filter before delegating to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Solvavo;
using SellaZo.Models.DB;
using SellaZo.Services;

namespace SellaZo.Services
{
    public class StaffCharacter : OmgCharacter {

        private UserCharacter _userCharacter;
        private UserDataService _userDataService;
        private IEnumerator<StaffTask> _currentStaffTask;

        public StaffCharacter(UserCharacter uc, Func<CharacterComponent> spawnCharacter, AssetSolvavoService aes, UserDataService userDataService, EquipmentController.EquipmentQualityEnum equipmentQuality = EquipmentController.EquipmentQualityEnum.BOUTIQUE) {
            _userDataService = userDataService;
            var itemList = userDataService.GetItemListForCharacter(uc.CharacterId).ToList();
            var userCharacterWornItemList = userDataService.GetUserCharacterWornItemList(uc).ToList();
            // Each worn record is resolved to its Item through the data service by ItemId.
            var equipedItemList = userCharacterWornItemList.Select(x => userDataService.GetItem(x.ItemId)).ToList();
            // Base and skin items are left out here and in SyncItems, so they never reach the
            // equipment calls.
            equipedItemList = equipedItemList.Where(x => x.CategoryId != (int)EquipmentController.EquipmentCategory.BASE && x.CategoryId != (int)EquipmentController.EquipmentCategory.SKIN).ToList();
            DefaultItems = itemList;
            _userCharacter = uc;
            // The EquipmentController calls come after Init, which receives the same filtered
            // list.
            Init(CharacterType.Staff, spawnCharacter, uc.Character, aes, equipedItemList, equipmentQuality);
            EquipmentController.EquipAllItems(equipedItemList, true);
            EquipmentController.ReloadJsonItems(CosmeticPart.All);
            EquipmentController.AdjustHeelHeight();
        }

        public UserCharacter UserCharacter { get { return _userCharacter; } }

        public List<Item> DefaultItems { get; private set; }

        public void SetStaffTasks(IEnumerable<StaffTask> staffTasks) {
            // Replaces any earlier sequence; a lazy sequence produces each task only when
            // GetNextStaffTask asks for it.
            _currentStaffTask = staffTasks.GetEnumerator();
        }

        public StaffTask GetNextStaffTask() {
            if (_currentStaffTask == null) {
                return null;
            }

            // Returns null before SetStaffTasks and once the sequence is exhausted; each call
            // consumes one task.
            return _currentStaffTask.MoveNext() ? _currentStaffTask.Current : null;
        }

        public override CosmeticPart SyncItems(IEnumerable<Item> items, bool refreshAllMaterial = true)
        {
            var equipedItemList = items.Where(x => x.CategoryId != (int)EquipmentController.EquipmentCategory.BASE && x.CategoryId != (int)EquipmentController.EquipmentCategory.SKIN).ToList();
            return base.SyncItems(equipedItemList, refreshAllMaterial);
        }
    }
}
