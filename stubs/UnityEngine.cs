// A plain stand-in for the Unity engine, which does not run here. It holds only the members that
// src/ and the example use, with Unity's names and meanings, and Engine, which plays the frames.
// There is no renderer: GUI, Debug.DrawLine and Gizmos add one line of text per draw to Engine.Draws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public void Normalize() { this = normalized; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 Cross(Vector3 a, Vector3 b) {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }
        // Degrees between the two directions.
        public static float Angle(Vector3 from, Vector3 to) {
            float d = from.magnitude * to.magnitude;
            if (d < 1e-10f) return 0;
            return (float)(Math.Acos(Math.Clamp(Dot(from, to) / d, -1, 1)) * 180 / Math.PI);
        }
        public static Vector3 Project(Vector3 v, Vector3 onNormal) {
            float d = Dot(onNormal, onNormal);
            return d < 1e-10f ? zero : onNormal * (Dot(v, onNormal) / d);
        }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * Mathf.Clamp01(t); }
        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    // Only the identity rotation is used.
    public struct Quaternion {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public static Color blue { get { return new Color(0, 0, 1, 1); } }
        public static Color magenta { get { return new Color(1, 0, 1, 1); } }
        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }

    public struct Rect {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", x, y, width, height);
        }
    }

    public static class Mathf {
        public static float Clamp01(float v) { return v < 0 ? 0 : v > 1 ? 1 : v; }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float InverseLerp(float a, float b, float v) { return a == b ? 0 : Clamp01((v - a) / (b - a)); }
        public static float Abs(float v) { return Math.Abs(v); }
    }

    public static class Random {
        internal static System.Random generator = new System.Random();
        // The maximum is excluded.
        public static int Range(int min, int max) { return generator.Next(min, max); }
    }

    public static class Time {
        public static float deltaTime { get; internal set; }
        public static float time { get { return (float)Engine.clock; } }
    }

    public static class Screen {
        /// <summary>
        /// The screen size is fixed at 1024 by 768 here, while Unity reports the size of the real
        /// window.
        /// </summary>
        public static int width = 1024;
        public static int height = 768;
    }

    public enum WrapMode { Default, Once, Loop }

    public enum ForceMode { Force, VelocityChange }

    public class WaitForSeconds {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public class Object {
        public string name;
        internal bool destroyed;

        // A GameObject leaves the scene with its children; a component leaves its GameObject.
        public static void Destroy(Object obj) {
            // Here the object leaves at once and still compares unequal to null afterwards; Unity
            // waits until the end of the frame and then makes a destroyed object compare equal to
            // null.
            if (obj == null || obj.destroyed) return;
            obj.destroyed = true;
            GameObject go = obj as GameObject;
            if (go != null) {
                Engine.objects.Remove(go);
                foreach (GameObject child in go.Children()) Destroy(child);
            } else {
                ((Component)obj).gameObject.components.Remove((Component)obj);
            }
        }

        // Clones the original's whole GameObject, active and at position, and returns the clone's
        // counterpart of original.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject clone = Clone(source, null, position - source.transform.position);
            // The clone is always active here, even when it comes from an inactive prefab; Unity
            // gives the clone the original's active state.
            clone.activeSelf = true;
            clone.transform.forward = Vector3.forward;
            if (original is GameObject) return clone;
            return clone.components[source.components.IndexOf((Component)original)];
        }

        static GameObject Clone(GameObject source, Transform parent, Vector3 offset) {
            GameObject clone = new GameObject(source.name + "(Clone)");
            clone.components.Clear();
            clone.activeSelf = source.activeSelf;
            foreach (Component c in source.components) {
                // This is a shallow copy. A field that points at an object inside the copied
                // hierarchy, or at a list, still points at the source's object. Unity remaps such
                // references to the clone's own objects.
                Component copy = (Component)c.MemberwiseClone();
                copy.gameObject = clone;
                copy.awoken = false;
                MonoBehaviour b = copy as MonoBehaviour;
                if (b != null) b.started = false;
                clone.components.Add(copy);
            }
            clone.transform.position += offset;
            clone.transform.parent = parent;
            foreach (GameObject child in source.Children()) Clone(child, clone.transform, offset);
            return clone;
        }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        public bool activeSelf { get; internal set; }

        public GameObject(string name) {
            this.name = name;
            activeSelf = true;
            AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        // An inactive object gets no messages.
        public void SetActive(bool value) { activeSelf = value; }

        internal bool Live {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.Live); }
        }

        internal IEnumerable<GameObject> Children() {
            return Engine.objects.Where(o => o.transform.parent == transform).ToList();
        }

        // Adds first what RequireComponent asks for.
        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        Component AddComponent(Type type) {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                if (GetComponent(r.type) == null) AddComponent(r.type);
            }
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public Component GetComponent(Type type) {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        internal bool awoken;

        public Transform transform { get { return gameObject.transform; } }
        public Rigidbody rigidbody { get { return gameObject.GetComponent<Rigidbody>(); } }
        public Collider collider { get { return gameObject.GetComponent<Collider>(); } }
        public Animation animation { get { return gameObject.GetComponent<Animation>(); } }

        public Component GetComponentInChildren(Type type) {
            Component c = gameObject.GetComponent(type);
            foreach (GameObject child in gameObject.Children()) {
                // Inactive children are searched too, while Unity's GetComponentInChildren skips
                // them by default.
                if (c == null) c = child.transform.GetComponentInChildren(type);
            }
            return c;
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool started;

        // The first step runs at once; the frames run the rest.
        public void StartCoroutine(IEnumerator routine) {
            Engine.Coroutine co = new Engine.Coroutine { owner = this, routine = routine };
            if (co.Step()) Engine.coroutines.Add(co);
        }
    }

    // Facing is a forward direction only; up stays the world's up.
    public class Transform : Component {
        /// <summary>
        /// This is a world position only, so a child does not move when its parent moves, unlike in
        /// Unity.
        /// </summary>
        public Vector3 position;
        Vector3 facing = Vector3.forward;
        public Transform parent;

        public Vector3 forward {
            get { return facing; }
            set { if (value.magnitude > 1e-5f) facing = value.normalized; }
        }
        public Vector3 up { get { return Vector3.up; } }

        public void LookAt(Vector3 target) {
            forward = target - position;
        }

        public Vector3 TransformPoint(Vector3 p) {
            Vector3 right = Vector3.Cross(up, forward).normalized;
            return position + right * p.x + up * p.y + forward * p.z;
        }
    }

    public class Camera : Behaviour {
    }

    public class Texture2D : Object {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class AnimationState {
        public int layer;
        public bool enabled;
        public float weight;
        public float speed = 1;
    }

    // No art ships, so a state asked for by name is a blank clip. The states are made on first use,
    // so that a clone of an unused prefab gets its own.
    public class Animation : Behaviour {
        Dictionary<string, AnimationState> states;
        public WrapMode wrapMode;

        public AnimationState this[string name] {
            get {
                if (states == null) states = new Dictionary<string, AnimationState>();
                // Unity gives null for a name that has no clip.
                if (!states.ContainsKey(name)) states[name] = new AnimationState();
                return states[name];
            }
        }

        public void Stop() {
            if (states != null) foreach (AnimationState s in states.Values) s.enabled = false;
        }

        // Blank clips have no time to keep in sync.
        public void SyncLayer(int layer) {
        }
    }

    public class Rigidbody : Component {
        public float mass = 1;
        public Vector3 velocity;
        public bool useGravity = true;
        public bool freezeRotation;
        Vector3 force;

        public Vector3 position {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddForce(Vector3 force, ForceMode mode) {
            if (mode == ForceMode.VelocityChange) velocity += force;
            else this.force += force;
        }

        // floors: the boxes on objects with no rigidbody.
        internal void Move(float dt, List<BoxCollider> floors) {
            velocity += force / mass * dt;
            force = Vector3.zero;
            if (useGravity) velocity.y -= 9.81f * dt;
            Vector3 before = position;
            position += velocity * dt;
            // A body that was above a box's top and is over it lands on that top.
            foreach (BoxCollider box in floors) {
                Vector3 min = box.transform.position + box.center - box.size / 2;
                Vector3 max = min + box.size;
                // Bodies here can only land on box tops. There are no side walls and no contacts
                // between bodies, and Physics.IgnoreCollision is never consulted, whereas Unity
                // collides colliders in general.
                if (before.y >= max.y && position.y < max.y && position.x >= min.x && position.x <= max.x
                    && position.z >= min.z && position.z <= max.z) {
                    position = new Vector3(position.x, max.y, position.z);
                    velocity.y = 0;
                }
            }
        }
    }

    public class Collider : Component {
    }

    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public static class Physics {
        internal static List<Tuple<Collider, Collider>> ignored = new List<Tuple<Collider, Collider>>();

        public static void IgnoreCollision(Collider a, Collider b) {
            ignored.Add(Tuple.Create(a, b));
        }

        public static bool GetIgnoreCollision(Collider a, Collider b) {
            return ignored.Contains(Tuple.Create(a, b)) || ignored.Contains(Tuple.Create(b, a));
        }
    }

    public static class GUI {
        public static Color color = Color.white;

        public static void DrawTexture(Rect position, Texture2D image) {
            Engine.Draw(string.Format(CultureInfo.InvariantCulture, "Texture {0} {1} alpha {2}", image.name, position, color.a));
        }
    }

    // A horizontal group draws its labels as one line; spacing has no text.
    public static class GUILayout {
        static List<string> row;

        public static void BeginHorizontal() { row = new List<string>(); }
        public static void FlexibleSpace() { }

        public static void Label(string text) {
            if (row != null) row.Add(text);
            else Engine.Draw("Label " + text);
        }

        public static void EndHorizontal() {
            Engine.Draw("Label " + string.Join(" | ", row));
            row = null;
        }
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) {
            Engine.Draw("Line " + start + " -> " + end + " " + color);
        }
    }

    public static class Gizmos {
        public static Color color = Color.white;

        public static void DrawWireSphere(Vector3 center, float radius) {
            Engine.Draw(string.Format(CultureInfo.InvariantCulture, "WireSphere {0} radius {1} {2}", center, radius, color));
        }
    }

    // Plays the host's frames: NewScene empties the scene, Step runs one frame in Unity's order.
    public static class Engine {
        public const float fixedDeltaTime = 0.02f;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static double clock, physicsClock;
        static int frame;

        // What the frame drew, one line each.
        public static List<string> Draws = new List<string>();

        public static IReadOnlyList<GameObject> Objects { get { return objects; } }

        public static void NewScene() {
            objects.Clear();
            coroutines.Clear();
            Draws.Clear();
            Physics.ignored.Clear();
            clock = physicsClock = 0;
            frame = 0;
            Time.deltaTime = 0;
        }

        public static void Step(float deltaTime) {
            frame++;
            clock += deltaTime;
            Time.deltaTime = deltaTime;
            Draws.Clear();
            foreach (Component c in Live()) {
                // Awake runs at the start of the next Step here, while Unity calls it during
                // Instantiate or AddComponent for an active object.
                if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
            }
            foreach (MonoBehaviour b in Live().OfType<MonoBehaviour>()) {
                if (!b.started) { b.started = true; Send(b, "Start"); }
            }
            while (physicsClock + fixedDeltaTime <= clock + 1e-6) {
                physicsClock += fixedDeltaTime;
                SendAll("FixedUpdate");
                List<BoxCollider> floors = Live().OfType<BoxCollider>().Where(box => box.rigidbody == null).ToList();
                foreach (Rigidbody body in Live().OfType<Rigidbody>()) body.Move(fixedDeltaTime, floors);
            }
            SendAll("Update");
            foreach (Coroutine co in coroutines.ToList()) {
                // A coroutine here keeps running while its GameObject is inactive; Unity stops an
                // object's coroutines when the object is deactivated.
                if (co.owner.destroyed || co.owner.gameObject.destroyed) coroutines.Remove(co);
                else if (frame > co.frame && clock >= co.until && !co.Step()) coroutines.Remove(co);
            }
            SendAll("OnGUI");
            // This is sent every frame here, while Unity calls OnDrawGizmos only in the Editor's
            // views.
            SendAll("OnDrawGizmos");
        }

        internal static void Draw(string line) { Draws.Add(line); }

        // Components that may get messages now.
        internal static IEnumerable<Component> Live() {
            foreach (GameObject o in objects.ToList()) {
                foreach (Component c in o.components.ToList()) {
                    Behaviour b = c as Behaviour;
                    if (!c.destroyed && o.Live && (b == null || b.enabled)) yield return c;
                }
            }
        }

        static void SendAll(string message) {
            foreach (Component c in Live()) Send(c, message);
        }

        static void Send(Component c, string message) {
            MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null) return;
            try {
                m.Invoke(c, null);
            } catch (TargetInvocationException e) {
                Console.WriteLine("Exception in " + message + ": " + e.InnerException);
            }
        }

        internal class Coroutine {
            internal MonoBehaviour owner;
            internal IEnumerator routine;
            internal int frame;
            internal double until;

            // Runs to the next yield; false once the routine has ended.
            internal bool Step() {
                try {
                    if (!routine.MoveNext()) return false;
                } catch (Exception e) {
                    Console.WriteLine("Exception in coroutine: " + e);
                    return false;
                }
                WaitForSeconds wait = routine.Current as WaitForSeconds;
                frame = Engine.frame;
                until = wait == null ? 0 : clock + wait.seconds;
                return true;
            }
        }
    }
}
