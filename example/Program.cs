// The start: plays the Unity engine's part. Unity would load the scenes, which are not in this
// project, so GamePlay and SongSelect are built here in code with the Inspector's values.
// Arguments: song index and difficulty (0 and Normal when left out). Lines on standard input: a key
// (d, f, j, k, escape) taps it, "d down" holds it, "d up" lets it go; "click Restart" or
// "click MusicSelect" clicks that pause-menu button while it is shown. End of input quits.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    // The pause-menu buttons' On Click, as wired in the Inspector.
    static readonly Dictionary<string, Action<GamePlayButtonManager>> clicks = new Dictionary<string, Action<GamePlayButtonManager>>
    {
        ["Restart"] = manager => manager.Restart(),
        ["MusicSelect"] = manager => manager.MusicSelect()
    };

    public static void Start(int song, NoteManager.Difficulty difficulty)
    {
        SelectedSongData.SelectedSongIndex = song; // as the song select screen would
        Engine.RegisterScene("GamePlay", () => BuildGamePlay(difficulty));
        Engine.RegisterScene("SongSelect", () => Add<SpriteRenderer>("camImage"));
        SceneManager.LoadScene("GamePlay");
    }

    public static void Click(string button)
    {
        if (clicks.TryGetValue(button, out var click) && GameObject.Find(button) != null)
            click(UnityEngine.Object.FindObjectOfType<GamePlayButtonManager>());
    }

    static void BuildGamePlay(NoteManager.Difficulty difficulty)
    {
        Add<AudioManager>("AudioManager");
        Add<InputHandler>("InputHandler");
        Add<NoteJudgeManager>("NoteJudgeManager");
        var notes = Add<NoteManager>("NoteManager");
        (notes.lanesize, notes.lanewidth, notes.spawnxpos, notes.difficulty) = (4, 1f, 0.5f, difficulty);
        (notes.targetypos, notes.spawnypos) = (-4f, 6f);
        Set(notes, "traveltime", 1500f);
        Set(notes, "notePrefabs", Enumerable.Range(0, 4).Select(NotePrefab).ToArray());
        var effects = Add<AnimationManager>("AnimationManager");
        var coolbomb = Engine.Prefab("Coolbomb");
        coolbomb.AddComponent<Animator>();
        var trackGlow = Engine.Prefab("TrackGlow");
        trackGlow.AddComponent<SpriteRenderer>();
        Set(effects, "coolbombPrefab", coolbomb);
        Set(effects, "trackGlowPrefab", trackGlow);
        var buttons = Add<GamePlayButtonManager>("GamePlayButtonManager");
        Set(buttons, "buttons", clicks.Keys.Select(name => new GameObject(name)).ToArray());
        Add<GamePlaySceneManager>("GamePlaySceneManager");
        Add<ImageReceiver_GamePlay>("ImageReceiver");
        Add<SpriteRenderer>("RawImage");
    }

    static GameObject NotePrefab(int lane)
    {
        var note = Engine.Prefab("Note" + lane);
        note.tag = "Note";
        note.AddComponent<SpriteRenderer>().size = new Vector2(1f, 1f);
        note.AddComponent<NoteMover>();
        note.AddComponent<NoteJudger>();
        return note;
    }

    static T Add<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    // A [SerializeField] private field, set as the Inspector would.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}

public static class Program
{
    static volatile bool ended;

    static void Main(string[] args)
    {
        int song = args.Length > 0 ? int.Parse(args[0]) : 0;
        var difficulty = args.Length > 1 ? Enum.Parse<NoteManager.Difficulty>(args[1], true) : NoteManager.Difficulty.Normal;
        Console.WriteLine($"▶ GamePlay: song {song}, {difficulty}");
        Scenes.Start(song, difficulty);
        var lines = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Enqueue(line);
            ended = true;
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        var last = TimeSpan.Zero;
        var taps = new List<KeyCode>();
        while (!ended || !lines.IsEmpty)
        {
            foreach (var key in taps) Engine.SetKey(key, false);
            taps.Clear();
            while (lines.TryDequeue(out var line))
            {
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "click") Scenes.Click(words[1]);
                else if (words.Length > 0 && Enum.TryParse(words[0], true, out KeyCode key))
                {
                    Engine.SetKey(key, words.Length == 1 || words[1] == "down");
                    if (words.Length == 1) taps.Add(key);
                }
            }
            var now = clock.Elapsed;
            Engine.Step((float)(now - last).TotalSeconds);
            last = now;
            Thread.Sleep(16);
        }
        Engine.Quit();
    }
}
