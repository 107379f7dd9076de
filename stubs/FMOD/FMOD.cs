// Stand-in for FMOD Studio and FMOD for Unity, outside code that can't be had here: the events of the
// plain text bank beside it (bank.txt, a line an event: path and length in ms), with timelines that run
// on the engine stand-in's unscaled clock. No sound is made: audio output is a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_EVENT_NOTFOUND }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { IMMEDIATE }

    internal sealed class Event
    {
        internal static readonly Dictionary<string, Event> Bank = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "bank.txt"))
            .Select(line => line.Split(' ')).ToDictionary(f => f[0], f => new Event { length = int.Parse(f[1]) });

        internal int length;
        internal readonly List<Playback> instances = new List<Playback>();
    }

    internal sealed class Playback
    {
        internal Event ev;
        internal bool started, stopped, paused, released;
        internal double startedAt, heldAt;

        internal static double Now => UnityEngine.Time.realtimeSinceStartup * 1000.0;

        // Milliseconds since start, not counting paused time, never past the event's length.
        internal double Position => started ? Math.Min(ev.length, (stopped || paused ? heldAt : Now) - startedAt) : 0;
        internal bool Playing => started && !stopped && Position < ev.length;
    }

    public struct EventInstance
    {
        internal Playback p;

        public bool isValid() => p != null && !p.released;
        RESULT Result => isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;

        public RESULT start()
        {
            if (isValid()) (p.started, p.stopped, p.startedAt, p.heldAt) = (true, false, Playback.Now, Playback.Now);
            return Result;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (isValid() && !p.stopped && !p.paused) p.heldAt = Playback.Now;
            if (isValid()) p.stopped = true;
            return Result;
        }

        public RESULT release()
        {
            var result = Result;
            if (isValid()) p.released = true;
            return result;
        }

        public RESULT setPaused(bool paused)
        {
            if (isValid() && paused != p.paused && !p.stopped)
            {
                if (paused) p.heldAt = Playback.Now;
                else p.startedAt += Playback.Now - p.heldAt;
            }
            if (isValid()) p.paused = paused;
            return Result;
        }

        public RESULT getTimelinePosition(out int position)
        {
            position = isValid() ? (int)p.Position : 0;
            return Result;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription { ev = isValid() ? p.ev : null };
            return Result;
        }
    }

    public struct EventDescription
    {
        internal Event ev;

        public RESULT getInstanceList(out EventInstance[] array)
        {
            ev?.instances.RemoveAll(p => p.released && !p.Playing);
            array = ev?.instances.Select(p => new EventInstance { p = p }).ToArray() ?? new EventInstance[0];
            return ev != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getLength(out int length)
        {
            length = ev?.length ?? 0;
            return ev != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct System
    {
        public RESULT getEvent(string path, out EventDescription _event)
        {
            _event = new EventDescription { ev = Event.Bank.GetValueOrDefault(path) };
            return _event.ev != null ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }
    }
}

namespace FMODUnity
{
    using FMOD.Studio;

    public static class RuntimeManager
    {
        /// <summary>
        /// A default value here, not the Studio system handle that FMOD for Unity creates at
        /// start-up; getEvent still works on it because it reads only the static bank.
        /// </summary>
        public static FMOD.Studio.System StudioSystem => default;

        // A stopped instance of the event; an unknown path throws.
        public static EventInstance CreateInstance(string path)
        {
            // An unknown path throws ArgumentException here, where FMOD for Unity throws its
            // EventNotFoundException.
            if (!Event.Bank.TryGetValue(path, out var ev)) throw new ArgumentException("FMOD event not found: " + path);
            var p = new Playback { ev = ev };
            ev.instances.Add(p);
            return new EventInstance { p = p };
        }

        public static void PlayOneShot(string path)
        {
            var instance = CreateInstance(path);
            instance.start();
            instance.release();
        }
    }
}
