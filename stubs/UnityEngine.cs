// Stand-in for the Unity engine: a scene graph of GameObjects, components and transforms that
// calls Awake and OnDestroy as the engine does, and a Font with no renderer behind it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // Runs the component's OnDestroy at once; the engine would do it at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.gameObject?.Components.Remove(component);
                component.CallMessage("OnDestroy");
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            component.CallMessage("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (Component c in t.gameObject.Components)
                {
                    if (c is T found) return found;
                }
            }
            return null;
        }

        // Unity finds its message methods by name, private ones included.
        internal void CallMessage(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, null);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }

        public void SetParent(Transform p)
        {
            parent = p;
        }

        // True for the transform itself and for any of its ancestors.
        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == p) return true;
            }
            return false;
        }
    }

    public struct Vector3
    {
    }

    public struct Color
    {
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public class Font : Object
    {
        private readonly bool _allGlyphs;

        // A font made by name holds Latin glyphs only, like a game's bundled UI font.
        public Font(string name)
            : this(name, false)
        {
        }

        private Font(string name, bool allGlyphs)
        {
            this.name = name;
            _allGlyphs = allGlyphs;
        }

        public bool HasCharacter(char c)
        {
            return _allGlyphs || c < 0x0250;
        }

        // No renderer stands behind this font, so there is no texture to bake into.
        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
        }

        // A font from the OS holds every glyph; it is named after the first name asked for.
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            return new Font(fontnames[0], true);
        }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            return new Font(fontname, true);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        private string _text;

        public string text
        {
            get { return _text; }
            // Not inlined, so a Harmony prefix on the setter is never passed by.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { _text = value; }
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
    }

    public class InputField : MonoBehaviour
    {
        public Text textComponent { get; set; }
    }
}
