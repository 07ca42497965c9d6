using UnityEngine;

/// <summary>
/// Keeps the player's notification choices (asked, allowed, and which reminders to schedule) in
/// the player preferences. The device's local notification service is not part of this build, so
/// scheduling and cancelling only report what would be scheduled.
/// </summary>
public class NotificationController : MonoBehaviour
{
	public bool IsAskedNotification
	{
		get { return GetFlag("IsAskedNotification", false); }
		set { SetFlag("IsAskedNotification", value); }
	}

	public bool IsAllowNotification
	{
		get { return GetFlag("IsAllowNotification", false); }
		set { SetFlag("IsAllowNotification", value); }
	}

	public bool IsScheduleMysteryBoxNotication
	{
		get { return GetFlag("IsScheduleMysteryBoxNotication", true); }
		set { SetFlag("IsScheduleMysteryBoxNotication", value); }
	}

	public bool IsScheduleFirstStockNotification
	{
		get { return GetFlag("IsScheduleFirstStockNotification", true); }
		set { SetFlag("IsScheduleFirstStockNotification", value); }
	}

	public bool IsScheduleAllStockNotification
	{
		get { return GetFlag("IsScheduleAllStockNotification", true); }
		set { SetFlag("IsScheduleAllStockNotification", value); }
	}

	public bool IsScheduleChallengeResultNotification
	{
		get { return GetFlag("IsScheduleChallengeResultNotification", true); }
		set { SetFlag("IsScheduleChallengeResultNotification", value); }
	}

	public bool IsScheduleChallengeStartNotification
	{
		get { return GetFlag("IsScheduleChallengeStartNotification", true); }
		set { SetFlag("IsScheduleChallengeStartNotification", value); }
	}

	public void ScheduleNotifications()
	{
		if (!IsAllowNotification)
			return;
		Debug.Log(string.Format("NotificationController: mystery box {0}, first stock {1}, all stock {2}, challenge result {3}, challenge start {4}",
			IsScheduleMysteryBoxNotication, IsScheduleFirstStockNotification, IsScheduleAllStockNotification,
			IsScheduleChallengeResultNotification, IsScheduleChallengeStartNotification));
	}

	public void CancelNotifications()
	{
		Debug.Log("NotificationController: notifications cancelled");
	}

	static bool GetFlag(string key, bool defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}

	static void SetFlag(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
		PlayerPrefs.Save();
	}
}
