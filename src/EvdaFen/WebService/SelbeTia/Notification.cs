/*
 * Sends friend-request and state-notification calls to web services, and checks whether a date
 * range encloses a fixed moment. Each request method builds a new service object and fills a
 * Conditions set with the given ids. It then attaches a handler that only logs one field of the
 * JSON reply and calls Commit on the returned request. checktime and both static fields share now,
 * which is set once when the class's static fields are first initialized.
 */
using UnityEngine;
using System;
using EvdaFen.Net.Datamodel;
using EvdaFen.Net.Protocol;

namespace EvdaFen.WebService.SelbeTia
{
public class Notification : MonoBehaviour {
	/// <summary>
	/// Captured once for the process, so every later call to checktime measures against this
	/// instant rather than the current clock.
	/// </summary>
	public static DateTime now = DateTime.Now;
	/// <summary>
	/// The "u" pattern gives yyyy-MM-dd HH:mm:ssZ, so the first ten characters are the date part
	/// alone.
	/// </summary>
	public static string formattedNow = now.ToString("u").Substring(0, 10);		//got YYYY-MM-DD only

	public bool checktime(string starttime, string endtime){		//to confirm whether a valid date or not
		bool checkResult = false;

		// Parses with the current culture; a string it cannot read throws FormatException before
		// any comparison is made.
		DateTime starttimeConv = Convert.ToDateTime (starttime);
		DateTime endtimeConv = Convert.ToDateTime (endtime);

		// Both bounds are strict, so a starttime or an endtime exactly equal to now yields false.
		if (DateTime.Compare (starttimeConv, now) < 0 && DateTime.Compare (endtimeConv, now) > 0) {		//starttime would better be earlier than the time now and the endtime would better be later than the time now;
						Debug.Log ("Valid dateTime");
						checkResult = true;
		} else {
						Debug.Log ("Invalid dateTime");
						checkResult = false;
		}
		return checkResult;
	}

	public void AddFriendNotification(int request_from_id, int request_to_id){
		FriendRequestWebService friendRequestWebService = new FriendRequestWebService ();
		DataModel.Conditions conditions = new DataModel.Conditions ();
		conditions.Add ("request_from_id", request_from_id);
		conditions.Add ("request_to_id", request_to_id);
		DataModel.JsonResponseHandler jsonResponseHandler = (JsonResponse jsonResponse, DataModelRequest dataModelRequest) => 
		{
			// Only selbetia_notification_id is read from the response, which is the id that
			// DelFriendNotification later needs.
			Debug.Log ("      Response:   " + JsonResponse.ExtractJsonDataAsString(jsonResponse, "selbetia_notification_id"));
		};
		// The method returns nothing, so the notification id in the reply is only visible through
		// the log line in the handler.
		friendRequestWebService.ActionAdd (conditions, jsonResponseHandler).Commit ();
	}

	public void ConfirmFriendRequest(int request_from_id, int request_to_id){
		FriendRequestWebService friendRequestWebService = new FriendRequestWebService ();
		DataModel.Conditions conditions = new DataModel.Conditions ();
		conditions.Add ("request_from_id", request_from_id);
		conditions.Add ("request_to_id", request_to_id);

		Debug.Log ("                              " + conditions);
		DataModel.JsonResponseHandler jsonResponseHandler = (JsonResponse jsonResponse, DataModelRequest dataModelRequest) => 
		{
			Debug.Log ("      Response:   " + JsonResponse.ExtractJsonDataAsString (jsonResponse, "result")); 
		};

		friendRequestWebService.ActionConfirmFriendRequest (conditions, jsonResponseHandler).Commit ();
	}

	/// <summary>
	/// Takes the receiving user's id together with a notification id of the kind
	/// AddFriendNotification's reply reports.
	/// </summary>
	public void DelFriendNotification(int request_to_id, int selbetia_notification_id){
		FriendRequestWebService friendRequestWebService = new FriendRequestWebService ();		
		DataModel.Conditions conditions = new DataModel.Conditions ();
		conditions.Add ("request_to_id", request_to_id);
		conditions.Add("selbetia_notification_id", selbetia_notification_id);
		DataModel.JsonResponseHandler jsonResponseHandler = (JsonResponse jsonResponse, DataModelRequest dataModelRequest) => 
		{
			Debug.Log ("Response came back!!!:" + JsonResponse.ExtractJsonDataAsString (jsonResponse, "result"));
		};
		friendRequestWebService.ActionDelete (conditions, jsonResponseHandler).Commit ();

	}

	/// <summary>
	/// The date string is passed through unchanged as a condition; no format is checked here.
	/// </summary>
	public void DelStateNotification(int selbetia_user_id, int selbetia_notification_id, string date){
		EventUpdateNotificationWebService eventUpdateNotificationWebService = new EventUpdateNotificationWebService ();		
		DataModel.Conditions conditions = new DataModel.Conditions ();
		conditions.Add("selbetia_user_id", selbetia_user_id);
		conditions.Add("selbetia_notification_id", selbetia_notification_id);
		conditions.Add("date", date);
		DataModel.JsonResponseHandler jsonResponseHandler = (JsonResponse jsonResponse, DataModelRequest dataModelRequest) => 
		{
			Debug.Log ("Response came back!!!:" + JsonResponse.ExtractJsonDataAsString (jsonResponse, "result"));
		};
		eventUpdateNotificationWebService.ActionDeleteRecord (conditions, jsonResponseHandler).Commit ();
		
	}
}
}
