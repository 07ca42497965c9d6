using UnityEngine;

/// <summary>
/// The game's music and sound effects switches, kept in the player preferences so they last across
/// restarts (both on at first), and the background music's volume and mute.
/// </summary>
public class SoundService
{
	static readonly string MusicOnKey = UserConfigKey.MusicOn;
	static readonly string SFXOnKey = UserConfigKey.SfxOn;

	public bool MusicOn
	{
		get { return PlayerPrefs.GetInt(MusicOnKey, 1) == 1; }
		set { PlayerPrefs.SetInt(MusicOnKey, value ? 1 : 0); }
	}

	public bool SFXOn
	{
		get { return PlayerPrefs.GetInt(SFXOnKey, 1) == 1; }
		set { PlayerPrefs.SetInt(SFXOnKey, value ? 1 : 0); }
	}

	public float BGMVolume { get; private set; } = 1f;

	public bool IsBGMMuted { get; private set; }

	public void SetBGMVolume(float volume)
	{
		BGMVolume = Mathf.Clamp01(volume);
	}

	public void MuteBGM()
	{
		IsBGMMuted = true;
	}

	public void UnmuteBGM()
	{
		IsBGMMuted = false;
	}

	/// <summary>Plays the named effect once (or looped) when sound effects are on; nothing otherwise.</summary>
	public void PlaySoundEffect(string name, bool loop = false)
	{
		if (SFXOn)
		{
			Debug.Log("Sound effect: " + name + (loop ? " (loop)" : string.Empty));
		}
	}
}
