/*
 * Fans analytics calls out from one entry point to a list of collectors that the constructor
 * copies and keeps. Each logging method forwards its call to the collectors in list order through
 * List.ForEach. Events with a parameter dictionary take a separate path when an event logging
 * service is held. The A/B-test and unlock helpers build a small dictionary and send it down that
 * same parameterized event path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SellaZo.Models.DB;

namespace EvdaFen.Diagnostics
{
    /// <summary>
    /// Fans every logging call out to each collector in list order (events with parameters go to
    /// the event logging service when there is one); one collector throwing stops the rest from
    /// receiving that call.
    /// </summary>
    public abstract class StatisticsCollectingService:IStatisticsCollectable
    {
        /// <summary>
        /// Copies the sequence into a new list, so later changes to the caller's collection do not
        /// change who receives calls; a null sequence makes the List constructor throw
        /// ArgumentNullException.
        /// </summary>
        protected StatisticsCollectingService(IEnumerable<IStatisticsCollectable> statisticsCollectables,EventLoggingService eventLoggingService=null)
        {
            StatisticsCollectables = new List<IStatisticsCollectable>(statisticsCollectables);
            this.EventLoggingService = eventLoggingService;
    
            for (int i = 0; i < StatisticsCollectables.Count; i++)
            {
                Debug.Log(i + ":" + StatisticsCollectables[i].GetType());
            }
        }

        // Convenience constructor to create an EventLoggingService
        protected StatisticsCollectingService(IEnumerable<IStatisticsCollectable> statisticsCollectables, IEnumerable<IEventLoggable> eventLoggables, Dictionary<string, object> defaultParams = null)
        {
            StatisticsCollectables = new List<IStatisticsCollectable>(statisticsCollectables);
            // Unlike the other constructor, this one always builds an event logging service, so
            // parameterized events from this instance never reach the collectors directly.
            EventLoggingService = new EventLoggingService(eventLoggables, defaultParams);
        }

        /// <summary>
        /// The order of this list is the order in which collectors are called.
        /// </summary>
        List<IStatisticsCollectable> StatisticsCollectables { get; set; }

        /// <summary>
        /// Null only when the first constructor got no service; LogEvent with a dictionary checks
        /// it to pick its path.
        /// </summary>
        EventLoggingService EventLoggingService;
 



        protected virtual  void AddDefaultParams(Dictionary<string, object> param=null)
        {

        }
        public void LogABTestGroup(string ABTestName, string GroupName)
        {
            // Both keys go into a fresh dictionary, so Add cannot hit a duplicate key here.
            var param = new Dictionary<string, object>();
            param.Add ("ABTestName", ABTestName);
            param.Add ("GroupName", GroupName);

            LogEvent ("ABTestGroup", param);  
        }
        public void LogRemoveUnlockedDealItem(UserUnlockItem item)
        {
            Debug.Log ("LogRemoveUnlockedDealItem");
            // item must be non-null; its unlock type and id become the two event parameters.
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["unlock_type"]=item.UnlockType;
            param["unlock_id"]=item.UnlockId; 
            LogEvent("remove_unlock_deal_item",param);
        }
        /// <summary>
        /// The same dictionary instance reaches every collector, so a collector that adds keys to
        /// it changes what later collectors receive.
        /// </summary>
        public void LogEvent(string eventName, Dictionary<string, object> parameters)
        {
            // An event logging service takes the event, with its default parameters, in place of
            // the collectors (the setup lists its one collector in both).
            if (EventLoggingService != null)
                EventLoggingService.LogEvent(eventName, parameters);
            else
                StatisticsCollectables.ForEach(x=>x.LogEvent (eventName, parameters));
        }

        public void LogEvent(string eventName, string jsonString="")
        {
            // This overload goes straight to the collectors; the event logging service takes no
            // part in it.
            StatisticsCollectables.ForEach (x => x.LogEvent (eventName, jsonString));
        }

        public void LogIAP(string sku, IapState state, IapType type, Dictionary<string, object> param = null, string receipt = "", bool isUsingLocalCurrency = false)
        {
            StatisticsCollectables.ForEach(x=>x.LogIAP(sku,state,type,param,receipt,isUsingLocalCurrency));
        }

        public void LogApplicationLaunched(Dictionary<string, object> param = null, Action<string, bool> callback = null)
        {
            // The callback is handed to each collector, so it may be invoked once for every
            // collector that calls it.
            StatisticsCollectables.ForEach(x => x.LogApplicationLaunched(param,callback));
        
        }

        public void LogSession()
        {
            StatisticsCollectables.ForEach(x => x.LogSession());
        }

        public void LogLevelUp(int level, Dictionary<string, object> param = null)
        {
            StatisticsCollectables.ForEach(x=>x.LogLevelUp(level,param));
        }
       



    }
}
