// Stand-in for Unity's components: Component, Behaviour, MonoBehaviour, Transform (no rotation), colliders, camera, audio.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Components are attached to a GameObject and send their component lookups to it. Behaviour
    /// keeps its own enabled flag, and for a MonoBehaviour each change of that flag is passed to
    /// EngineLoop.Sync. Transform keeps a parent link and an ordered child list and builds world
    /// position and lossy scale by walking up the parents. Reparenting moves the transform between
    /// child lists, can restore the old world values, and then calls EngineLoop.SyncTree on the
    /// object.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal bool destroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] bool mEnabled = true;

        /// <summary>Toggling it on an active object runs OnEnable/OnDisable at once.</summary>
        public bool enabled
        {
            get => mEnabled;
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                if (this is MonoBehaviour mb) EngineLoop.Sync(mb);
            }
        }

        public bool isActiveAndEnabled => mEnabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by EngineLoop.
        internal bool awoken, enableSent, started;

        /// <summary>Runs the routine to its first yield now; the handle is non-null even if it already ended.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(routine);
    }

    /// <summary>Position and scale only. World position = parent's world position + parent's lossy scale * localPosition.</summary>
    public class Transform : Component
    {
        Transform mParent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>Setting it keeps the world position and scale, as Unity does.</summary>
        public Transform parent
        {
            get => mParent;
            set => SetParent(value, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == mParent) return;
            Vector3 worldPosition = position, worldScale = lossyScale;
            mParent?.children.Remove(this);
            mParent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                localScale = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale);
            }
            EngineLoop.SyncTree(gameObject);
        }

        internal void Detach()
        {
            mParent?.children.Remove(this);
            mParent = null;
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => mParent == null ? 0 : mParent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (mParent == null) return;
            var siblings = mParent.children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public Vector3 lossyScale => mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale);

        public Vector3 position
        {
            get => mParent == null ? localPosition : mParent.position + Vector3.Scale(mParent.lossyScale, localPosition);
            set => localPosition = mParent == null ? value : Divide(value - mParent.position, mParent.lossyScale);
        }

        static Vector3 Divide(Vector3 v, Vector3 by) =>
            new Vector3(by.x == 0 ? 0 : v.x / by.x, by.y == 0 ? 0 : v.y / by.y, by.z == 0 ? 0 : v.z / by.z);
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider { }

    /// <summary>Screen pixels are world units here.</summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// The point comes back unchanged. In Unity it would be projected through the camera's view
        /// and projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    /// <summary>No audio device: Play only counts.</summary>
    public class AudioSource : Behaviour
    {
        public int PlayCount { get; private set; }

        public void Play() => PlayCount++;
    }
}
