// A plain stand-in for the Unity engine, not Unity itself: no rendering and no sound. It keeps the
// state that the game reads and writes, and Engine.Step runs one frame as Unity would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
        public static Color green => new Color(0, 1, 0, 1);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 right => new Vector2(1, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<string> held = new HashSet<string>();

        public static bool GetButton(string buttonName) => held.Contains(buttonName);

        // Stand-in only: the host presses (down) or releases a button.
        public static void SetButton(string buttonName, bool down)
        {
            if (down)
            {
                held.Add(buttonName);
            }
            else
            {
                held.Remove(buttonName);
            }
        }
    }

    public class Object
    {
        public string name { get; set; }

        public static GameObject Instantiate(GameObject original, Transform parent) => original.Clone(parent);
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in components.Where(t => t != typeof(RectTransform)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        // The object itself first, then its children depth first.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeSelf)
            {
                return new T[0];
            }

            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.components.Clear();
            foreach (var component in components)
            {
                // Components are copied shallowly, so references to other objects still point into
                // the original; Unity's Instantiate points references within the copied hierarchy
                // at the copies.
                copy.Attach(component.Copy());
            }

            copy.transform = (Transform)copy.components[0];
            copy.transform.children = new List<Transform>();
            copy.transform.SetParent(parent);
            foreach (var child in transform.children)
            {
                child.gameObject.Clone(copy.transform);
            }

            return copy;
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Engine.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        private Vector3 eulerAngles;

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        // Unity reads the angles back in 0 to 360: -10 comes back as 350.
        public Vector3 localEulerAngles
        {
            get => eulerAngles;
            set => eulerAngles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
        }

        private static float Wrap(float angle) => (angle % 360 + 360) % 360;

        public void SetParent(Transform parent)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            // Here anchoredPosition is just localPosition's x and y; in Unity it is measured from
            // the anchors, so the two can differ.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta { get; set; }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        internal List<IEnumerator> coroutines = new List<IEnumerator>();

        // As in Unity, the coroutine runs at once up to its first yield.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine) => coroutines.Remove(routine);

        public void StopAllCoroutines() => coroutines.Clear();

        // Lifecycle methods are found by name, private or not, as Unity does.
        internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
    }

    public class AudioSource : Component
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1;

        public float time { get; set; }

        public bool loop { get; set; }

        public bool isPlaying { get; internal set; }

        public void Play() => isPlaying = true;
    }

    // Stand-in only: the host's side of the engine, which runs the frames.
    public static class Engine
    {
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<AudioSource> sources = new List<AudioSource>();

        // Forgets the loaded scene and the held buttons, before another scene loads.
        public static void Reset()
        {
            behaviours.Clear();
            sources.Clear();
            Input.held.Clear();
        }

        internal static void Add(Component component)
        {
            if (component is AudioSource source)
            {
                sources.Add(source);
            }

            if (component is MonoBehaviour behaviour)
            {
                behaviour.started = false;
                behaviour.coroutines = new List<IEnumerator>();
                behaviours.Add(behaviour);
                // Awake runs as soon as the component is attached, even on an inactive object;
                // Unity waits until the object is first active.
                behaviour.Call("Awake");
            }
        }

        // One frame: Start where not yet run, Update, the coroutines, then the playing sounds.
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            var active = behaviours.Where(b => b.gameObject.activeInHierarchy).ToList();
            foreach (var behaviour in active.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }

            foreach (var behaviour in active)
            {
                behaviour.Call("Update");
            }

            // Coroutines of every behaviour advance here, whether its object is active or not;
            // Unity stops an object's coroutines when it is deactivated and starts none on an
            // inactive object.
            foreach (var behaviour in behaviours.ToList())
            {
                foreach (var routine in behaviour.coroutines.ToList())
                {
                    // The yielded value is ignored and every coroutine resumes on the next frame;
                    // Unity would wait on a yielded WaitForSeconds.
                    if (behaviour.coroutines.Contains(routine) && !routine.MoveNext())
                    {
                        behaviour.coroutines.Remove(routine);
                    }
                }
            }

            foreach (var source in sources.Where(s => s.isPlaying))
            {
                source.time += deltaTime;
                if (source.time >= source.clip.length)
                {
                    source.time = source.loop ? source.time - source.clip.length : 0;
                    source.isPlaying = source.loop;
                }
            }
        }
    }
}
