/*
 * Steps the GamePlay scene and checks four things: the selected song starts and reports its
 * length, a song index with no song keeps the music at 0 and logs a warning, Escape freezes both
 * music and scaled time, and a sound effect leaves one live event instance.
 */
using FMODUnity;
using UnityEngine;
using Xunit;

public class AudioTests : GameTest
{
    [Fact]
    public void SelectedSongPlaysWhenGamePlayStarts()
    {
        Play(3);
        Run(1f);
        Assert.InRange(MusicTime, 900f, 1100f);
        Assert.Equal(30000, AudioManager.Instance.GetMusicLength());
    }

    [Fact]
    public void SongIndexOutOfRangePlaysNoneAndWarns()
    {
        Play(10);
        Run(1f);
        Assert.Equal(0f, MusicTime);
        Assert.Equal(120000, AudioManager.Instance.GetMusicLength());
        Assert.Contains("유효하지 않은 곡 인덱스", log.ToString());
    }

    [Fact]
    public void EscapePausesMusicAndGameTimeUntilThreeRealSecondsAfterTheSecondEscape()
    {
        Play(3);
        Run(1f);
        Press(KeyCode.Escape);
        Assert.NotNull(GameObject.Find("Restart"));
        float paused = MusicTime;
        Run(2f);
        Assert.Equal(paused, MusicTime);
        Assert.Equal(0f, Time.timeScale);
        Press(KeyCode.Escape);
        Assert.Null(GameObject.Find("Restart"));
        // The game is still frozen 2.9 s after the second Escape and running 0.2 s later, so play
        // resumes about 3 s after that Escape; because timeScale stays 0 all the while, that wait
        // can only be counted on the unscaled clock.
        Run(2.9f);
        Assert.Equal(paused, MusicTime);
        Assert.Equal(0f, Time.timeScale);
        Run(0.2f);
        Assert.Equal(1f, Time.timeScale);
        Run(0.5f);
        Assert.True(MusicTime > paused);
    }

    [Fact]
    public void PlaySFXPlaysTheSoundEffectsEvent()
    {
        Play(3);
        AudioManager.Instance.PlaySFX(SFX.GameStart);
        RuntimeManager.StudioSystem.getEvent("event:/GameStart", out var sfx);
        sfx.getInstanceList(out var playing);
        Assert.Single(playing);
    }
}
