// Stand-in for the Unity engine, not Unity: only the members that src/, the example and the tests
// call. Engine plays the engine's own part: frames, messages and serialized fields.

#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

#endregion

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // Takes a GameObject and its children out of the frames.
        public static void Destroy(Object obj)
        {
            // Unlike Unity, this stub removes the object at once instead of after the current
            // frame. Passing anything but a GameObject throws on this cast, whereas Unity would
            // destroy a component too.
            var gameObject = (GameObject) obj;
            Engine.Live.Remove(gameObject);
            foreach (var child in Engine.Live.Where(o => o.transform.parent == gameObject.transform).ToList())
            {
                Destroy(child);
            }
        }
    }

    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
        HideInInspector = 2
    }

    public class SerializeField : Attribute
    {
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public static class Resources
    {
        // The file in the working directory's Resources folder whose name without extension is path.
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine("Resources", path);
            var folder = Path.GetDirectoryName(file);
            var found = Directory.Exists(folder)
                ? Directory.GetFiles(folder, Path.GetFileName(file) + ".*").FirstOrDefault()
                : null;
            // Only a TextAsset is ever built here, so any other T gives null, unlike Unity, which
            // loads other asset types.
            return found == null ? null : new TextAsset(File.ReadAllText(found)) as T;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            foreach (var type in components)
            {
                // No Awake or OnEnable is sent when a component is added, unlike Unity, which
                // calls Awake immediately.
                AddComponent(type);
            }

            Engine.Live.Add(this);
        }

        public HideFlags hideFlags { get; set; }
        public Transform transform { get; private set; }

        public static GameObject Find(string name)
        {
            return Engine.Live.FirstOrDefault(o => o.name == name);
        }

        public Component AddComponent(Type componentType)
        {
            var component = (Component) Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T) AddComponent(typeof (T));
        }

        public T GetComponent<T>()
        {
            // The Transform is not in this list, so GetComponent<Transform>() gives null here,
            // unlike Unity.
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        internal bool hasStarted;

        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class Transform : Component
    {
        public Transform parent { get; set; }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; }
    }

    public class RenderTexture : Object
    {
    }

    // The engine's own part. Start, Update and OnApplicationPause are called by name, even when
    // private, and on base classes too.
    public static class Engine
    {
        private const BindingFlags Declared =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static readonly List<GameObject> Live = new List<GameObject>();

        // One frame: Start once on components not yet started, then Update. Objects created during
        // the frame start on the next.
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var components = Live.SelectMany(o => o.components).ToList();
            foreach (var component in components.Where(c => !c.hasStarted))
            {
                component.hasStarted = true;
                Send(component, "Start");
            }

            foreach (var component in components)
            {
                Send(component, "Update");
            }
        }

        public static void ApplicationPause(bool pauseStatus)
        {
            foreach (var component in Live.SelectMany(o => o.components).ToList())
            {
                Send(component, "OnApplicationPause", pauseStatus);
            }
        }

        // Sets a serialized field by name, as a loaded scene does.
        public static void SetField(Object target, string field, object value)
        {
            Find(target.GetType(), t => t.GetField(field, Declared)).SetValue(target, value);
        }

        private static void Send(Component component, string message, params object[] args)
        {
            var method = Find(component.GetType(), t => t.GetMethod(message, Declared));
            method?.Invoke(component, args);
        }

        private static T Find<T>(Type type, Func<Type, T> member) where T : class
        {
            for (; type != null; type = type.BaseType)
            {
                var found = member(type);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call)
        {
            listeners += call;
        }

        public void Invoke()
        {
            listeners?.Invoke();
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public VideoClip(double length)
        {
            this.length = length;
        }

        public double length { get; private set; }
    }

    public enum VideoAspectRatio
    {
        NoScaling,
        FitVertically,
        FitHorizontally,
        FitInside,
        FitOutside,
        Stretch
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource
    }

    // A plain stand-in of the renderer: Prepare raises prepareCompleted, Play raises started, then
    // each frame the clock advances by Time.deltaTime up to clip.length, where the player stops and
    // raises loopPointReached once.
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private readonly Dictionary<ushort, bool> audioTracks = new Dictionary<ushort, bool>();
        private readonly Dictionary<ushort, AudioSource> audioSources = new Dictionary<ushort, AudioSource>();
        private bool playing;
        private double time;

        public bool playOnAwake { get; set; }
        public VideoClip clip { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoAspectRatio aspectRatio { get; set; }
        public bool isLooping { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
            audioTracks[trackIndex] = enabled;
        }

        public bool IsAudioTrackEnabled(ushort trackIndex)
        {
            bool enabled;
            return audioTracks.TryGetValue(trackIndex, out enabled) && enabled;
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            audioSources[trackIndex] = source;
        }

        public AudioSource GetTargetAudioSource(ushort trackIndex)
        {
            return audioSources[trackIndex];
        }

        public void Prepare()
        {
            // Preparation completes synchronously here, whereas Unity prepares asynchronously and
            // raises the event later.
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            playing = true;
            started?.Invoke(this);
        }

        private void Update()
        {
            if (!playing)
            {
                return;
            }

            // isLooping is ignored: playback always stops at the clip's end, unlike Unity, which
            // restarts a looping clip.
            time = Math.Min(time + Time.deltaTime, clip.length);
            if (time >= clip.length)
            {
                playing = false;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
