/*
 * Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking, UnityEngine.AddressableAssets): a plain object
 * model that lets the plug-in run outside the engine. Objects are cloned by copying their fields, prefabs run nothing,
 * and Time.Tick advances the world one fixed step. Nothing is rendered. Only the members that src/ calls, and the few
 * that the host (example/) needs to load assets, spawn and tick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject gameObject = original as GameObject ?? (original as Component)?.gameObject;
            if (gameObject == null)
            {
                T copy = (T)FormatterServices.GetUninitializedObject(original.GetType());
                CopyFields(copy, original, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = Clone(gameObject, gameObject.name + "(Clone)", false);
            return (T)map[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform transform = (copy as GameObject)?.transform ?? (copy as Component).transform;
            transform.position = position;
            transform.rotation = rotation;
            return copy;
        }

        // Copies the hierarchy below gameObject; references inside it point at the copies. A prefab copy runs nothing.
        internal static Dictionary<object, object> Clone(GameObject gameObject, string name, bool asPrefab)
        {
            Dictionary<object, object> map = new Dictionary<object, object>();
            List<GameObject> objects = gameObject.GetComponentsInChildren<Transform>().Select(t => t.gameObject).ToList();
            foreach (GameObject source in objects)
            {
                map[source] = FormatterServices.GetUninitializedObject(typeof(GameObject));
                foreach (Component component in source.components)
                {
                    map[component] = FormatterServices.GetUninitializedObject(component.GetType());
                }
            }
            foreach (KeyValuePair<object, object> pair in map.ToList())
            {
                CopyFields(pair.Value, pair.Key, map);
            }
            GameObject root = (GameObject)map[gameObject];
            root.transform.parent = null;
            root.name = name;
            foreach (GameObject source in objects)
            {
                GameObject copy = (GameObject)map[source];
                copy.isPrefab = asPrefab;
                if (!asPrefab)
                {
                    copy.components.ForEach(c => (c as MonoBehaviour)?.Wake());
                }
            }
            return map;
        }

        private static void CopyFields(object copy, object source, Dictionary<object, object> map)
        {
            for (Type type = source.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(copy, Remap(field.GetValue(source), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Type || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            object mapped;
            if (map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            if (value is Array array)
            {
                Array arrayCopy = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return arrayCopy;
            }
            if (value is IList list)
            {
                IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    listCopy.Add(Remap(item, map));
                }
                return listCopy;
            }
            if (value.GetType().IsValueType)
            {
                // value is a fresh box, so its fields are remapped in place.
                CopyFields(value, value, map);
            }
            return value;
        }

        /// <summary>
        /// Destruction takes effect at once, and the object tests false right away, whereas Unity
        /// defers Destroy to the end of the frame. OnDisable runs for behaviours that are not on
        /// prefabs, but OnDestroy is never called here, while Unity calls it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
            {
                gameObject.transform.SetParent(null);
                foreach (Transform transform in gameObject.GetComponentsInChildren<Transform>())
                {
                    transform.gameObject.destroyed = true;
                    transform.gameObject.components.ToList().ForEach(Destroy);
                }
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour behaviour && !component.gameObject.isPrefab)
                {
                    behaviour.Call("OnDisable");
                }
            }
            obj.destroyed = true;
        }

        public static void DestroyImmediate(Object obj)
        {
            Destroy(obj);
        }
    }

    public sealed class GameObject : Object
    {
        public Transform transform;
        internal List<Component> components = new List<Component>();
        internal bool isPrefab;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (!isPrefab)
            {
                (component as MonoBehaviour)?.Wake();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return GetComponents<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Only the parent's position is added here, and its rotation and scale are ignored, unlike
        /// Unity, which applies the whole parent transform. A child at local (0, 0, 1) under a
        /// parent at (5, 0, 0) sits at (5, 0, 1) here, however the parent is turned.
        /// </summary>
        public Vector3 position
        {
            get { return parent ? parent.position + localPosition : localPosition; }
            set { localPosition = parent ? value - parent.position : value; }
        }

        /// <summary>
        /// This stays local, so it never includes the parent's rotation, whereas Unity's rotation
        /// is the world rotation.
        /// </summary>
        public Quaternion rotation
        {
            get { return localRotation; }
            set { localRotation = value; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Only a direct child's name matches here, while Unity's Find also accepts a
        /// slash-separated path to deeper children.
        /// </summary>
        public Transform Find(string childName)
        {
            return children.FirstOrDefault(c => c.name == childName);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static List<MonoBehaviour> live = new List<MonoBehaviour>();
        internal bool started;

        /// <summary>
        /// OnEnable is called whatever enabled holds, unlike Unity, which skips it for a disabled
        /// component.
        /// </summary>
        internal void Wake()
        {
            Call("Awake");
            Call("OnEnable");
            live.Add(this);
        }

        // Runs a message method such as Awake or FixedUpdate, of any visibility, as the engine does.
        internal void Call(string message)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(this, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        /// <summary>
        /// This stays at 0.02, one Update per fixed step in Tick, while in Unity it is the measured
        /// frame time.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float fixedTime;

        /// <summary>Advances the world one fixed step: Start where due, then FixedUpdate, then Update.</summary>
        public static void Tick()
        {
            MonoBehaviour[] behaviours = MonoBehaviour.live.ToArray();
            // Start runs here even for a behaviour whose enabled is false, unlike Unity, which
            // waits until it is enabled.
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b && !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            fixedTime += fixedDeltaTime;
            Array.ForEach(behaviours, b => { if (b && b.enabled) b.Call("FixedUpdate"); });
            Array.ForEach(behaviours, b => { if (b && b.enabled) b.Call("Update"); });
            MonoBehaviour.live.RemoveAll(b => !b);
        }
    }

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

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

        public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }

        public Vector3 normalized { get { return magnitude > 1E-05f ? this / magnitude : zero; } }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1E-05f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override bool Equals(object other) { return other is Vector3 v && this == v; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }
        public override string ToString() { return string.Format("({0:0.##}, {1:0.##}, {2:0.##})", x, y, z); }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double half = angle * Math.PI / 360.0;
            Vector3 v = axis.normalized * (float)Math.Sin(half);
            return new Quaternion(v.x, v.y, v.z, (float)Math.Cos(half));
        }

        // Rotates about z, then x, then y, as the engine does.
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, new Vector3(1f, 0f, 0f)) * AngleAxis(z, Vector3.forward);
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            return Euler((float)(-Math.Asin(f.y) * 180.0 / Math.PI), (float)(Math.Atan2(f.x, f.z) * 180.0 / Math.PI), 0f);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0f) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(r.x, r.y, r.z);
        }

        public override string ToString() { return string.Format("({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", x, y, z, w); }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static Color white { get { return new Color { r = 1f, g = 1f, b = 1f, a = 1f }; } }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed of 1 gives every process the same sequence, unlike Unity, whose generator
        /// is seeded differently at each start.
        /// </summary>
        private static System.Random generator = new System.Random(1);

        public static float Range(float min, float max)
        {
            return min + (float)generator.NextDouble() * (max - min);
        }

        public static Quaternion rotationUniform
        {
            // Three independent Euler angles are drawn here, whereas Unity's rotationUniform is
            // spread evenly over all rotations.
            get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); }
        }
    }

    public static class Application
    {
        public static List<string> openedURLs = new List<string>();

        /// <summary>
        /// The address is recorded and printed rather than opened as Unity would, and tests read
        /// openedURLs.
        /// </summary>
        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Console.WriteLine("Application.OpenURL: " + url);
        }
    }

    public class AssetBundle : Object
    {
        private List<string> assetNames;

        /// <summary>
        /// The stream is read as text with one asset name per line, not as a Unity bundle file.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                return new AssetBundle { assetNames = reader.ReadToEnd().Split('\n').Select(l => l.Trim()).ToList() };
            }
        }

        public T LoadAsset<T>(string assetName) where T : Object
        {
            // Any listed name yields a new Sprite whatever T is, so asking for another asset type
            // gets null from the as-cast.
            return assetNames.Contains(assetName) ? new Sprite { name = assetName } as T : null;
        }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public List<string> shaderKeywords = new List<string>();

        public void DisableKeyword(string keyword)
        {
            shaderKeywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return shaderKeywords.Contains(keyword);
        }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// This is a plain field, while Unity's material getter makes a per-renderer copy of the
        /// shared material.
        /// </summary>
        public Material material;
        public Material[] sharedMaterials;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class Collider : Component
    {
    }

    public class CapsuleCollider : Collider
    {
        public float radius;
        public float height;
    }

    public class SphereCollider : Collider
    {
        public float radius;
    }

    public class MeshCollider : Collider
    {
    }

    public class Animator : Behaviour
    {
        private List<string> trueBools = new List<string>();

        public void SetBool(string boolName, bool value)
        {
            trueBools.Remove(boolName);
            if (value)
            {
                trueBools.Add(boolName);
            }
        }

        public bool GetBool(string boolName)
        {
            return trueBools.Contains(boolName);
        }
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// This is always true here, so server-only code always runs, whereas in Unity it is true
        /// only while a server is active.
        /// </summary>
        public static bool active = true;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public bool localPlayerAuthority;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static Dictionary<string, Object> assets;

        /// <summary>
        /// The handle completes at once from a table built by RoR2.GameAssets on first use. An
        /// unknown key throws KeyNotFoundException from the dictionary, while Addressables reports
        /// a failed operation instead.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            if (assets == null)
            {
                assets = RoR2.GameAssets.Build();
            }
            return new AsyncOperationHandle<T> { result = (T)assets[(string)key] };
        }
    }

    public struct AsyncOperationHandle<T>
    {
        internal T result;

        public T WaitForCompletion()
        {
            return result;
        }
    }
}
