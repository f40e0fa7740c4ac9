// Stand-in for the Unity engine: what the plug-in and its hosts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object equals null, as in the engine.
        public static bool operator ==(Object a, Object b) => a?.destroyed != false ? b?.destroyed != false : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject g = new GameObject(original.name);
            g.transform.position = position;
            // Unlike Unity, the copy keeps the original name, gets scale one and no children, and
            // its shallow-copied components are not woken with Awake.
            original.components.ForEach(c => g.Attach((Component)c.MemberwiseClone()));
            return g;
        }

        public static void Destroy(Object obj, float t) => Engine.Run(Later(obj, t));

        private static IEnumerator Later(Object obj, float t)
        {
            yield return new WaitForSeconds(t);
            DestroyImmediate(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            obj.destroyed = true;
            GameObject.live.Remove(obj as GameObject);
            (obj as Component)?.gameObject.components.Remove((Component)obj);
        }

        public static T[] FindObjectsOfType<T>() => GameObject.live.SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>
        /// Only non-public instance methods are found, so a public Awake or Update is never called
        /// here, unlike Unity.
        /// </summary>
        internal static void Call(object o, string method) => o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(o, null);
    }

    public class GameObject : Object
    {
        internal static List<GameObject> live = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public Transform transform = new Transform();
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            live.Add(this);
        }

        internal T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = Attach(new T());
            Call(c, "Awake");
            return c;
        }

        /// <summary>
        /// Only this object's own components are searched; Unity also searches its children.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Transform
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => Engine.Run(routine);
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // Stand-in only: the host's frame loop.
    public static class Engine
    {
        public static float time;
        private static List<(IEnumerator routine, float due)> routines = new List<(IEnumerator, float)>();

        internal static void Run(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                routines.Add((routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f)));
            }
        }

        // A routine started in this frame resumes in a later one.
        public static void Step(float delta)
        {
            time += delta;
            var due = routines.FindAll(r => r.due <= time);
            Object.FindObjectsOfType<MonoBehaviour>().ToList().ForEach(b => Object.Call(b, "Update"));
            routines.RemoveAll(due.Contains);
            due.ForEach(r => Run(r.routine));
            Input.pressed.Clear();
        }

        // Stand-in only: empties the world.
        public static void Clear()
        {
            GameObject.live.ToList().ForEach(Object.DestroyImmediate);
            routines.Clear();
            time = 0f;
        }
    }

    public enum KeyCode
    {
        None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        // Stand-in only: the host presses a key.
        public static void Press(KeyCode key) => pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 one = new Vector3(1f, 1f, 1f);
        public static Vector3 up = new Vector3(0f, 1f, 0f);
        public static Vector3 down = up * -1f;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        /// <summary>
        /// Left all zero here, unlike Unity's identity of (0, 0, 0, 1).
        /// </summary>
        public static Quaternion identity;
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public static class Random
    {
        /// <summary>
        /// Never returns max, unlike Unity's float Range, which includes it.
        /// </summary>
        public static float Range(float min, float max) => min + (float)new System.Random().NextDouble() * (max - min);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() => Object.FindObjectsOfType<T>();
    }

    public static class LayerMask
    {
        private static string[] layers = { "Default", "Map" };

        public static int NameToLayer(string name) => Array.IndexOf(layers, name);

        public static int GetMask(params string[] names) => names.Where(layers.Contains).Sum(n => 1 << NameToLayer(n));
    }

    public static class Physics
    {
        // Objects on the mask's layers are flat ground at their height.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            // Unlike Unity colliders, each matching object is an endless horizontal plane, and
            // only rays with a downward part can hit it.
            float[] ground = GameObject.live.Where(g => direction.y < 0f && (layerMask & 1 << g.layer) != 0)
                .Select(g => g.transform.position.y).Where(y => y <= origin.y && y >= origin.y - maxDistance).ToArray();
            hitInfo.point = new Vector3(origin.x, ground.DefaultIfEmpty().Max(), origin.z);
            return ground.Length > 0;
        }
    }
}

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Calls no listeners, unlike Unity.
        /// </summary>
        public void Invoke()
        {
        }
    }
}
