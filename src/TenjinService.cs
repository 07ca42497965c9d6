/*
 * Static gate in front of the Tenjin SDK: InitializeTenjin stores an access token in a new
 * singleton, and every other call forwards to Tenjin.getInstance with that token as the API key.
 * Until a non-empty token is set, Connect, SendEvent and Transaction silently do nothing.
 * EnableSendEvent additionally blocks events and transactions but not Connect.
 */
using System;

public class TenjinService
{
	private static TenjinService _instance;
	//可以自定义
	private string accessToken = string.Empty;
	//enable send event
	public static bool EnableSendEvent = true;
	//初始化Service
	public static void InitializeTenjin(string token)
	{
		// Each call replaces the singleton, so the last token wins; a null or empty token leaves
		// IsInited returning false.
		_instance = new TenjinService ();
		_instance.accessToken = token;
    }
	//是否初始化Tenjin
	public static bool IsInited()
	{
		if (_instance != null && !string.IsNullOrEmpty (_instance.accessToken)) {
			return true;
		} else {
			return false;

		}
	}

	//Used by Tenjin SDK Connect
	public static void Connect()
	{
		if (_instance != null && !string.IsNullOrEmpty (_instance.accessToken)) {
			BaseTenjin tenjin = Tenjin.getInstance (_instance.accessToken);
			tenjin.Connect ();
		}
	}

	public static bool IsOrganicUser()
	{
		// Always false; no SDK state is consulted.
		return false;
	}

	//Send Event
	public static void SendEvent(String eventName)
	{
		if (_instance != null && !string.IsNullOrEmpty (_instance.accessToken) && EnableSendEvent) {
			BaseTenjin tenjin = Tenjin.getInstance (_instance.accessToken);
			tenjin.SendEvent (eventName);
		}
	}

	//Send Event With Value
	public static void SendEvent(String eventName, int eventValue)
	{
		if (_instance != null && !string.IsNullOrEmpty (_instance.accessToken) && EnableSendEvent) {
			BaseTenjin tenjin = Tenjin.getInstance (_instance.accessToken);
			// The int is turned into a string, so both value overloads end in the same SDK call.
			tenjin.SendEvent (eventName, eventValue.ToString());
		}
	}

	//Send Event With Value
	public static void SendEvent(String eventName, String eventValue)
	{
		if (_instance != null && !string.IsNullOrEmpty (_instance.accessToken) && EnableSendEvent) {
			BaseTenjin tenjin = Tenjin.getInstance (_instance.accessToken);
			tenjin.SendEvent (eventName, eventValue);
		}
	}
	//MMP Transaction
	public static void Transaction(
		string productId,
		string currencyCode,
		int quantity,
		double unitPrice,
		string transactionId,
		string receipt,
		string signature)
	{
		if (_instance != null && !string.IsNullOrEmpty (_instance.accessToken) && EnableSendEvent) {
			BaseTenjin tenjin = Tenjin.getInstance (_instance.accessToken);
			tenjin.Transaction (productId, currencyCode, quantity, unitPrice, transactionId, receipt, signature);
		} 
	}
}
