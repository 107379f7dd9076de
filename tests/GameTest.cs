using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
    protected static readonly KeyCode[] Keys = { KeyCode.D, KeyCode.F, KeyCode.J, KeyCode.K };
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

    // Steps frames until the music reaches the given time in ms.
    protected static void StepTo(float ms)
    {
        for (int i = 0; i < 5000 && MusicTime < ms; i++)
            Engine.Step(Math.Clamp((ms - MusicTime) / 1000f, 0.0005f, Frame));
    }

    // A tap: the key is down for one frame of no length.
    protected static void Press(KeyCode key)
    {
        Engine.SetKey(key, true);
        Engine.Step(0f);
        Engine.SetKey(key, false);
    }

    protected static GameObject[] Notes() => GameObject.FindGameObjectsWithTag("Note");
    protected static NoteData Data(GameObject note) => note.GetComponent<NoteJudger>().noteData;
    protected static GameObject Find(NoteData data) => Notes().FirstOrDefault(note => Data(note) == data);

    // The earliest spawned note that fits, stepping frames until one spawns.
    protected static NoteData Next(Func<NoteData, bool> fits)
    {
        for (int i = 0; i < 3600; i++, Engine.Step(Frame))
        {
            var data = Notes().Select(Data).Where(fits).OrderBy(d => d.hittime).FirstOrDefault();
            if (data != null) return data;
        }
        throw new Xunit.Sdk.XunitException("no such note spawned");
    }

    // The hit effect of a lane.
    protected static Animator Effect(int lane) => ((Animator[])typeof(AnimationManager)
        .GetField("coolbombAnimator", BindingFlags.Instance | BindingFlags.NonPublic)
        .GetValue(UnityEngine.Object.FindObjectOfType<AnimationManager>()))[lane];
}
