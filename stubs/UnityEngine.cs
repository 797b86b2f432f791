// Stand-in for the Unity engine (UnityEngine): objects, components and the transform tree, the
// RectTransform's rect, and the value types, cursor, input, canvas and texture members that the
// plug-in calls. No renderer: a frame runs the behaviours' messages, the deferred destroys and the
// layout. Engine.RunFrame and Input.SetAxis are the stand-in's own, for the program that plays the
// game's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    // ------------------------------------------------ Objects and components
    public class Object
    {
        /// <summary>Every live component, in the order it was added.</summary>
        internal static readonly List<Component> live = new List<Component>();
        private static readonly List<Object> pending = new List<Object>();

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj) => pending.Add(obj);

        /// <summary>
        /// A GameObject is detached from its parent, then its children and its components are
        /// destroyed; a component is removed from its GameObject. Each gets its OnDestroy.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                foreach (Transform child in go.transform.children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyImmediate(c);
            }
            else if (obj is Component c && c.gameObject.components.Remove(c))
            {
                live.Remove(c);
                c.Send("OnDestroy");
            }
        }

        internal static void DestroyPending()
        {
            Object[] objs = pending.ToArray();
            pending.Clear();
            foreach (Object obj in objs) DestroyImmediate(obj);
        }
    }

    public class Component : Object
    {
        internal bool started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Calls a message method (Awake, Start, Update, OnDestroy) found by name, as the engine does.</summary>
        internal void Send(string message)
        {
            for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class MonoBehaviour : Component { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        /// <summary>A Transform type among the components (RectTransform) stands in for the plain Transform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform);
            transform = (Transform)AddComponent(transformType);
            foreach (Type type in components.Where(type => type != transformType)) AddComponent(type);
        }

        public string name { get; set; }
        public Transform transform { get; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the component and calls its Awake.</summary>
        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType);
            c.gameObject = this;
            components.Add(c);
            live.Add(c);
            c.Send("Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    /// <summary>Stand-in only: the engine's frame loop.</summary>
    public static class Engine
    {
        /// <summary>
        /// One frame: Start once for each behaviour not yet started, then Update and then LateUpdate
        /// on every live behaviour in the order they were added, then the deferred destroys and
        /// the layout.
        /// </summary>
        public static void RunFrame()
        {
            MonoBehaviour[] behaviours = Object.live.OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && Object.live.Contains(b)))
            {
                b.started = true;
                b.Send("Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(Object.live.Contains)) b.Send("Update");
            foreach (MonoBehaviour b in behaviours.Where(Object.live.Contains)) b.Send("LateUpdate");
            Object.DestroyPending();
            Canvas.ForceUpdateCanvases();
            Input.axes.Clear();
        }
    }

    // ------------------------------------------------ Transforms
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>The first child of that name.</summary>
        public Transform Find(string n) => children.FirstOrDefault(child => child.gameObject.name == n);

        /// <summary>Moves this transform to the end of the new parent's children.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public void SetAsLastSibling() => SetParent(parent, true);

        /// <summary>True for this transform and each of its descendants.</summary>
        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == p) return true;
            }
            return false;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }

        /// <summary>The lower-left corner relative to anchorMin; setting it moves that corner alone.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 moved = value - offsetMin;
                sizeDelta -= moved;
                anchoredPosition += Vector2.Scale(moved, Vector2.one - pivot);
            }
        }

        /// <summary>The upper-right corner relative to anchorMax; setting it moves that corner alone.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 moved = value - offsetMax;
                sizeDelta += moved;
                anchoredPosition += Vector2.Scale(moved, pivot);
            }
        }

        /// <summary>Size: the parent's size over the anchors' span, plus sizeDelta.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = parent is RectTransform p
                    ? Vector2.Scale(new Vector2(p.rect.width, p.rect.height), anchorMax - anchorMin) + sizeDelta
                    : sizeDelta;
                return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
            }
        }
    }

    public class CanvasRenderer : Component { }

    public static class Canvas
    {
        /// <summary>Runs the layout: every content size fitter sets its size.</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (ContentSizeFitter fitter in Object.live.OfType<ContentSizeFitter>().ToArray()) fitter.Fit();
        }
    }

    // ------------------------------------------------ Values
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);

        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public record struct Vector4(float x, float y, float z, float w);

    public record struct Rect(float x, float y, float width, float height);

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color clear => new Color(0f, 0f, 0f, 0f);
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
    }

    public enum TextAnchor { LowerLeft, LowerCenter }

    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    // ------------------------------------------------ Cursor and input
    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

        /// <summary>Stand-in only: the axis value (a mouse wheel step, say) for the next frame.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }

    // ------------------------------------------------ Textures and sprites
    public enum TextureFormat { RGBA32 }

    public enum SpriteMeshType { FullRect }

    public class Texture2D : Object
    {
        private Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public int width { get; }

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, border = border };
    }
}
