// Stand-in for the Unity engine, which is not rebuilt here: only what the game's scripts and the start
// call, and the host's frame loop (Engine.Frame), so that the scripts run as they would in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    static bool Dead(Object o) => o is null || o.destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>
    /// Only a GameObject can be copied here. A component given as original makes the copy throw,
    /// whereas Unity copies the component's GameObject and returns the copied component.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original as GameObject, parent) as T;

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        var copy = Copy(original as GameObject, null);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy as T;
    }

    /// <summary>
    /// Only a GameObject is destroyed here. For a component the cast fails when the timer fires and
    /// the error is only logged, where Unity removes just that component.
    /// </summary>
    public static void Destroy(Object obj, float t = 0) => Engine.After(null, t, -1, () => Engine.doomed.Add((GameObject)obj));

    public static void DontDestroyOnLoad(Object target) => ((Component)target).gameObject.kept = true;

    public static T[] FindObjectsOfType<T>() where T : Object =>
        Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();

    static GameObject Copy(GameObject original, Transform parent)
    {
        var map = new Dictionary<Object, Object>();
        var copy = Clone(original, parent, map);
        copy.name += "(Clone)";
        foreach (var c in map.Values.OfType<MonoBehaviour>())
        {
            foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.GetValue(c) is Object o && map.TryGetValue(o, out var mine))
                {
                    f.SetValue(c, mine);
                }
            }
        }
        return copy;
    }

    static GameObject Clone(GameObject original, Transform parent, Dictionary<Object, Object> map)
    {
        var copy = new GameObject(original.name) { tag = original.tag };
        copy.SetActive(original.activeSelf);
        copy.transform.parent = parent;
        copy.transform.localPosition = original.transform.localPosition;
        copy.transform.localRotation = original.transform.localRotation;
        map[original] = copy;
        map[original.transform] = copy.transform;
        foreach (var c in original.components.Skip(1))
        {
            // A shallow copy: arrays and lists stay shared, and the awoken and started flags come
            // along, so a copy of a running object never gets Awake or Start. Unity's copy gets
            // its own data and both calls.
            var mine = (Component)c.MemberwiseClone();
            mine.gameObject = copy;
            copy.components.Add(mine);
            map[c] = mine;
        }
        foreach (var child in original.transform.children)
        {
            Clone(child.gameObject, copy.transform, map);
        }
        return copy;
    }
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public Transform transform;
    internal List<Component> components = new();
    internal bool kept;
    bool active = true;

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public bool activeSelf => active;
    public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value) => active = value;
    public bool CompareTag(string t) => tag == t;

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>() => Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? (transform.parent == null ? null : transform.parent.gameObject.GetComponentInParent<T>());
    internal IEnumerable<GameObject> Tree() => transform.children.ToList().SelectMany(c => c.gameObject.Tree()).Prepend(this);
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    public T GetComponentInParent<T>() where T : class => gameObject.GetComponentInParent<T>();
}

public class MonoBehaviour : Component
{
    internal bool awoken, started;

    public void Invoke(string method, float time) => Engine.After(this, time, -1, () => Engine.Send(this, method));
    public void InvokeRepeating(string method, float time, float repeatRate) => Engine.After(this, time, repeatRate, () => Engine.Send(this, method));
    /// <summary>
    /// Any yield other than WaitForSeconds counts as no delay. A coroutine started before this
    /// frame's timers run therefore resumes in the same frame, whereas Unity resumes after yield
    /// return null on the next frame.
    /// </summary>
    public void StartCoroutine(IEnumerator routine) => Engine.Step(this, routine);
}

public class Transform : Component
{
    public Vector3 localPosition;
    public Quaternion localRotation;
    internal List<Transform> children = new();
    Transform up_;

    public Transform parent
    {
        get => up_;
        set
        {
            up_?.children.Remove(this);
            up_ = value;
            value?.children.Add(this);
        }
    }

    public Vector3 position
    {
        // A child's offset is not turned by its parent's rotation, as it would be in Unity.
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : new() { z = value.z - parent.rotation.z };
    }

    public Vector3 up => rotation * Vector3.up;
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y) => (this.x, this.y) = (x, y);

    public float magnitude => MathF.Sqrt(x * x + y * y);
    public Vector2 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : default;
    public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => default;
    public static Vector3 up => new(0, 1, 0);
    public Vector3 normalized => ((Vector2)this).normalized;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime)
    {
        float omega = 2 / MathF.Max(1e-4f, smoothTime), x = omega * Time.deltaTime;
        float decay = 1 / (1 + x + 0.48f * x * x + 0.235f * x * x * x);
        var change = current - target;
        var temp = (velocity + change * omega) * Time.deltaTime;
        velocity = (velocity - temp * omega) * decay;
        return target + (change + temp) * decay;
    }
}

// Turns about z only: the game is top-down 2D.
public struct Quaternion
{
    /// <summary>
    /// The turn about z in degrees, unlike the z of Unity's Quaternion, which is a component of the
    /// quaternion.
    /// </summary>
    internal float z;

    public static Quaternion identity => default;
    public static Quaternion operator *(Quaternion a, Quaternion b) => new() { z = a.z + b.z };

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        float c = MathF.Cos(q.z * MathF.PI / 180), s = MathF.Sin(q.z * MathF.PI / 180);
        return new(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
    }
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
}

public class SpriteRenderer : Component
{
    public Color color = new(1, 1, 1, 1);
}

public class Rigidbody2D : Component
{
    public float mass = 1, drag;
    public Vector2 velocity;
    internal Vector2 force;

    public Vector2 position
    {
        get => transform.position;
        set => transform.position = value;
    }

    public void AddForce(Vector2 f) => force += f;
}

public class CircleCollider2D : Component
{
    public float radius = 0.5f;
}

public class Collision2D
{
    public GameObject gameObject;
}

public class Camera : Component
{
    public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));
}

public class AudioClip : Object
{
    public float length;
}

// The speaker: a sound played is printed.
public class AudioSource : Component
{
    public void PlayOneShot(AudioClip clip) => Debug.Log("Sound: " + clip.name);
}

public class WaitForSeconds
{
    internal float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class SerializeField : Attribute
{
}

public enum KeyCode
{
    None, W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow, Space, Mouse0
}

// Fed by the host: the keys held this frame, and those pressed in it.
public static class Input
{
    static KeyCode[] held = { }, pressed = { };

    public static void Hold(KeyCode[] keys, bool press)
    {
        held = keys;
        pressed = press ? keys : new KeyCode[0];
    }

    public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    /// <summary>
    /// Mouse0 is the last key here, so only button 0 can report a press; Unity reports each mouse
    /// button.
    /// </summary>
    public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

    /// <summary>
    /// Any axis name but Horizontal reads as the vertical axis, whereas Unity throws for an axis
    /// that is not set up.
    /// </summary>
    public static float GetAxisRaw(string axis) => axis == "Horizontal"
        ? Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow)
        : Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);

    static float Axis(KeyCode key, KeyCode arrow) => held.Contains(key) || held.Contains(arrow) ? 1 : 0;
}

public static class Random
{
    static System.Random random = new();

    public static void InitState(int seed) => random = new(seed);
    public static int Range(int min, int max) => random.Next(min, max);
    public static float value => (float)random.NextDouble();
}

public static class Time
{
    public static float deltaTime => Engine.step;
    /// <summary>
    /// Time moves by whole frames of 0.02 s, with one FixedUpdate per Update. In Unity, time
    /// follows the clock and the two rates differ.
    /// </summary>
    public static float time => Engine.frame * Engine.step;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine(message);
}

public static class Application
{
    public static void Quit() => Engine.quit = true;
}

public static class SystemInfo
{
    public static string deviceUniqueIdentifier => Environment.GetEnvironmentVariable("DEVICE_ID") ?? Environment.MachineName;
}

// The host's part: the scene's objects and one frame of the game loop.
public static class Engine
{
    public const float step = 0.02f;
    public static readonly Dictionary<string, Action> Builders = new();
    public static bool quit;
    internal static int frame;
    internal static string scene;
    internal static List<GameObject> objects = new(), doomed = new();
    static List<(MonoBehaviour owner, float due, float repeat, Action act)> timers = new();
    static HashSet<(CircleCollider2D, CircleCollider2D)> contacts = new();

    public static void Reset()
    {
        objects.ToList().ForEach(Kill);
        timers.Clear();
        doomed.Clear();
        scene = null;
        frame = 0;
        quit = false;
    }

    // Takes a prefab out of the scene: it is neither run nor found, only copied.
    public static GameObject Prefab(GameObject go)
    {
        go.Tree().ToList().ForEach(g => objects.Remove(g));
        return go;
    }

    public static void Frame()
    {
        // An object made during a frame first gets Awake at the start of the next, whereas Unity
        // calls Awake as the object is made.
        Each("Awake", b => !b.awoken && (b.awoken = true));
        Each("Start", b => b.awoken && !b.started && (b.started = true));
        Each("FixedUpdate", b => b.started);
        Physics();
        Each("Update", b => b.started);
        foreach (var t in timers.Where(t => t.due <= Time.time + 0.001f).ToList())
        {
            timers.Remove(t);
            if (t.owner is null || t.owner != null)
            {
                if (t.repeat >= 0)
                {
                    timers.Add((t.owner, t.due + t.repeat, t.repeat, t.act));
                }
                Safe(t.act);
            }
        }
        frame++;
        doomed.ToList().ForEach(Kill);
        doomed.Clear();
        if (scene != null && Builders.TryGetValue(scene, out var build))
        {
            scene = null;
            objects.Where(g => g.transform.parent == null && !g.kept).ToList().ForEach(Kill);
            build();
        }
    }

    internal static void After(MonoBehaviour owner, float delay, float repeat, Action act) => timers.Add((owner, Time.time + delay, repeat, act));

    internal static void Step(MonoBehaviour owner, IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            After(owner, (routine.Current as WaitForSeconds)?.seconds ?? 0, -1, () => Step(owner, routine));
        }
    }

    internal static void Send(MonoBehaviour b, string message, params object[] args) =>
        Safe(() => b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args));

    // As in Unity, a script's exception is logged and the game goes on.
    static void Safe(Action act)
    {
        try
        {
            act();
        }
        catch (Exception e)
        {
            Console.WriteLine((e as TargetInvocationException)?.InnerException ?? e);
        }
    }

    static void Each(string message, Func<MonoBehaviour, bool> when)
    {
        foreach (var b in Object.FindObjectsOfType<MonoBehaviour>().Where(when).ToList())
        {
            Send(b, message);
        }
    }

    /// <summary>
    /// Overlaps are only reported: each new contact sends OnCollisionEnter2D once to both objects'
    /// scripts, and nothing pushes the bodies apart, as Unity's physics would.
    /// </summary>
    static void Physics()
    {
        foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
        {
            body.velocity = (body.velocity + body.force * (step / body.mass)) * MathF.Max(0, 1 - body.drag * step);
            body.position += body.velocity * step;
            body.force = default;
        }
        var all = Object.FindObjectsOfType<CircleCollider2D>();
        var moving = all.Select(c => c.GetComponent<Rigidbody2D>() != null).ToArray();
        var at = all.Select(c => (Vector2)c.transform.position).ToArray();
        var touching = new HashSet<(CircleCollider2D, CircleCollider2D)>();
        for (int i = 0; i < all.Length; i++)
        {
            for (int j = i + 1; j < all.Length; j++)
            {
                var (a, b) = (all[i], all[j]);
                if ((moving[i] || moving[j]) && Vector2.Distance(at[i], at[j]) < a.radius + b.radius
                    && touching.Add((a, b)) && !contacts.Contains((a, b)))
                {
                    Collide(a.gameObject, b.gameObject);
                    Collide(b.gameObject, a.gameObject);
                }
            }
        }
        contacts = touching;
    }

    static void Collide(GameObject go, GameObject other)
    {
        foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
        {
            Send(b, "OnCollisionEnter2D", new Collision2D { gameObject = other });
        }
    }

    /// <summary>
    /// No OnDisable or OnDestroy message is sent, unlike Unity.
    /// </summary>
    static void Kill(GameObject go)
    {
        go.transform.children.ToList().ForEach(t => Kill(t.gameObject));
        go.transform.parent = null;
        go.destroyed = true;
        go.components.ForEach(c => c.destroyed = true);
        objects.Remove(go);
    }
}
