// A stand-in for the Unity engine, which can't be had here. It holds only the members that this
// project, its example and its tests call, over one shared scene of GameObjects and components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// The orders that FindObjectsByType may return objects in. The stand-in keeps creation order.
    /// </summary>
    public enum FindObjectsSortMode {
        None,
    }

    /// <summary>
    /// The base of every engine object, with its name and the search of the scene.
    /// </summary>
    public class Object {
        public string name { get; set; }

        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) {
            // As in Unity by default, components on inactive GameObjects are left out, and
            // disabled components on active ones stay in.
            return GameObject.Scene.Where(o => o.activeInHierarchy).SelectMany(o => o.Components).Where(type.IsInstanceOfType).ToArray();
        }
    }

    /// <summary>
    /// An object in the scene that holds the components added to it.
    /// </summary>
    public class GameObject : Object {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool active = true;

        public GameObject(string name) {
            this.name = name;
            Scene.Add(this);
        }

        // The stand-in has no parents, so an object is active in the hierarchy when it is active itself.
        public bool activeInHierarchy => active;

        public void SetActive(bool value) {
            active = value;
        }

        public T AddComponent<T>() where T : Component {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            Components.Add(component);
            // As in Unity, a new component wakes at once when it has an Awake method.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
            return component;
        }
    }

    /// <summary>
    /// A part added to a GameObject.
    /// </summary>
    public class Component : Object {
        public GameObject gameObject { get; internal set; }
    }

    /// <summary>
    /// A component that can be enabled and disabled.
    /// </summary>
    public class Behaviour : Component {
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// The base of the game's and the mod's own components.
    /// </summary>
    public class MonoBehaviour : Behaviour {
    }
}
