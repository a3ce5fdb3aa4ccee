using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Sound effects. There is no audio device on the stand-in host, so each sound is logged.
/// </summary>
public class SoundManager
{
    private static readonly SoundManager instance = new SoundManager();

    public static SoundManager Instance
    {
        get { return instance; }
    }

    public void GainRankOrUnit() { Play(); }

    public void PlayRouletteStart() { Play(); }

    public void PlayRouletteLeverClick() { Play(); }

    public void PlayRouletteWin() { Play(); }

    public void PlayRouletteLight() { Play(); }

    public void PlayRewardMenuCounting() { Play(); }

    private static void Play([CallerMemberName] string name = null)
    {
        Debug.Log("Sound: " + name);
    }
}
