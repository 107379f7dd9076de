/*
 * Plays song 3 and checks what happens to its notes. Chart notes must reach the target line on
 * time, long notes must be sized by their length, and a lane must never overlap two notes. Hard
 * must spawn more notes than SuperEasy. Taps are judged by their distance from the hit time and by
 * lane, long notes are cleared or failed on release, and a held key lights its track. A note left
 * ten seconds past its hit time must be removed. GameTest's Next and StepTo find notes and set the
 * music to exact times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NoteTests : GameTest
{
    [Fact]
    public void ChartNotesFallToTheTargetLineOnTimeAndLanesNeverHoldTwo()
    {
        Play(3, NoteManager.Difficulty.Hard);
        var seen = new HashSet<NoteData>();
        var onTime = new HashSet<NoteData>();
        // 1740 frames cover about 29 s of music, so the check after the loop excuses notes due
        // from 28900 ms, which may reach the line only after the loop ends.
        for (int i = 0; i < 29 * 60; i++)
        {
            Engine.Step(Frame);
            foreach (var note in Notes())
            {
                var data = Data(note);
                seen.Add(data);
                // On time means that on one frame the music is within 9 ms of the hit time and the
                // note is within 0.1 units of the target height, -4.
                if (Math.Abs(data.hittime - MusicTime) < 9f && Math.Abs(note.transform.position.y - -4f) < 0.1f) onTime.Add(data);
                // Long notes are as tall as their length at the fall speed of 10 units in 1500 ms.
                if (data.endtime > 0) Assert.Equal((data.endtime - data.hittime) * 10f / 1500f, note.GetComponent<SpriteRenderer>().size.y, 3);
            }
        }
        Assert.True(seen.Count >= 50, $"{seen.Count} notes");
        Assert.DoesNotContain(seen, d => d.hittime < 28900 && !onTime.Contains(d));
        foreach (var lane in seen.GroupBy(d => d.lanenum).Select(g => g.OrderBy(d => d.hittime).ToList()))
            for (int i = 1; i < lane.Count; i++)
                Assert.True(lane[i].hittime >= Math.Max(lane[i - 1].endtime, lane[i - 1].hittime + 200));
    }

    [Fact]
    public void HardMakesMoreNotesThanSuperEasy()
    {
        int Count(NoteManager.Difficulty difficulty)
        {
            Play(3, difficulty);
            var seen = new HashSet<NoteData>();
            for (int i = 0; i < 600; i++, Engine.Step(Frame)) seen.UnionWith(Notes().Select(Data));
            // Quitting between the two runs clears the scene, so the second Play starts with no
            // notes left from the first.
            Engine.Quit();
            return seen.Count;
        }
        Assert.True(Count(NoteManager.Difficulty.Hard) > Count(NoteManager.Difficulty.SuperEasy));
    }

    [Fact]
    public void PerfectAndGoodRemoveTheNoteWithTheLargeAndSmallEffect()
    {
        Play(3);
        var first = Next(d => d.endtime == 0);
        StepTo(first.hittime);
        // StepTo lands on the hit time itself, so this tap is 0 ms off and must be a Perfect; the
        // second tap, 75 ms late, must still be a Good.
        Press(Keys[first.lanenum]);
        Assert.Null(Find(first));
        Assert.True(Effect(first.lanenum).GetBool("playlarge"));
        // Pressed late, so that no earlier note of the lane is still in the window.
        var second = Next(d => d.endtime == 0 && d.hittime > first.hittime);
        StepTo(second.hittime + 75);
        Press(Keys[second.lanenum]);
        Assert.Null(Find(second));
        Assert.True(Effect(second.lanenum).GetBool("playsmall"));
    }

    [Fact]
    public void MissKeepsTheNoteAndOutsideTheWindowOrInAnotherLaneNothingIsJudged()
    {
        Play(3);
        var note = Next(d => d.endtime == 0);
        StepTo(note.hittime - 200);
        // A tap 200 ms early must judge nothing, and a tap 125 ms early must give a Miss, so the
        // window's early edge lies between the two.
        Press(Keys[note.lanenum]);
        Assert.DoesNotContain("Miss!", log.ToString());
        StepTo(note.hittime - 125);
        Press(Keys[note.lanenum]);
        Assert.Contains("🔴 Miss!", log.ToString());
        // Picks a lane with no spawned note within 200 ms of this note's hit time, so a tap there
        // at that time must judge nothing and must leave this note in place.
        int other = Enumerable.Range(0, 4).First(lane =>
            Notes().Select(Data).All(d => d.lanenum != lane || Math.Abs(d.hittime - note.hittime) > 200));
        StepTo(note.hittime);
        Press(Keys[other]);
        Assert.NotNull(Find(note));
        Assert.DoesNotContain("Perfect!", log.ToString());
        Assert.DoesNotContain("Good!", log.ToString());
    }

    // Holds the first long note from its start and lets it go at the given ms past its end.
    NoteData HoldLongNote(float letGo)
    {
        Play(3);
        var note = Next(d => d.endtime > 0);
        StepTo(note.hittime);
        // Setting the key down also makes it fresh, so the first frame StepTo runs sees it as
        // pressed at the hit time and as held after that.
        Engine.SetKey(Keys[note.lanenum], true);
        StepTo(note.endtime + letGo);
        Engine.SetKey(Keys[note.lanenum], false);
        // A frame of no length registers the release at exactly the chosen music time.
        Engine.Step(0f);
        return note;
    }

    [Fact]
    public void LongNoteLetGoNearItsEndIsCleared()
    {
        // Letting go 50 ms before the end must clear the note.
        Assert.Null(Find(HoldLongNote(-50f)));
        Assert.Contains("롱노트 종료 성공!", log.ToString());
    }

    [Fact]
    public void LongNoteLetGoEarlyOrHeldPastItsEndFails()
    {
        // Letting go 400 ms early must leave the note uncleared; holding 150 ms past the end must
        // fail it.
        var early = HoldLongNote(-400f);
        StepTo(early.endtime + 50f);
        Assert.NotNull(Find(early));
        Assert.DoesNotContain("롱노트 종료 성공!", log.ToString());
        Engine.Quit();
        Assert.NotNull(Find(HoldLongNote(150f)));
        Assert.Contains("롱노트 종료 실패!", log.ToString());
    }

    [Fact]
    public void HeldLaneKeyLightsItsTrackGlow()
    {
        Play(3);
        Engine.SetKey(KeyCode.J, true);
        Engine.Step(Frame);
        // J is Keys[2], lane 2; with the scene's lane width 1 and note x 0.5, its glow is expected
        // at x 0.5, and it must be gone one frame after the key is released.
        Assert.Equal(0.5f, GameObject.Find("TrackGlow(Clone)").transform.position.x);
        Engine.SetKey(KeyCode.J, false);
        Engine.Step(Frame);
        Assert.Null(GameObject.Find("TrackGlow(Clone)"));
    }

    [Fact]
    public void NoteLeftTenSecondsPastItsHitTimeIsRemoved()
    {
        Play(3);
        var note = Next(d => true);
        // Checking at 9900 ms and at 10100 ms past the hit time brackets the 10 s limit by 100 ms
        // on each side.
        StepTo(note.hittime + 9900);
        Assert.NotNull(Find(note));
        StepTo(note.hittime + 10100);
        Assert.Null(Find(note));
    }
}
