// Stand-in for Unity's engine (UnityEngine), which no registry serves: only the members that the
// plugin calls, plus the player loop that the host runs. Transforms carry no rotation, and the
// physics query is a box along the axes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Only null counts as false here, unlike Unity, where a destroyed object also converts to
        /// false.
        /// </summary>
        public static implicit operator bool(Object exists) => exists is not null;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        internal bool started;
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        public string name;
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the components that the type's RequireComponent names first, then runs Awake.</summary>
        public Component AddComponent(Type type)
        {
            foreach (var required in type.GetCustomAttributes<RequireComponent>(true).SelectMany(r => r.types))
                if (!components.Any(required.IsInstanceOfType)) AddComponent(required);
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            PlayerLoop.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// This stub only flips the flag and runs no OnEnable or OnDisable; RunFrame checks each
        /// object's own flag, so children of an inactive object keep updating, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Calls the method, private or not, on each component that has it.</summary>
        public void SendMessage(string methodName, params object[] args)
        {
            // A method that no component has is silently skipped here, unlike Unity, which logs an
            // error by default.
            foreach (var component in components.ToArray()) PlayerLoop.Call(component, methodName, args);
        }
    }

    /// <summary>The host's side of the engine: runs frames and clears the scene.</summary>
    public static class PlayerLoop
    {
        internal static void Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);

        /// <summary>Time advances by deltaTime; each enabled behaviour of each active object gets Start once,
        /// then Update, then OnAnimatorIK.</summary>
        public static void RunFrame()
        {
            Time.time += Time.deltaTime;
            foreach (var method in new[] { "Update", "OnAnimatorIK" })
                foreach (var behaviour in GameObject.all.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<Behaviour>().ToArray())
                {
                    if (!behaviour.enabled) continue;
                    if (!behaviour.started) Call(behaviour, "Start");
                    behaviour.started = true;
                    Call(behaviour, method);
                }
        }

        public static void Reset()
        {
            GameObject.all.Clear();
            AI.NavMesh.areas.Clear();
            Array.Clear(LayerMask.layerNames);
            Time.time = 0;
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        Vector3 localPosition;
        public Vector3 localScale { get; set; } = new(1, 1, 1);
        public Quaternion rotation { get; set; }
        /// <summary>
        /// Forward is a settable fixed (0, 0, 1) here, unlike Unity, where it follows the rotation.
        /// </summary>
        public Vector3 forward { get; set; } = new(0, 0, 1);

        /// <summary>A child follows its parent; changing the parent keeps the world position.</summary>
        public Transform parent
        {
            get => parentTransform;
            set { var world = position; parentTransform = value; position = world; }
        }

        public Vector3 position
        {
            // Position is the parent's position plus an offset, ignoring rotation and scale,
            // unlike Unity.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float distance = Distance(current, target);
            return distance <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / distance);
        }

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public record struct Vector2(float x, float y)
    {
        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Quaternion { }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color yellow => new(1, 0.92f, 0.016f, 1);
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0, 1);
    }

    public static class Random
    {
        static readonly System.Random random = new(1);
        /// <summary>
        /// NextDouble never reaches 1, so maxInclusive is never returned, unlike Unity, and the
        /// fixed seed repeats each run.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Each frame here takes a fixed 0.02 s, unlike Unity's measured frame time.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute(string header) : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute(string tooltip) : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent(params Type[] types) : Attribute
    {
        public readonly Type[] types = types;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class Collider : Component
    {
        public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
    }

    public enum QueryTriggerInteraction { Collide }

    public struct LayerMask
    {
        /// <summary>The layer names, by index, that the host fills.</summary>
        public static readonly string[] layerNames = new string[32];
        int mask;
        public static int NameToLayer(string layerName) => Array.IndexOf(layerNames, layerName);
        public static implicit operator int(LayerMask mask) => mask.mask;
        public static implicit operator LayerMask(int intVal) => new() { mask = intVal };
    }

    public static class Physics
    {
        /// <summary>Colliders of active objects on a layer in the mask whose position lies in the box.</summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (var collider in GameObject.all.Where(o => o.activeSelf && (mask & 1 << o.layer) != 0).SelectMany(o => o.components.OfType<Collider>()))
            {
                var offset = collider.transform.position - center;
                // Only the object's position is tested, not the collider's bounds, and the
                // orientation is ignored, unlike Unity.
                if (count < results.Length && Math.Abs(offset.x) <= halfExtents.x && Math.Abs(offset.y) <= halfExtents.y && Math.Abs(offset.z) <= halfExtents.z)
                    results[count++] = collider;
            }
            return count;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> layerWeights = new();
        public readonly List<string> played = new();
        public float lookAtWeight;
        public Vector3 lookAtPosition;

        public void Play(string stateName) => played.Add(stateName);
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => layerWeights.GetValueOrDefault(layerIndex);
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight) => lookAtWeight = weight;
        public void SetLookAtPosition(Vector3 lookAtPosition) => this.lookAtPosition = lookAtPosition;
    }

    public static class Gizmos
    {
        public static Color color;
        public static readonly List<(Color color, Vector3 center, Vector3 size)> wireCubes = new();
        public static void DrawWireCube(Vector3 center, Vector3 size) => wireCubes.Add((color, center, size));
    }
}

namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Walkable boxes, from min to max corner, that the host adds.</summary>
        public static readonly List<(Vector3 min, Vector3 max)> areas = new();

        /// <summary>The nearest walkable point within maxDistance; false when there is none.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            bool found = false;
            foreach (var (min, max) in areas)
            {
                var point = new Vector3(Math.Clamp(sourcePosition.x, min.x, max.x), Math.Clamp(sourcePosition.y, min.y, max.y), Math.Clamp(sourcePosition.z, min.z, max.z));
                float distance = Vector3.Distance(point, sourcePosition);
                if (distance <= maxDistance)
                {
                    maxDistance = distance;
                    hit.position = point;
                    found = true;
                }
            }
            return found;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    /// <summary>While enabled, walks each frame straight toward its destination at its speed.</summary>
    public class NavMeshAgent : Behaviour
    {
        Vector3? target;
        public float speed = 3.5f;

        public Vector3 destination
        {
            get => target ?? transform.position;
            set => target = value;
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            // Warp here never fails and never checks the navmesh, unlike Unity, which returns
            // false when there is no navmesh near the point.
            transform.position = newPosition;
            target = null;
            return true;
        }

        void Update()
        {
            // The agent moves straight toward the goal at full speed, with no path, acceleration
            // or stopping distance, unlike Unity's agent.
            if (target is Vector3 goal) transform.position = Vector3.MoveTowards(transform.position, goal, speed * Time.deltaTime);
        }
    }
}
