// Stand-in for the game engine's UnityEngine types that the project calls: no rendering, only
// the object model (game objects, components), random numbers, animator parameters and time scale.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public class Object
    {
        /// <summary>Destroys a game object with its components, or a single component.</summary>
        public static void Destroy(Object obj)
        {
            obj?.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> m_Components = new List<Component>();

        public string name { get; }
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        /// <summary>Adds the component and runs its Awake, as the engine does by name.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            m_Components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(component, null);
            return component;
        }

        internal override void OnDestroyed()
        {
            foreach (var component in m_Components.ToArray())
            {
                component.OnDestroyed();
            }
            m_Components.Clear();
        }
    }

    public class Component : Object
    {
        private readonly List<IDisposable> m_DisposeOnDestroy = new List<IDisposable>();

        public GameObject gameObject { get; internal set; }

        internal void AddDisposeOnDestroy(IDisposable disposable)
        {
            m_DisposeOnDestroy.Add(disposable);
        }

        internal override void OnDestroyed()
        {
            foreach (var disposable in m_DisposeOnDestroy.ToArray())
            {
                disposable.Dispose();
            }
            m_DisposeOnDestroy.Clear();
        }
    }

    public class Transform : Component
    {
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>Keeps the integer parameters that animation states read.</summary>
    public class Animator
    {
        private readonly Dictionary<string, int> m_Integers = new Dictionary<string, int>();

        public virtual void SetInteger(string name, int value)
        {
            lock (m_Integers)
            {
                m_Integers[name] = value;
            }
        }
    }

    public static class Random
    {
        private static readonly object s_Lock = new object();
        private static System.Random s_Random = new System.Random();

        public static void InitState(int seed)
        {
            lock (s_Lock)
            {
                s_Random = new System.Random(seed);
            }
        }

        /// <summary>An integer from minInclusive up to, but not including, maxExclusive.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            lock (s_Lock)
            {
                return maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
            }
        }
    }

    public static class Time
    {
        /// <summary>How fast game time runs against real time; scaled waits divide by it.</summary>
        public static float timeScale { get; set; } = 1f;
    }
}

// The project names these namespaces in using directives; a namespace needs a type to reach
// another assembly, so each holds one internal marker.
namespace UnityEngine.Assertions
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Playables
{
    internal static class NamespaceMarker
    {
    }
}
