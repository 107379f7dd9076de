using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneTests : GameTest
{
    /// <summary>
    /// Restarting must rebuild the audio manager and restart the song with a single live event
    /// instance; then leaving to music select must load song select and drop the note manager.
    /// </summary>
    [Fact]
    public void RestartPlaysGamePlayAgainAndMusicSelectGoesToSongSelect()
    {
        Play(3);
        Run(2f);
        var first = AudioManager.Instance;
        Press(KeyCode.Escape);
        Scenes.Click("Restart");
        Engine.Step(Frame);
        Engine.Step(Frame);
        // Unity's overloaded inequality shows that restart created a new manager instance.
        Assert.True(AudioManager.Instance != first);
        Assert.InRange(MusicTime, 0f, 20f);
        RuntimeManager.StudioSystem.getEvent("event:/Songs/Track3", out var song);
        song.getInstanceList(out var playing);
        // A single instance means the restarted song did not leave the earlier playback running.
        Assert.Single(playing);
        Press(KeyCode.Escape);
        Scenes.Click("MusicSelect");
        Engine.Step(Frame);
        Assert.NotNull(GameObject.Find("camImage"));
        Assert.Null(GameObject.Find("NoteManager"));
    }

    [Fact]
    public void SongEndGoesToSongSelectOnce()
    {
        int loads = 0;
        // Counts only loads of the SongSelect scene, so the test can check that the song's end
        // triggers exactly one load, between 29.5 and 31 seconds of play.
        Action<Scene, LoadSceneMode> count = (scene, mode) => loads += scene.name == "SongSelect" ? 1 : 0;
        SceneManager.sceneLoaded += count;
        try
        {
            Play(3);
            Run(29.5f);
            Assert.Equal(0, loads);
            Run(1.5f);
            Assert.Equal(1, loads);
            Assert.NotNull(GameObject.Find("camImage"));
        }
        finally
        {
            // Unsubscribing keeps this counter from hearing scene loads in later tests.
            SceneManager.sceneLoaded -= count;
        }
    }

    [Fact]
    public void CameraFramesShowOnRawImageAndTheLastCarriesOverToSongSelect()
    {
        var listener = new TcpListener(IPAddress.Loopback, 12345);
        listener.Start();
        // The server waits on this event after each frame, for up to five seconds, so the test
        // controls when the next frame is sent.
        var resume = new ManualResetEventSlim();
        Task.Run(() =>
        {
            using var client = listener.AcceptTcpClient();
            foreach (var frame in new[] { "frame1.png", "frame2.png" }.Select(f => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, f))))
            {
                // Each frame is a four-byte length from BitConverter followed by the PNG bytes.
                client.GetStream().Write(BitConverter.GetBytes(frame.Length).Concat(frame).ToArray());
                resume.Wait(5000); // the server pauses after each frame
            }
            client.GetStream().Write(BitConverter.GetBytes(100).Concat(new byte[10]).ToArray()); // cut short
        });
        try
        {
            Play(3);
            StepUntil(() => Shown("RawImage")?.rect.width == 64f);
            var first = Shown("RawImage");
            var clock = Stopwatch.StartNew();
            Run(1f);
            Assert.InRange(clock.ElapsedMilliseconds, 0, 1000); // frames go on while the server pauses
            resume.Set();
            StepUntil(() => Shown("RawImage").rect.width == 32f);
            // Unity's overloaded equality treats a destroyed sprite as null.
            Assert.True(first == null); // the last frame's sprite is destroyed
            StepUntil(() => log.ToString().Contains("수신 루프 종료됨"));
            SceneManager.LoadScene("SongSelect");
            Engine.Step(Frame);
            Assert.Equal(24f, Shown("camImage").rect.height);
        }
        finally
        {
            // Stopping the listener releases port 12345 even when an assertion fails.
            listener.Stop();
        }
    }

    static Sprite Shown(string target) => GameObject.Find(target).GetComponent<SpriteRenderer>().sprite;

    static void StepUntil(Func<bool> done)
    {
        // Steps frames until the condition holds or five seconds of wall time pass; the assert
        // after the loop turns a timeout into a test failure.
        for (var clock = Stopwatch.StartNew(); !done() && clock.ElapsedMilliseconds < 5000;) Engine.Step(Frame);
        Assert.True(done());
    }
}
