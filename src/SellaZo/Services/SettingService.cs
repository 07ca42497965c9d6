/*
 * Gives access to the StyleGroup rows stored through the UserDataService database connection. On
 * first use, the full StyleGroup table is read into a list and kept, and later lookups by id
 * search that in-memory list. The UserDataService must be passed in at construction because every
 * query goes through its Connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using System.Linq.Expressions;
using UnityEngine;
using SellaZo.Models.DB;


namespace SellaZo.Services
{
    public class SettingService : MvxNotifyPropertyChanged
    {
        public bool WaitingToInitialize;
        public static float TimePeriod = 8f;
        private Action<int> OnMysterySetUpdated;
        private List<StyleGroup> _StyleGroupList;
        private int _FirstItemIdToGet = 2845;
        private int _FirstGemAmount = 5;
        private string _TimerKey = "MysteryServiceTimer";

        public SettingService(UserDataService uds)
        {
            UserDataService = uds;
        }

        public SQLite.ITableQuery<StyleGroup> GetStyleGroupTable()
        {
            return UserDataService.Connection.Table<StyleGroup>();
        }

        public UserDataService UserDataService
        {
            get;private set;
        }
        public List<StyleGroup> StyleGroupTypeList
        {
            get{                
                // The table is read only once, so rows added to the database later are not seen by
                // this instance.
                if(_StyleGroupList==null)
                {
                    _StyleGroupList = GetStyleGroupTable().ToList();;
                }

                return _StyleGroupList;
            }
        }

        private void Log(string s){
        }

        public StyleGroup GetStyleGroupById(int id)
        {
            // Returns the first StyleGroup with a matching id, or null when none matches.
            return StyleGroupTypeList.Where(x=>x.StyleGroupId == id).FirstOrDefault();
        }
    }
}
