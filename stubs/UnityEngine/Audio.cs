// Stand-in for the engine's audio (UnityEngine): AudioSource and AudioClip hold values; a played clip "plays" for its length in game time.
using System;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, OGGVORBIS = 14, WAV = 20, MPEG = 13 }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        float[] m_data = new float[0];
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public bool isReadyToPlay { get { return true; } }
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
        public bool preloadAudioData { get { return true; } }
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_data = new float[lengthSamples * channels] };
        }
        public bool GetData(float[] data, int offsetSamples) { Array.Copy(m_data, offsetSamples * channels, data, 0, Math.Min(data.Length, Math.Max(0, m_data.Length - offsetSamples * channels))); return true; }
        public bool SetData(float[] data, int offsetSamples) { Array.Copy(data, 0, m_data, offsetSamples * channels, Math.Min(data.Length, Math.Max(0, m_data.Length - offsetSamples * channels))); return true; }
    }

    public sealed class AudioSource : Behaviour
    {
        float m_playStart = -1f;
        bool m_paused;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool bypassEffects { get; set; }
        public float time { get { return m_playStart < 0f ? 0f : Time.time - m_playStart; } set { m_playStart = Time.time - value; } }
        public bool isPlaying { get { return m_playStart >= 0f && !m_paused && clip != null && (loop || time < clip.length); } }
        public void Play() { m_playStart = Time.time; m_paused = false; }
        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay) { m_playStart = Time.time + delay; m_paused = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_playStart = -1f; }
        public void Pause() { m_paused = true; }
        public void UnPause() { m_paused = false; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
