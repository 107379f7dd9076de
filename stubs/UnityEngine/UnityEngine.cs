// Stand-in for the Unity engine, a host program that can't be had here. It holds only the members that
// the GamePlay scripts call, and Engine: the host's side (scenes, frames, keys, quitting) that the
// example plays. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        static bool IsNull(Object o) => o is null || o.destroyed;

        public static T FindObjectOfType<T>() where T : Object =>
            Engine.Live().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        /// <summary>
        /// The rotation argument is ignored here, where Unity gives the copy that rotation.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            original.Clone(position);
        public static void Destroy(Object obj) => Engine.destroying.Add(obj);
        public static void DontDestroyOnLoad(Object target) =>
            ((target as Component)?.gameObject ?? (GameObject)target).kept = true;
        internal Object Copy() => (Object)MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        readonly bool prefab;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            this.prefab = prefab;
            transform = AddComponent<Transform>();
            if (!prefab) Engine.scene.Add(this);
        }

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && activeSelf && !prefab) Engine.Enable(b);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Deactivating here leaves the object's coroutines running, while Unity stops every
        /// coroutine of a GameObject that is deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            activeSelf = value;
            foreach (var b in components.OfType<MonoBehaviour>().ToList())
            {
                if (value) Engine.Enable(b);
                else Engine.Send(b, "OnDisable");
            }
        }

        // A prefab's copy in the current scene, component fields and all.
        internal GameObject Clone(Vector3 position)
        {
            var copy = new GameObject(name + "(Clone)") { tag = tag, activeSelf = activeSelf };
            copy.transform.position = position;
            foreach (var c in components.Where(c => !(c is Transform)))
                copy.Attach((Component)c.Copy());
            return copy;
        }

        public static GameObject Find(string name) => Engine.Live().FirstOrDefault(g => g.name == name);
        /// <summary>
        /// An undefined tag just yields an empty array here, where Unity throws a UnityException
        /// for a tag missing from the tag manager.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            Engine.Resume(c);
            return c;
        }

        public void StopAllCoroutines() => Engine.coroutines.RemoveAll(c => c.owner == this);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Func<bool> ready;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    /// <summary>
    /// The host's side: scene builders by name, frames stepped by a length in seconds, keys set down
    /// and up, and quitting.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> destroying = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, (string name, Action build)> builders =
            new Dictionary<string, (string, Action)>(StringComparer.OrdinalIgnoreCase);
        internal static string loading;
        internal static int frame;
        internal static double time, realtime;

        public static void RegisterScene(string name, Action build) => builders[name] = (name, build);

        // An asset held outside any scene: never updated or found, only copied by Instantiate.
        public static GameObject Prefab(string name) => new GameObject(name, true);

        public static void SetKey(KeyCode key, bool down)
        {
            if (!down) Input.held.Remove(key);
            else if (Input.held.Add(key)) Input.fresh.Add(key);
        }

        public static void Step(float seconds)
        {
            frame++;
            realtime += seconds;
            time += seconds * Time.timeScale;
            Input.down = new HashSet<KeyCode>(Input.fresh);
            Input.fresh.Clear();
            List<MonoBehaviour> waiting;
            while ((waiting = Behaviours().Where(b => !b.started).ToList()).Count > 0)
                foreach (var b in waiting)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            foreach (var b in Behaviours().ToList())
                if (b.gameObject.activeSelf && !b.destroyed) Send(b, "Update");
            foreach (var c in coroutines.ToList())
                if (coroutines.Contains(c) && c.ready()) Resume(c);
            FlushDestroys();
            if (loading == null) return;
            string wanted = loading;
            loading = null;
            if (!builders.TryGetValue(wanted, out var next))
            {
                Debug.LogError($"Scene '{wanted}' couldn't be loaded");
                return;
            }
            destroying.AddRange(scene.Where(g => !g.kept));
            FlushDestroys();
            next.build();
            SceneManagement.SceneManager.Loaded(next.name);
            FlushDestroys();
        }

        // Runs OnApplicationQuit, then destroys every object, kept ones too.
        public static void Quit()
        {
            foreach (var b in Behaviours().ToList()) Send(b, "OnApplicationQuit");
            destroying.AddRange(scene);
            FlushDestroys();
            loading = null;
            Time.timeScale = 1f;
            Input.held.Clear();
        }

        internal static IEnumerable<GameObject> Live() => scene.Where(g => g.activeSelf && !g.destroyed);
        static IEnumerable<MonoBehaviour> Behaviours() => Live().SelectMany(g => g.components.OfType<MonoBehaviour>());

        internal static void Enable(MonoBehaviour b)
        {
            if (!b.awake)
            {
                b.awake = true;
                Send(b, "Awake");
            }
            Send(b, "OnEnable");
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            var method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                // A Start that returns IEnumerator is invoked, but its routine is dropped here,
                // where Unity runs such a Start as a coroutine.
                method?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void Resume(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    coroutines.Remove(c);
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                coroutines.Remove(c);
                return;
            }
            int from = frame;
            double scaled = time, unscaled = realtime;
            c.ready = c.routine.Current switch
            {
                WaitForSeconds w => () => time >= scaled + w.seconds,
                WaitForSecondsRealtime w => () => realtime >= unscaled + w.seconds,
                _ => () => frame > from
            };
        }

        static void FlushDestroys()
        {
            while (destroying.Count > 0)
            {
                var o = destroying[0];
                destroying.RemoveAt(0);
                if (o.destroyed) continue;
                if (o is GameObject g)
                {
                    foreach (var b in g.components.OfType<MonoBehaviour>())
                    {
                        if (g.activeSelf) Send(b, "OnDisable");
                        if (b.awake) Send(b, "OnDestroy");
                        coroutines.RemoveAll(c => c.owner == b);
                    }
                    foreach (var c in g.components) c.destroyed = true;
                    scene.Remove(g);
                }
                // A destroyed Component is only marked here: it stays in its object's list and
                // gets no OnDisable or OnDestroy, where Unity removes it and sends both.
                o.destroyed = true;
            }
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        // The unscaled clock that the FMOD stand-in's timelines run on.
        public static float realtimeSinceStartup => (float)Engine.realtime;
    }

    public enum KeyCode { None = 0, Escape = 27, D = 100, F = 102, J = 106, K = 107 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), fresh = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public enum SpriteDrawMode { Simple, Tiled }

    public class SpriteRenderer : Component
    {
        public int sortingOrder;
        public Sprite sprite;
        public Color color = Color.white;
        public bool enabled = true;
        public SpriteDrawMode drawMode;
        public Vector2 size;
    }

    public class Animator : Component
    {
        ImmutableHashSet<string> triggers = ImmutableHashSet<string>.Empty;
        /// <summary>
        /// A trigger stays set until ResetTrigger because nothing consumes it here, whereas in
        /// Unity the transition it fires resets it.
        /// </summary>
        public void SetTrigger(string name) => triggers = triggers.Add(name);
        public void ResetTrigger(string name) => triggers = triggers.Remove(name);
        public bool GetBool(string name) => triggers.Contains(name);
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>
        /// Only the rect is kept; the texture and pivot are dropped, where a Unity sprite keeps
        /// both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height) => (this.width, this.height) = (width, height);

        // Decodes PNG or JPEG data and takes its size, as Unity's ImageConversion.LoadImage does.
        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                (width, height) = (image.Width, image.Height);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // The load happens at the end of the frame.
        public static void LoadScene(string sceneName) => Engine.loading = sceneName;

        internal static void Loaded(string name) => sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
    }
}
