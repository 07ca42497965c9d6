/*
 * Moves cross-promo quests from CrossPromoService into the game's quest list, popup queue and
 * slide storage. Init must run first to create the underlying service. CheckTargetQuestComeIn must
 * run before FinishQuest, ResetCrossPromo or slide conversion: it supplies the QuestService they
 * use and registers FinishQuest as that service's cross-promo callback. A greeted quest whose
 * target is already done is held in _finishedData until CheckHaveFinishData completes it and
 * queues the farewell.
 */
using EvdaFen.Diagnostics;
using EvdaFen.SelbeTia;
using System;
using System.Collections.Generic;
using SellaZo;
using SellaZo.Models.DB;

namespace SellaZo.Services {
/// <summary>
/// Bridges the SelbeTia cross-promo quests into the game's own quest and slideshow systems.
/// </summary>
public class OmgCrossPromoService
{
	private String _token;
	private CrossPromoService _crossPromoService;
	private string uid;
	private QuestService _questService;
	/// <summary>
	/// Every slide built from cross-promo data carries this slideshow id, and the converted list is
	/// stored under it.
	/// </summary>
	public const int CrossPromoSlideShowId = -1;
	/// <summary>
	/// Set by CheckTargetQuestComeIn when the greeted quest's target is already finished or
	/// rewarded, and cleared at the start of each such check.
	/// </summary>
	private ClientQuestData _finishedData;
	private int _finishTargetQuestId;

	public OmgCrossPromoService(StatisticsCollector stat)
	{
		this.uid = stat.DeviceUniqueId;
	}
	
	public void Init()
	{
		_crossPromoService = new CrossPromoService();
		_crossPromoService.InitSelbetiaDB();
	}
	
	public List<ClientQuestData> GetAcceptedQuestList()
	{
		return _crossPromoService.GetAcceptedQuestList(true);
	}
	
	public List<ClientQuestData> GetInitialQuestList()
	{
		return _crossPromoService.GetInitialQuestList();
	}
	
	public void ResetCrossPromo(System.Action callback)
	{
		// Each listed client quest id is removed from the quest database before the cross-promo
		// reset is requested. _questService must already be set.
		int[] targetClientQuestIdList = new int[] { 8 };
		foreach (int targetClientQuestId in targetClientQuestIdList)
		{
			_questService.RemoveQuestFromDB(targetClientQuestId);
		}
		
		_crossPromoService.ResetCrossPromoQuest(callback);
	}
	
	public void AcceptCrossPromo(int qid, System.Action<bool> callback)
	{
		_crossPromoService.AcceptQuest(qid, callback);
	}
	
	public void RewardCrossPromo(int qid, System.Action<bool> callback)
	{
		_crossPromoService.RewardQuest(qid, callback);
	}
	
	public void FinishQuestEvent(int clientQuestId)
	{
		// The event is sent with an empty callback, so the caller does not wait for its result.
		_crossPromoService.FinishEvent(CrossPromoService.CrossPromoEventState.EVENT_FINISH_TARGET_QUEST, clientQuestId, delegate(bool success) { } );
	}
	
	public string GetTargetAppUrl(string app)
	{
		return _crossPromoService.GetTargetAppUrl(app);
	}
	
	public static void DetachSelbeTiaDB()
	{
		CrossPromoService.DetachSelbeTiaDB();
	}
	
	public void CheckTargetQuestComeIn(QuestService questService)
	{
		questService.CrossPromoFinishQuest = FinishQuest;
		
		this._finishedData = null;
		this._questService = questService;
		
		// Only the first unread accepted quest is handled per call. The loop breaks after it, and
		// HasRead is set even when that quest has no greeting slides.
		var acceptedQuestList = _crossPromoService.GetAcceptedQuestList(true);
		if (acceptedQuestList != null && acceptedQuestList.Count > 0)
		{
			foreach (var data in acceptedQuestList)
			{
				if (data.HasRead == false)
				{
					if (data.GreetingSlideList.Count > 0)
					{
						AddSlideToNormalSystem(data, "greeting");
						GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.CrossPromoGreeting);
						
						// The target quest is added if absent and then looked up again, so
						// findQuest reflects the newly added quest.
						OmgQuest findQuest = questService.GetQuest(data.TargetClientQuestId);
						if (findQuest == null)
						{
							questService.AddQuest(data.TargetClientQuestId, false, false);
						}
						
						findQuest = questService.GetQuest(data.TargetClientQuestId);
						if (findQuest != null)
						{
							if (findQuest.IsFinished() || findQuest.IsRewarded())
							{
								_finishedData = data;
							}
						}
             
						StateService.Instance.GoToPopupState();
					}
					
					data.HasRead = true;
					break;
				}
			}
		}
	}
	
	public void CheckHaveFinishData(System.Action callback)
	{
		if (this._finishedData != null)
		{
			// On success the farewell slides and popup are queued. The callback runs in both
			// outcomes, and runs at once when nothing is pending.
			_crossPromoService.FinishQuest(_finishedData.QuestId, delegate(bool success) { 
				if (success)
				{
					AddSlideToNormalSystem(_finishedData, "farewell");
					GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.CrossPromoFarewell);
				}
         
				if (callback != null) 
				{
					callback();
				}
			}
			);
		}
		else
		{
			if (callback != null) callback();
		}
	}
	
	public int FinishTargetQuestId { get { return _finishTargetQuestId; } }
	
	/// <summary>
	/// Reports the finish event, then finds the first accepted quest aimed at this client quest. It
	/// queues that quest's farewell slides, records the id for FinishTargetQuestId, and finishes
	/// the quest on the cross-promo side without waiting for the result.
	/// </summary>
	public void FinishQuest(int questId)
	{
		FinishQuestEvent(questId);
      
		var acceptedQuestList = _crossPromoService.GetAcceptedQuestList(true);
		if (acceptedQuestList != null && acceptedQuestList.Count > 0)
		{
			foreach (var data in acceptedQuestList)
			{
				if (data.TargetClientQuestId == questId)
				{
					AddSlideToNormalSystem(data, "farewell");
					_finishTargetQuestId = questId;
					_crossPromoService.FinishQuest(data.QuestId, delegate(bool success) { });
					break;
				}
			}
		}
	}
	
	public void AddSlideToNormalSystem(ClientQuestData data, string type = "opening")
	{
		if (data == null)
		{
			return;
		}

		List<CrossPromoSlide> clientSlideList = null;
		// An unrecognised type leaves the list null, so nothing is stored.
		if (type == "opening")
		{
			clientSlideList = data.OpeningSlideList;
		}
		else if (type == "greeting")
		{
			clientSlideList = data.GreetingSlideList;
		}
		else if (type == "farewell")
		{
			clientSlideList = data.FarewellSlideList;
		}
		else if (type == "closing")
		{
			clientSlideList = data.ClosingSlideList;
		}
		
		
		List<Slide> slideList = new List<Slide>();
		if (clientSlideList != null)
		{
			// Orders start at 1 and follow list order, so three slides get 1, 2 and 3. An avatar
			// name with no matching character gives character id 0.
			int order = 1;
			foreach (var clientSlide in clientSlideList)
			{
				Slide slide = new Slide();
				slide.SlideshowId = OmgCrossPromoService.CrossPromoSlideShowId;
				slide.SlideId = 0;
				slide.Position = "left";
				slide.Target = "character";
				Character character = _questService.UserDataService.GetCharacterByName(clientSlide.Avatar);
				slide.TargetCharacterId = (character == null) ? 0 : character.CharacterId;
				slide.Order = order;
				slide.Content = clientSlide.Content;
				slide.FaceAnimationAssetId = clientSlide.FaceAnimId;
				slide.BodyAnimationAssetId = clientSlide.BodyAnimId;
				order++;
				slideList.Add(slide);
			}
			
			_questService.UserDataService.AddSlideListForCrossPromo(OmgCrossPromoService.CrossPromoSlideShowId, slideList);
		}
	}
}
}
