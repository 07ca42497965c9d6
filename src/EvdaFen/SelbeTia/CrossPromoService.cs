using System;
using System.Collections.Generic;
using SelbeTia.Models.DB;
using UnityEngine;

namespace EvdaFen.SelbeTia
{
	/// <summary>
	/// Cross promo service.
	/// </summary>
	public class CrossPromoService
	{
		
		/// <summary>
		/// To prepare the SelbeTia DB.
		/// </summary>
		public void InitSelbetiaDB()
		{
			GlobalData.InitSelbeTiaDB();
		}
		
		/// <summary>
		/// Empty until Init's callback arrives; calls made before then do nothing and never invoke
		/// their callback.
		/// </summary>
		private string token = string.Empty;
		/// <summary>
		/// Init the cross promo quest exchange from the server.
		/// </summary>
		/// <param name='deviceUniqueId'>
		/// Device unique identifier.
		/// </param>
		/// <param name='bundleIdentifier'>
		/// Bundle identifier.
		/// </param>
		/// <param name='withQuestState'>
		/// With quest state.
		/// </param>
		/// <param name='callback'>
		/// Callback.
		/// </param>
		public void Init(string deviceUniqueId, string bundleIdentifier, bool withQuestState, Action callback = null)
		{
			// The token is stored before the caller's callback runs, so the callback can call the
			// other methods at once.
			SelbeTiaQuest.Init2(deviceUniqueId, 1, bundleIdentifier, "0", withQuestState, (string token) => {
				this.token = token;
				if (callback != null)
					callback();
			} );
		}
		
		/// <summary>
		/// Setups the full quest list.
		/// </summary>
		/// <param name='callback'>
		/// Callback.
		/// </param>
		public void SetupFullQuestList(Action callback)
		{
			if (!string.IsNullOrEmpty(token)) {
				SelbeTiaQuest.GetQuestState(token, callback);
			}
		}
		
		/// <summary>
		/// Accepts the quest.
		/// </summary>
		/// <param name='iqid'>
		/// Iqid.
		/// </param>
		/// <param name='callback'>
		/// Callback.
		/// </param>
		public void AcceptQuest(int iqid, Action<bool> callback)
		{
			if (!string.IsNullOrEmpty(token)) {
				SelbeTiaQuest.AcceptCrossPromoQuest(token, iqid, callback);
			}
		}
		
		/// <summary>
		/// Finishes the quest.
		/// </summary>
		/// <param name='iqid'>
		/// Iqid.
		/// </param>
		/// <param name='callback'>
		/// Callback.
		/// </param>
		public void FinishQuest(int iqid, Action<bool> callback)
		{
			if (!string.IsNullOrEmpty(token)) {
				SelbeTiaQuest.FinishCrossPromoQuest(token, iqid, (bool success) => {
					callback(success);
				} );
			}
		}
		
		/// <summary>
		/// Rewards the quest and set the state.
		/// </summary>
		/// <param name='iqid'>
		/// Iqid.
		/// </param>
		/// <param name='callback'>
		/// Callback.
		/// </param>
		public void RewardQuest(int iqid, Action<bool> callback)
		{
			if (!string.IsNullOrEmpty(token)) {
				SelbeTiaQuest.RewardCrossPromoQuest(token, iqid, callback);
			}
		}
		
		/// <summary>
		/// Gets the full quest list.
		/// </summary>
		/// <returns>
		/// The full quest list.
		/// </returns>
		public List<ClientQuestData> GetFullQuestList()
		{
			return QuestManager.Instance.GetQuestList(true);
		}
		
		/// <summary>
		/// Gets the initial quest list.
		/// </summary>
		/// <returns>
		/// The initial quest list.
		/// </returns>
		public List<ClientQuestData> GetInitialQuestList()
		{
			return QuestManager.Instance.GetQuestList(false);
		}
		
		/// <summary>
		/// Gets the accepted quest list.
		/// </summary>
		/// <returns>
		/// The accepted quest list.
		/// </returns>
		/// <param name='needFilter'>
		/// Whether the list is filtered.
		/// </param>
		public List<ClientQuestData> GetAcceptedQuestList(bool needFilter = true)
		{
			return QuestManager.Instance.GetAcceptedQuestList(needFilter);
		}
		
		/// <summary>
		/// Gets the completed quest list.
		/// </summary>
		/// <returns>
		/// The completed quest list.
		/// </returns>
		public List<ClientQuestData> GetCompletedQuestList()
		{
			return QuestManager.Instance.GetCompletedQuestList();
		}
		
		
		/// <summary>
		/// Event type for evenet callback.
		/// </summary>
		public enum CrossPromoEventState {
			/// <summary>
			/// The event finish tutorial.
			/// </summary>
			EVENT_FINISH_TUTORIAL,
			/// <summary>
			/// The event level up.
			/// </summary>
			EVENT_LEVEL_UP,
			/// <summary>
			/// The event finish target quest.
			/// </summary>
			EVENT_FINISH_TARGET_QUEST,
		}
		
		
		/// <summary>
		/// Finishes the current event. For example the action finishing tutorial of level 1.
		/// </summary>
		/// <param name='state'>
		/// Event type.
		/// </param>
		/// <param name='event_value'>
		/// Event value.
		/// </param>
		/// <param name='callback'>
		/// Callback.
		/// </param>
		public void FinishEvent(CrossPromoEventState state, int event_value, Action<bool> callback)
		{
			if (!string.IsNullOrEmpty(token)) {
				SelbeTiaQuest.FinishEvent(token, (int)state, event_value, callback);
			}
		}
		
		
		/// <summary>
		/// Resets the cross promo quest. Only use on developer study
		/// </summary>
		/// <param name='callback'>
		/// Callback.
		/// </param>
		public void ResetCrossPromoQuest(Action callback)
		{
			ClientQuestData.ResetQuestHasRead();
			// Unlike the other calls, this one is sent even when the token is still empty.
			SelbeTiaQuest.ResetCrossPromoQuest(token, callback);
		}
		
		/// <summary>
		/// Detaches the SelbeTia DB.
		/// </summary>
		public static void DetachSelbeTiaDB()
		{
			GlobalData.DetachSelbeTiaDB();
		}
		
		public string GetTargetAppUrl (string app)
		{
			var info = AppsPriorityManager.Instance.GetAppsInfoByName(app);
			// Throws when no app has this short form.
			return info.AndroidPath;
		}
	}
}
