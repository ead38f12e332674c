// Stand-in for the Unity engine (namespace UnityEngine), a host this machine lacks. Only the members
// that src/ and the start call, written from those callers. Player runs the player loop: one call of
// Player.Frame is one frame of simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BigGustave;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// The clone has no parent and keeps the original's localPosition, and its components are
        /// shallow copies whose fields still point where the original's did. Unity keeps the world
        /// position, remaps references within the copy and calls Awake at once.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Component
        {
            var clone = original.gameObject.Clone(null);
            return (T)clone.components[original.gameObject.components.IndexOf(original)];
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public readonly Transform transform;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            // Awake and OnEnable wait for the next Player.Frame. Unity calls Awake inside
            // AddComponent on an active object.
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => all.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        internal GameObject Clone(Transform parent)
        {
            var clone = new GameObject(name + "(Clone)") { layer = layer, activeSelf = activeSelf };
            clone.transform.SetParent(parent);
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localScale = transform.localScale;
            foreach (var component in components.Skip(1))
            {
                var copy = component.Copy();
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            foreach (var child in transform.children.ToList())
                child.gameObject.Clone(clone.transform);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        // Searches this object and its children, the inactive ones only when asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            var found = includeInactive || gameObject.activeInHierarchy ? gameObject.components.OfType<T>().ToList() : new List<T>();
            foreach (var child in transform.children)
                found.AddRange(child.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 forward = Vector3.forward;

        /// <summary>
        /// Only parent positions are added here. Unlike Unity, parent rotation and scale are not
        /// applied.
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>
        /// localPosition is kept, so the world position moves with the new parent. Unity's
        /// SetParent keeps the world position by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public void SetAsLastSibling() => SetParent(parent);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Deactivating the object does not stop the coroutine here, unlike Unity.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Player.StartCoroutine(routine);
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Player
    {
        public static bool running;
        static double now;
        static List<(IEnumerator routine, double at)> routines = new List<(IEnumerator, double)>();
        static HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>(), onEnabled = new HashSet<MonoBehaviour>(), started = new HashSet<MonoBehaviour>();

        // Unloads the scene: the next objects made are the new scene.
        public static void Load()
        {
            GameObject.all.Clear();
            routines.Clear();
            awoken.Clear();
            onEnabled.Clear();
            started.Clear();
            now = 0;
            running = true;
        }

        public static void Frame()
        {
            // Every frame lasts exactly 1/60 s, whereas Unity measures real time.
            Time.deltaTime = 1 / 60f;
            now += Time.deltaTime;
            // Disabled behaviours get no Awake here. Unity calls Awake even on a disabled
            // component of an active object.
            var live = GameObject.all.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            // A behaviour that left the live set loses its mark, so OnEnable runs again when it
            // returns. OnDisable is never called, unlike in Unity.
            onEnabled.IntersectWith(live);
            foreach (var behaviour in live)
            {
                if (awoken.Add(behaviour))
                    Call(behaviour, "Awake");
                if (onEnabled.Add(behaviour))
                    Call(behaviour, "OnEnable");
            }
            foreach (var behaviour in live)
                if (started.Add(behaviour))
                    Call(behaviour, "Start");
            foreach (var behaviour in live)
                Call(behaviour, "Update");
            foreach (var entry in routines.Where(entry => entry.at <= now).ToList())
            {
                routines.Remove(entry);
                StartCoroutine(entry.routine);
            }
        }

        // Runs the routine to its next yield, then keeps it until that yield is over.
        internal static void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((routine, routine.Current is WaitForSeconds wait ? now + wait.seconds - 1e-4 : now + 1e-4));
        }

        static void Call(MonoBehaviour behaviour, string method) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(behaviour, null);
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Application
    {
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "coloring-book");

        public static void Quit() => Player.running = false;
    }

    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(line => line.Split('\t', 2)).ToDictionary(pair => pair[0], pair => pair[1])
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) => Read().TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, prefs.Select(pair => pair.Key + "\t" + pair.Value));
        }
    }

    public enum KeyCode { None, Escape }

    // The start sets what the keyboard and mouse give in a frame.
    public static class Input
    {
        public static KeyCode keyUp;
        public static bool mouseButtonDown;

        public static bool GetKeyUp(KeyCode key) => key == keyUp;

        public static bool GetMouseButtonDown(int button) => button == 0 && mouseButtonDown;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => MathF.Sqrt(f);

        public static float Min(float a, float b) => Math.Min(a, b);

        public static float Abs(float f) => Math.Abs(f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);

        public static bool operator ==(Color x, Color y) =>
            (x.r - y.r) * (x.r - y.r) + (x.g - y.g) * (x.g - y.g) + (x.b - y.b) * (x.b - y.b) + (x.a - y.a) * (x.a - y.a) < 9.99999944E-11f;

        public static bool operator !=(Color x, Color y) => !(x == y);

        public override bool Equals(object other) => other is Color color && this == color;

        public override int GetHashCode() => ((Color32)this).GetHashCode();

        public static implicit operator Color32(Color c) => new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        static byte Byte(float f) => (byte)MathF.Round(Math.Clamp(f, 0, 1) * 255);

        public static Color HSVToRGB(float h, float s, float v)
        {
            h = h * 6 % 6;
            var i = (int)h;
            float f = h - i, p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            return i switch
            {
                0 => new Color(v, t, p),
                1 => new Color(q, v, p),
                2 => new Color(p, v, t),
                3 => new Color(p, q, v),
                4 => new Color(t, p, v),
                _ => new Color(v, p, q),
            };
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);

        /// <summary>
        /// A zero vector gives NaN components here, whereas Unity returns the zero vector for a
        /// very short one.
        /// </summary>
        public Vector3 normalized => this * (1 / MathF.Sqrt(x * x + y * y + z * z));

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1 };

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(axis, v) * 2;
            return v + t * q.w + Vector3.Cross(axis, t);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Transform transform;
        public Collider collider;
        public float distance;
        public Vector2 textureCoord;
    }

    public static class Physics
    {
        // A MeshCollider is a unit quad in the XY plane at its transform's position, scaled by localScale.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            var found = false;
            foreach (var o in GameObject.all)
            {
                var collider = o.GetComponent<MeshCollider>();
                if (collider == null || !o.activeInHierarchy || (layerMask & 1 << o.layer) == 0 || ray.direction.z == 0)
                    continue;
                Vector3 position = o.transform.position, scale = o.transform.localScale;
                var distance = (position.z - ray.origin.z) / ray.direction.z;
                var point = ray.origin + ray.direction * distance;
                var u = (point.x - position.x) / scale.x + 0.5f;
                var v = (point.y - position.y) / scale.y + 0.5f;
                if (distance < 0 || distance > maxDistance || u < 0 || u > 1 || v < 0 || v > 1 || found && distance >= hit.distance)
                    continue;
                hit = new RaycastHit { transform = o.transform, collider = collider, distance = distance, textureCoord = new Vector2(u, v) };
                found = true;
            }
            return found;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any camera on an active object counts here, whatever its tag or enabled flag. Unity
        /// picks the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => GameObject.all.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Collider : Component { }

    public class MeshCollider : Collider { }

    public class Renderer : Component
    {
        public Material material = new Material();

        /// <summary>
        /// Both give the same object here. Unity's material getter makes the renderer its own copy
        /// on first use.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
    }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
    }

    // Pixels kept as Color32, row 0 at the bottom.
    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        /// <summary>
        /// Coordinates are always clamped here, whatever wrapMode says. Unity repeats them for
        /// TextureWrapMode.Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();

        public void Apply() { } // no GPU to upload to

        public byte[] EncodeToPNG()
        {
            var png = PngBuilder.Create(width, height, true);
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    png.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
                }
            return png.Save();
        }

        /// <summary>
        /// Only PNG is read here. Unity also reads JPG and returns false for data it cannot load.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            var png = Png.Open(data, (IChunkVisitor)null);
            width = png.Width;
            height = png.Height;
            pixels = new Color32[width * height];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    var p = png.GetPixel(x, height - 1 - y);
                    pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float level = 1;

        public float volume { get => level; set => level = Math.Clamp(value, 0, 1); }

        public void Play() { } // no speaker: the clip is what plays
    }

    public class Animator : Behaviour
    {
        public List<string> triggers = new List<string>();

        /// <summary>
        /// Triggers only pile up in the list and are never consumed. Unity resets a trigger once a
        /// transition uses it.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public class Canvas : Behaviour { }
}
