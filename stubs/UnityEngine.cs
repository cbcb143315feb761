// Stand-in for the Unity engine (namespace UnityEngine): objects and components, the transform
// hierarchy, plain physics, input, time and the frame loop, with the members the game's scripts and
// the start (example/) call. Not Unity's code; no rendering and no collision response.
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

        /// <summary>A destroyed object equals null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t) => Engine.destroys.Add((obj, Time.time + t));

        /// <summary>Copies a prefab into the scene, with copies of its components and their field values.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (Component component in original.components)
            {
                // A shallow copy: fields that point at the prefab or its components still point
                // there, and children are not copied, whereas Unity clones the hierarchy and
                // remaps such references to the copy.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.Attach(clone);
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;
        internal bool activeSelf = true;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.scene.Add(this);
        }

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string tag) => this.tag == tag;
        /// <summary>
        /// The transform is not in components, so GetComponent&lt;Transform&gt;() gives null here,
        /// while Unity returns the transform.
        /// </summary>
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too, unlike Unity's default, which skips components on
        /// inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? transform.children.Select(child => child.gameObject.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T { gameObject = this });

        internal Component Attach(Component component)
        {
            components.Add(component);
            if (component is MonoBehaviour behaviour && Engine.scene.Contains(this))
            {
                // Awake is deferred to the next StartPending here, whereas Unity calls Awake
                // during AddComponent or Instantiate on an active object.
                Engine.pending.Add(behaviour);
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the routine at once up to its first yield; the frame loop resumes it.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(new Engine.Routine { owner = this, body = routine });
    }

    public class Transform : Component
    {
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        /// <summary>Setting the parent keeps the world position and rotation, as the engine does.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : parent.rotation.inverse * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : parent.rotation.inverse * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        /// <summary>Turns forward toward the target, keeping world up.</summary>
        public void LookAt(Transform target)
        {
            Vector3 d = target.position - position;
            float toDegrees = 180f / MathF.PI;
            rotation = Quaternion.Euler(-MathF.Atan2(d.y, MathF.Sqrt(d.x * d.x + d.z * d.z)) * toDegrees, MathF.Atan2(d.x, d.z) * toDegrees, 0);
        }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    /// <summary>Mass 1: forces and accelerations are summed and applied at the physics step.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float drag;
        public bool useGravity = true;
        internal Vector3 acceleration;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
            {
                acceleration += force;
            }
            else
            {
                velocity += force;
            }
        }

        internal void Step(float dt)
        {
            velocity += (acceleration + (useGravity ? new Vector3(0, -9.81f, 0) : Vector3.zero)) * dt;
            velocity *= Math.Max(0, 1 - drag * dt);
            acceleration = Vector3.zero;
            position += velocity * dt;
        }
    }

    /// <summary>Keeps its settings; pulls nothing.</summary>
    public class SpringJoint : Component
    {
        public bool autoConfigureConnectedAnchor = true;
        public Vector3 connectedAnchor;
        public float maxDistance, minDistance, spring, damper, massScale;
    }

    /// <summary>An axis-aligned box of size around the transform's position.</summary>
    public class Collider : Component
    {
        public bool isTrigger;
        public Vector3 size = new Vector3(1, 1, 1);

        internal Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 min = transform.position - size / 2, max = transform.position + size / 2;
            return new Vector3(Math.Clamp(point.x, min.x, max.x), Math.Clamp(point.y, min.y, max.y), Math.Clamp(point.z, min.z, max.z));
        }
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        static IEnumerable<Collider> Colliders(int layerMask) =>
            Engine.scene.Where(o => o.activeInHierarchy && (layerMask & (1 << o.layer)) != 0).Select(o => o.GetComponent<Collider>()).Where(c => c != null);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).Any(c => Vector3.Distance(c.ClosestPoint(position), position) <= radius);

        /// <summary>Sweeps the sphere along a unit direction; colliders it starts inside are not hit.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = float.PositiveInfinity;
            foreach (Collider c in Colliders(layerMask))
            {
                // The ray against the box grown by the radius, one pair of slabs an axis.
                Vector3 from = origin - c.transform.position, half = c.size / 2;
                float near = 0, far = maxDistance;
                bool inside = true;
                foreach ((float o, float d, float h) in new[] { (from.x, direction.x, half.x), (from.y, direction.y, half.y), (from.z, direction.z, half.z) })
                {
                    inside &= Math.Abs(o) < h + radius;
                    float t1 = (-h - radius - o) / d, t2 = (h + radius - o) / d;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (!inside && near <= far && near < nearest)
                {
                    nearest = near;
                    hitInfo.point = c.ClosestPoint(origin + direction * near);
                }
            }
            return nearest < float.PositiveInfinity;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
    }

    public class MeshRenderer : Behaviour
    {
    }

    public class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        /// <summary>An index past positionCount is ignored, as the engine ignores it.</summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index < positions.Length)
            {
                positions[index] = position;
            }
        }

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class SerializeField : Attribute
    {
    }

    public static class Time
    {
        public static float deltaTime, time, timeScale = 1;
    }

    public enum KeyCode { R, Escape }

    /// <summary>Buttons and keys held this frame, as the host hands them to Engine.Frame.</summary>
    public static class Input
    {
        internal static HashSet<string> held = new HashSet<string>(), heldBefore = new HashSet<string>();
        /// <summary>
        /// Any name works here; Unity throws for a button that is not set up in its input settings.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => held.Contains(buttonName) && !heldBefore.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => !held.Contains(buttonName) && heldBefore.Contains(buttonName);
        public static bool GetKeyDown(KeyCode key) => GetButtonDown(key.ToString());
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
    }

    /// <summary>
    /// The engine's part, driven by the host: the scene, the frame loop, coroutines, tweens, the
    /// destroys due and the contacts between colliders.
    /// </summary>
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public float until;
        }

        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        internal static readonly List<(Object target, float time)> destroys = new List<(Object, float)>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(float start, float duration, Action<float> apply)> tweens = new List<(float, float, Action<float>)>();
        static int frameCount;

        public static IEnumerable<GameObject> Objects => scene.Where(o => o.activeInHierarchy);

        /// <summary>A new scene, as a scene load starts one: every object destroyed, time back at 0.</summary>
        public static void Reset()
        {
            scene.ToList().ForEach(DestroyNow);
            pending.Clear();
            destroys.Clear();
            routines.Clear();
            tweens.Clear();
            Input.held.Clear();
            // Unity's Time.time keeps counting across scene loads; only timeSinceLevelLoad
            // restarts.
            Time.time = 0;
            Time.timeScale = 1;
        }

        /// <summary>Keeps the object out of the running scene, to be copied by Instantiate.</summary>
        public static void Prefab(GameObject original)
        {
            scene.Remove(original);
            pending.RemoveAll(behaviour => behaviour.gameObject == original);
        }

        /// <summary>
        /// Contacts happen only when the host calls these. Unity finds them in its physics step and
        /// sends them only when a Rigidbody is involved; here any two colliders get them.
        /// </summary>
        public static void Touch(GameObject a, GameObject b) => Contact(a, b, "Enter");
        public static void Leave(GameObject a, GameObject b) => Contact(a, b, "Exit");

        /// <summary>Both sides hear of it: the other's collider when either is a trigger, else a Collision.</summary>
        static void Contact(GameObject a, GameObject b, string phase)
        {
            StartPending();
            Collider colliderA = a.GetComponent<Collider>(), colliderB = b.GetComponent<Collider>();
            bool trigger = colliderA.isTrigger || colliderB.isTrigger;
            Send(a, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? colliderB : new Collision { gameObject = b });
            Send(b, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? colliderA : new Collision { gameObject = a });
        }

        internal static void Tween(float duration, Action<float> apply) => tweens.Add((Time.time, duration, apply));

        /// <summary>One frame of dt seconds (before timeScale) with these buttons and keys held.</summary>
        public static void Frame(float dt, IEnumerable<string> held)
        {
            frameCount++;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.heldBefore = Input.held;
            Input.held = new HashSet<string>(held);
            StartPending();
            if (Time.timeScale > 0)
            {
                // FixedUpdate and the physics step run exactly once a frame with the scaled delta;
                // Unity steps at a fixed timestep, zero or more times a frame.
                Broadcast("FixedUpdate");
                foreach (Rigidbody body in Objects.Select(o => o.GetComponent<Rigidbody>()).Where(b => b != null).ToList())
                {
                    body.Step(Time.deltaTime);
                }
            }
            Broadcast("Update");
            RunRoutines(false);
            foreach (var tween in tweens.ToList())
            {
                float t = Math.Min(1, (Time.time - tween.start) / tween.duration);
                tween.apply(t);
                if (t >= 1)
                {
                    tweens.Remove(tween);
                }
            }
            Broadcast("LateUpdate");
            RunRoutines(true);
            foreach (var due in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(due);
                DestroyNow(due.target);
            }
        }

        /// <summary>New behaviours get Awake, then Start, before their first Update or contact.</summary>
        static void StartPending()
        {
            while (pending.Count > 0)
            {
                var starting = pending.ToList();
                pending.Clear();
                starting.ForEach(behaviour => Call(behaviour, "Awake"));
                starting.ForEach(behaviour => Call(behaviour, "Start"));
                starting.ForEach(behaviour => behaviour.started = true);
            }
        }

        static void Broadcast(string message)
        {
            foreach (GameObject o in Objects.ToList())
            {
                foreach (MonoBehaviour behaviour in o.components.OfType<MonoBehaviour>().Where(b => b.started && b.enabled && !b.destroyed).ToList())
                {
                    Call(behaviour, message);
                }
            }
        }

        static void Send(GameObject target, string message, object argument)
        {
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToList())
            {
                Call(behaviour, message, argument);
            }
        }

        static void Call(MonoBehaviour behaviour, string message, params object[] arguments)
        {
            try
            {
                behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, arguments);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException);
            }
        }

        /// <summary>Resumes what is due: yield null the next frame, WaitForSeconds in game time, WaitForEndOfFrame at the end.</summary>
        static void RunRoutines(bool endOfFrame)
        {
            foreach (Routine routine in routines.ToList())
            {
                // Coroutines stop only when their owner is destroyed; Unity also stops them when
                // the owner's object is deactivated.
                if (routine.owner.destroyed)
                {
                    routines.Remove(routine);
                }
                else if (endOfFrame ? routine.body.Current is WaitForEndOfFrame
                    : !(routine.body.Current is WaitForEndOfFrame) && routine.frame < frameCount && Time.time >= routine.until)
                {
                    routines.Remove(routine);
                    Resume(routine);
                }
            }
        }

        internal static void Resume(Routine routine)
        {
            if (routine.body.MoveNext())
            {
                routine.frame = frameCount;
                routine.until = routine.body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
                routines.Add(routine);
            }
        }

        static void DestroyNow(Object target)
        {
            if (target is null || target.destroyed)
            {
                return;
            }
            // No OnDestroy is sent here, unlike Unity, which calls it on each destroyed behaviour.
            target.destroyed = true;
            if (target is GameObject gameObject)
            {
                scene.Remove(gameObject);
                gameObject.transform.children.ToList().ForEach(child => DestroyNow(child.gameObject));
                gameObject.components.ForEach(component => component.destroyed = true);
            }
            else if (target is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }
    }
}

// Named in PlayerController's usings only; an assembly shows a namespace by a type in it.
namespace UnityEngine.SceneManagement
{
    internal class Named
    {
    }
}
