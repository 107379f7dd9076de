using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays GamePlay through the example's scene set-up, with frames stepped by the test; the log is
/// what the scripts print, and every object is destroyed after each test.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const float Frame = 1f / 60f;
    protected readonly StringWriter log = new StringWriter();

    protected GameTest() => Console.SetOut(log);

    public void Dispose() => Engine.Quit();

    protected static float MusicTime => AudioManager.Instance.GetMusicTime();

    // Loads GamePlay at the end of the first frame; the song starts with the second.
    protected static void Play(int song, NoteManager.Difficulty difficulty = NoteManager.Difficulty.Normal)
    {
        Scenes.Start(song, difficulty);
        Engine.Step(Frame);
        Engine.Step(Frame);
    }

    protected static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += Frame) Engine.Step(Frame);
    }
}
