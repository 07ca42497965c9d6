// Stand-in for the Polljoy SDK's audio helpers (PJAudioClipAsyncTaskLsitener, PJSaveAudioClipToWav).
using System;
using System.IO;
using UnityEngine;

public interface PJAudioClipAsyncTaskLsitener
{
    void taskCompletedCallback(AudioClip clip);
    void taskFailedCallback(string error);
}

public static class PJSaveAudioClipToWav
{
    /// <summary>Writes the clip's samples as a 16-bit PCM WAV file.</summary>
    public static void Save(string filename, AudioClip clip)
    {
        var samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        using (var w = new BinaryWriter(File.Create(filename)))
        {
            int bytes = samples.Length * 2;
            w.Write(new[] { 'R', 'I', 'F', 'F' }); w.Write(36 + bytes); w.Write(new[] { 'W', 'A', 'V', 'E' });
            w.Write(new[] { 'f', 'm', 't', ' ' }); w.Write(16); w.Write((short)1); w.Write((short)clip.channels);
            w.Write(clip.frequency); w.Write(clip.frequency * clip.channels * 2); w.Write((short)(clip.channels * 2)); w.Write((short)16);
            w.Write(new[] { 'd', 'a', 't', 'a' }); w.Write(bytes);
            foreach (var s in samples) w.Write((short)(Math.Clamp(s, -1f, 1f) * short.MaxValue));
        }
    }
}
