// Stand-in for Unity's engine core (UnityEngine), not Unity itself: objects, components, transforms,
// MonoBehaviour messages, coroutines and the frame loop that Unity runs, with only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PathologicalGames;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static void Destroy(Object obj)
        {
            // The game destroys only whole objects, with their children.
            GameObject g = (GameObject)obj;
            // This stub destroys at once and sends no OnDestroy, and it accepts only GameObjects.
            // Unity delays destruction until after the current Update loop, calls OnDestroy, and
            // also destroys single components.
            g.SetActive(false);
            g.transform.parent = null;
            foreach (GameObject o in g.tree())
                Engine.objects.Remove(o);
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        internal List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            attach(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
            foreach (GameObject o in tree())
                foreach (Component c in o.components.ToArray())
                {
                    if (value)
                        Engine.awake(c);
                    else if (c is MonoBehaviour)
                        ((MonoBehaviour)c).routines.Clear();
                }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            attach(c);
            Engine.awake(c);
            return c;
        }

        internal void attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return tree().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }

        internal IEnumerable<GameObject> tree()
        {
            return new[] { this }.Concat(transform.children.ToArray().SelectMany(t => t.gameObject.tree()));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awoken, started;

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        internal virtual Component copy()
        {
            Component c = (Component)MemberwiseClone();
            c.awoken = c.started = false;
            return c;
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        internal List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                if (parentTransform != null)
                    parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null)
                    value.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 c = rect.position;
            return Mathf.Abs(screenPoint.x - c.x) <= rect.sizeDelta.x / 2f && Mathf.Abs(screenPoint.y - c.y) <= rect.sizeDelta.y / 2f;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class MonoBehaviour : Component
    {
        internal class Routine
        {
            public IEnumerator steps;
            public float wait;
            public int frame = Engine.frame;
        }

        internal List<Routine> routines = new List<Routine>();

        /// <summary>
        /// This stub returns nothing, where Unity returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Routine r = new Routine { steps = routine };
            if (next(r))
                routines.Add(r);
        }

        public void Invoke(string methodName, float time)
        {
            StartCoroutine(invoke(methodName, time));
        }

        private IEnumerator invoke(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Engine.send(this, methodName);
        }

        private static bool next(Routine r)
        {
            if (!r.steps.MoveNext())
                return false;
            // Only WaitForSeconds is honoured in this stub. Any other yielded value, including a
            // nested IEnumerator, waits one frame, whereas Unity runs a yielded IEnumerator as a
            // nested coroutine.
            WaitForSeconds w = r.steps.Current as WaitForSeconds;
            r.wait = w == null ? 0f : w.seconds;
            return true;
        }

        internal void stepRoutines()
        {
            foreach (Routine r in routines.ToArray())
            {
                if (r.frame == Engine.frame || !routines.Contains(r))
                    continue;
                r.wait -= Time.deltaTime;
                if (r.wait < 0.0001f && !next(r))
                    routines.Remove(r);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    public static class Time
    {
        /// <summary>
        /// Fixed at 1/60 s in this stub; in Unity deltaTime is the measured length of the last
        /// frame and varies.
        /// </summary>
        public const float deltaTime = 1f / 60f;
    }

    /// <summary>
    /// Stand-in only: the frame loop that Unity runs, and the two calls a host makes on it.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static int frame;
        private static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal static void send(Component c, string message)
        {
            string key = c.GetType().FullName + "." + message;
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
                methods[key] = m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null)
                m.Invoke(c, null);
        }

        internal static void awake(Component c)
        {
            if (!c.awoken && c.gameObject.activeInHierarchy)
            {
                c.awoken = true;
                send(c, "Awake");
            }
        }

        private static void each(Action<MonoBehaviour> message)
        {
            foreach (MonoBehaviour b in objects.ToArray().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray())
                if (b.gameObject.activeInHierarchy)
                    message(b);
        }

        /// <summary>
        /// Runs n frames of 1/60 s: Start, Update, the tweens, the coroutines and Invokes that are due, then OnGUI.
        /// </summary>
        public static void RunFrames(int n)
        {
            // This stub sends no FixedUpdate and no LateUpdate, both of which Unity calls each
            // frame.
            for (int i = 0; i < n; i++)
            {
                frame++;
                each(b => {
                    if (!b.started)
                    {
                        b.started = true;
                        send(b, "Start");
                    }
                    send(b, "Update");
                });
                LeanTween.update();
                each(b => b.stepRoutines());
                each(b => send(b, "OnGUI"));
                Input.endFrame();
            }
        }

        /// <summary>
        /// Destroys every object and clears what the stand-ins keep for a scene: input, tweens and pools.
        /// </summary>
        public static void NewScene()
        {
            objects.Clear();
            Input.reset();
            LeanTween.reset();
            PoolManager.Pools.clear();
        }
    }
}
