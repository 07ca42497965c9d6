/*
 * Stores notification settings as 0 or 1 ints in PlayerPrefs, saving on every write, and exposes
 * them as bool properties. Asked and allowed default to false; each reminder kind defaults to true
 * until set. ScheduleNotifications does nothing unless notifications are allowed, and then only
 * logs the five reminder flags. CancelNotifications only logs.
 */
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
		// An unset key reads as not yet asked.
		get { return GetFlag(UserConfigKey.IsAskedNotication, false); }
		set { SetFlag(UserConfigKey.IsAskedNotication, value); }
	}

	public bool IsAllowNotification
	{
		get { return GetFlag(UserConfigKey.IsAllowNotification, false); }
		set { SetFlag(UserConfigKey.IsAllowNotification, value); }
	}

	public bool IsScheduleMysteryBoxNotication
	{
		// Reminder kinds default to true, so a player who has never changed them gets all of them
		// once notifications are allowed.
		get { return GetFlag(UserConfigKey.IsScheduleMysteryBoxNotication, true); }
		set { SetFlag(UserConfigKey.IsScheduleMysteryBoxNotication, value); }
	}

	public bool IsScheduleFirstStockNotification
	{
		get { return GetFlag(UserConfigKey.IsScheduleFirstStockNotication, true); }
		set { SetFlag(UserConfigKey.IsScheduleFirstStockNotication, value); }
	}

	public bool IsScheduleAllStockNotification
	{
		get { return GetFlag(UserConfigKey.IsScheduleAllStockNotication, true); }
		set { SetFlag(UserConfigKey.IsScheduleAllStockNotication, value); }
	}

	public bool IsScheduleChallengeResultNotification
	{
		get { return GetFlag(UserConfigKey.IsScheduleChallengeResultNotication, true); }
		set { SetFlag(UserConfigKey.IsScheduleChallengeResultNotication, value); }
	}

	public bool IsScheduleChallengeStartNotification
	{
		get { return GetFlag(UserConfigKey.IsScheduleChallengeStartNotication, true); }
		set { SetFlag(UserConfigKey.IsScheduleChallengeStartNotication, value); }
	}

	public void ScheduleNotifications()
	{
		// While notifications are not allowed, nothing happens, not even the log line.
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
		// Only a stored 1 reads as true. Any other stored number reads as false, so a stored 2
		// gives false even when the default is true.
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}

	static void SetFlag(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
		// Saved at once, so a choice survives the app closing right after it is made.
		PlayerPrefs.Save();
	}
}
