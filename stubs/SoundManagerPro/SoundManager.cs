// Stand-in for Sound Manager Pro: records the sound effects played.
using System.Collections.Generic;
using UnityEngine;

public delegate void SongCallBack();

public enum SoundDuckingSetting { DoNotDuck }

public static class SoundManager
{
    /// <summary>Every clip played, in order (host side).</summary>
    public static readonly List<AudioClip> Played = new List<AudioClip>();

    public static void PlaySFX(AudioClip clip, bool looping = false, float delay = 0f, float volume = float.MaxValue, float pitch = float.MaxValue,
        Vector3 location = default, SongCallBack runOnEndFunction = null, SoundDuckingSetting duckingSetting = SoundDuckingSetting.DoNotDuck,
        float duckVolume = 0f, float duckPitch = 1f)
    {
        Played.Add(clip);
    }
}
