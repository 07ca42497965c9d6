// Stand-in for the engine's AudioClip (UnityEngine): a clip's name, format and samples; there is no sound.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        /// <summary>
        /// The stream argument is ignored in this stub, and the clip only ever holds zeros.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_data = new float[lengthSamples * channels] };
        }
        /// <summary>
        /// Always copies zeros here, since this stub stores no sound, unlike a Unity clip.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            int from = offsetSamples * channels;
            if (from < m_data.Length) Array.Copy(m_data, from, data, 0, Math.Min(data.Length, m_data.Length - from));
            return true;
        }
    }
}
