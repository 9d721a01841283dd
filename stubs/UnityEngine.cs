// Stand-in for the Unity engine: not the engine, only the objects, input and frame loop that the
// plug-in and the example host call. Engine keeps the live objects and runs one frame per call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public enum CursorLockMode { None, Locked, Confined }

    public enum KeyCode
    {
        None, Escape, Tab, Return, Space, Backspace, Delete, Insert, Home, End, PageUp, PageDown,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class Object
    {
        /// <summary>
        /// The sort mode is ignored here; objects come in the order they were created.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Engine.Live<T>();

        /// <summary>
        /// Unity also destroys components and delays destruction to the end of the frame; this stub
        /// destroys only a GameObject, at once, and ignores anything else.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj as GameObject);
    }

    public static class Resources
    {
        /// <summary>
        /// Unity's version also returns inactive objects and assets; here it gives the same as
        /// FindObjectsByType.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.Live<T>();
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = null)
        {
            this.name = name;
            Engine.objects.Add(this);
        }

        public string name;
        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>Runs the frames: what the engine does between the host's input and the drawn window.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static string pendingClick;
        internal static string pendingText;

        /// <summary>The key is down during the next frame.</summary>
        public static void KeyDown(KeyCode key) => keysDown.Add(key);

        /// <summary>The button showing this label is pressed during the next frame.</summary>
        public static void Click(string label) => pendingClick = label;

        /// <summary>The first text field holds this text during the next frame.</summary>
        public static void Type(string text) => pendingText = text;

        /// <summary>Runs one frame and returns the lines its repaint pass drew.</summary>
        public static List<string> Frame()
        {
            // Start is never called here, unlike Unity, which calls it once before a behaviour's
            // first Update.
            CallAll("Update");
            CallAll("LateUpdate");
            GUI.BeginPass(repaint: false);
            CallAll("OnGUI");
            pendingClick = null;
            pendingText = null;
            GUI.BeginPass(repaint: true);
            CallAll("OnGUI");
            keysDown.Clear();
            return GUI.lines;
        }

        internal static T[] Live<T>() where T : Object =>
            objects.SelectMany(o => o.components).OfType<T>().ToArray();

        internal static void Destroy(GameObject go)
        {
            if (go == null || !objects.Contains(go)) return;
            foreach (Component component in go.components) Call(component, "OnDestroy");
            objects.Remove(go);
        }

        internal static void Call(Component component, string message)
        {
            if (!objects.Contains(component.gameObject)) return;
            MethodInfo method = component.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, System.Type.EmptyTypes);
            if (method == null) return;
            try
            {
                method.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                // A behaviour's exception is logged and the frame goes on, as the engine does.
                Console.WriteLine(e.InnerException);
            }
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>()) Call(behaviour, message);
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState = CursorLockMode.None;
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        /// <summary>
        /// Unity prints each part with a fixed number of decimals; this stub prints the full
        /// invariant value.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"({x}, {y}, {z})");
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f);

        internal bool IsWhite => r == 1f && g == 1f && b == 1f && a == 1f;

        internal string Hex => "#" + Byte(r) + Byte(g) + Byte(b);

        static string Byte(float c) => ((int)Math.Round(Math.Clamp(c, 0f, 1f) * 255f)).ToString("X2");
    }
}
