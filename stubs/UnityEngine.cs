// Stand-in for the Unity engine, the host that runs this project: it can't run here and is not
// rebuilt. Only the members that src/ and the example use. Positions turn about the vertical
// axis only; there is no collision response. The scene is one list of GameObjects, as Unity keeps
// one scene; Unity.MLAgents.Academy's stand-in steps it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public class GameObject
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string name;
        /// <summary>
        /// Any string is accepted as a tag in this stub; Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return null;
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        /// <summary>
        /// The stepping loop ignores this flag, so a disabled behaviour still gets Start and
        /// FixedUpdate calls; in Unity, a disabled behaviour gets neither.
        /// </summary>
        public bool enabled = true;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        /// <summary>
        /// This is a plain field: setting it leaves localPosition unchanged, whereas Unity's parent
        /// setter keeps the world position and recomputes localPosition.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;
        private Vector3 m_LocalEuler;

        /// <summary>Kept in [0, 360), as Unity reports them.</summary>
        public Vector3 localEulerAngles
        {
            get => m_LocalEuler;
            set => m_LocalEuler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
        }

        public Vector3 eulerAngles
        {
            get
            {
                if (parent == null)
                {
                    return m_LocalEuler;
                }
                Vector3 p = parent.eulerAngles;
                return new Vector3(Wrap(p.x + m_LocalEuler.x), Wrap(p.y + m_LocalEuler.y), Wrap(p.z + m_LocalEuler.z));
            }
        }

        public Quaternion localRotation => new Quaternion { eulerAngles = m_LocalEuler };

        public Vector3 position => parent == null ? localPosition : parent.position + parent.TransformDirection(localPosition);

        /// <summary>Local to world by this transform's yaw: local +z is forward, +x is right.</summary>
        public Vector3 TransformDirection(Vector3 d)
        {
            // Only the yaw is used here; Unity's TransformDirection applies the full rotation, so
            // there pitch and roll also turn the direction.
            float yaw = eulerAngles.y * Mathf.PI / 180f;
            return new Vector3(d.x * Mathf.Cos(yaw) + d.z * Mathf.Sin(yaw), d.y, -d.x * Mathf.Sin(yaw) + d.z * Mathf.Cos(yaw));
        }

        private static float Wrap(float angle) => (angle % 360f + 360f) % 360f;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        /// <summary>Radians per second; only y, the vertical axis, turns the body.</summary>
        public Vector3 angularVelocity;
        private bool m_Sleeping;

        public void WakeUp() => m_Sleeping = false;
        public void Sleep() => m_Sleeping = true;

        /// <summary>Turns and moves the body over dt. Where its box would overlap another box, the
        /// turn is not made and the move keeps only the axis that stays clear, so a body stops at a
        /// collider or slides along it.</summary>
        internal void Move(float dt)
        {
            // No gravity or drag acts in this stub, unlike a Unity Rigidbody, which falls under
            // gravity by default.
            if (m_Sleeping)
            {
                return;
            }
            Vector3 p = transform.localPosition, e = transform.localEulerAngles, step = velocity * dt;
            TryPose(p, new Vector3(e.x, e.y + angularVelocity.y * dt * 180f / Mathf.PI, e.z));
            e = transform.localEulerAngles;
            _ = TryPose(p + step, e) || TryPose(p + new Vector3(step.x, 0, 0), e) || TryPose(p + new Vector3(0, 0, step.z), e);
        }

        private bool TryPose(Vector3 position, Vector3 euler)
        {
            Vector3 oldPosition = transform.localPosition, oldEuler = transform.localEulerAngles;
            transform.localPosition = position;
            transform.localEulerAngles = euler;
            BoxCollider body = GetComponent<BoxCollider>();
            foreach (GameObject go in GameObject.scene)
            {
                BoxCollider other = go.GetComponent<BoxCollider>();
                if (body != null && other != null && other != body && body.Overlaps(other))
                {
                    transform.localPosition = oldPosition;
                    transform.localEulerAngles = oldEuler;
                    return false;
                }
            }
            return true;
        }
    }

    public class Collider : Component
    {
    }

    /// <summary>A box centred on its transform and turned with its yaw.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);

        /// <summary>Distance along the unit direction at which the ray enters the box; false when
        /// it misses it or starts inside it.</summary>
        internal bool Enter(Vector3 origin, Vector3 direction, out float distance)
        {
            float yaw = transform.eulerAngles.y * Mathf.PI / 180f;
            float c = Mathf.Cos(yaw), s = Mathf.Sin(yaw);
            Vector3 o = origin - transform.position;
            float[] from = { o.x * c - o.z * s, o.y, o.x * s + o.z * c };
            float[] dir = { direction.x * c - direction.z * s, direction.y, direction.x * s + direction.z * c };
            float[] half = { size.x / 2, size.y / 2, size.z / 2 };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (dir[i] == 0)
                {
                    if (Math.Abs(from[i]) > half[i])
                    {
                        distance = 0;
                        return false;
                    }
                    continue;
                }
                float t1 = (-half[i] - from[i]) / dir[i], t2 = (half[i] - from[i]) / dir[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near > 0 && near <= far;
        }

        /// <summary>Separating-axis test on the two boxes' yawed x and z axes, and on height.</summary>
        internal bool Overlaps(BoxCollider other)
        {
            Vector3 d = other.transform.position - transform.position;
            if (Math.Abs(d.y) >= (size.y + other.size.y) / 2)
            {
                return false;
            }
            foreach (BoxCollider box in new[] { this, other })
            {
                foreach (Vector3 axis in new[] { box.transform.TransformDirection(new Vector3(1, 0, 0)), box.transform.TransformDirection(new Vector3(0, 0, 1)) })
                {
                    if (Math.Abs(Dot(d, axis)) >= HalfExtent(axis) + other.HalfExtent(axis))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private float HalfExtent(Vector3 axis)
        {
            return Math.Abs(Dot(transform.TransformDirection(new Vector3(size.x / 2, 0, 0)), axis))
                + Math.Abs(Dot(transform.TransformDirection(new Vector3(0, 0, size.z / 2)), axis));
        }

        private static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public struct RaycastHit
    {
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>The nearest box that the ray enters within maxDistance; a box that holds the
        /// origin is left out.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit { distance = float.PositiveInfinity };
            Vector3 unit = direction / Vector3.Distance(direction, new Vector3(0, 0, 0));
            // Only BoxColliders are tested and there is no layer mask; Unity's Raycast hits every
            // collider type.
            foreach (GameObject go in GameObject.scene)
            {
                foreach (Component c in go.components)
                {
                    if (c is BoxCollider box && box.Enter(origin, unit, out float d) && d <= maxDistance && d < hit.distance)
                    {
                        hit.distance = d;
                        hit.collider = box;
                    }
                }
            }
            return hit.collider != null;
        }
    }

    public class LineRenderer : Component
    {
        public Vector3[] positions = new Vector3[2];
        public float startWidth, endWidth;

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }
}

namespace UnityEngine.UI
{
}
