// Stand-in for Unity's UnityEngine.GameObject and UnityEngine.Component (activation, component lookup) and SceneManagement.Scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>A node of the scene: a Transform plus components, active or not.</summary>
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        /// <summary>A RectTransform in the list replaces the Transform; the other types are added in order.</summary>
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                if (type == typeof(RectTransform))
                {
                    UseRectTransform();
                }
                else if (type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform => (Transform)_components[0];

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and reports an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
            => _activeSelf && (transform._parent is null || transform._parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Every live object reports the same valid scene here, while Unity gives the scene the
        /// object actually belongs to.
        /// </summary>
        public Scene scene => new Scene(!_destroyed);

        public void SetActive(bool value)
        {
            if (_activeSelf != value)
            {
                _activeSelf = value;
                SyncTree();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the component (after its [RequireComponent] ones) and calls its Awake at once.</summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type type in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (type == typeof(RectTransform))
                    {
                        UseRectTransform();
                    }
                    else if (type != null && GetComponent(type) == null)
                    {
                        AddComponent(type);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is Behaviour behaviour)
            {
                behaviour.OnAdded();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>This object's and its descendants' components, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t is not null; t = t._parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
        }

        /// <summary>Swaps the plain Transform for a RectTransform in the same place of the hierarchy.</summary>
        internal void UseRectTransform()
        {
            Transform old = transform;
            if (old is RectTransform)
            {
                return;
            }
            var rect = new RectTransform { _gameObject = this, _localScale = old._localScale, _parent = old._parent };
            _components[0] = rect;
            if (old._parent is not null)
            {
                List<Transform> siblings = old._parent._children;
                siblings[siblings.IndexOf(old)] = rect;
            }
            foreach (Transform child in old._children)
            {
                child._parent = rect;
                rect._children.Add(child);
            }
            rect.localPosition = old._localPosition;
            old._destroyed = true;
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            foreach (Transform child in transform._children)
            {
                child.gameObject.CollectInChildren(list, includeInactive);
            }
        }

        /// <summary>Brings every behaviour of the subtree in line with its active state (Awake, OnEnable, OnDisable).</summary>
        internal void SyncTree()
        {
            foreach (Component c in _components.ToArray())
            {
                if (c is Behaviour behaviour)
                {
                    behaviour.Sync();
                }
            }
            foreach (Transform child in transform._children.ToArray())
            {
                child.gameObject.SyncTree();
            }
        }

        internal void DestroyTree()
        {
            Behaviour[] behaviours = GetComponentsInChildren<Behaviour>(true);
            foreach (Behaviour b in behaviours)
            {
                b._dying = true;
            }
            // First every OnDisable, then every OnDestroy, as when Unity destroys a hierarchy.
            foreach (Behaviour b in behaviours)
            {
                b.Sync();
            }
            foreach (Behaviour b in behaviours)
            {
                if (b._awoken)
                {
                    b.Send("OnDestroy");
                }
            }
            transform.Relink(null);
            MarkDestroyed();
        }

        private void MarkDestroyed()
        {
            _destroyed = true;
            foreach (Component c in _components)
            {
                c._destroyed = true;
            }
            foreach (Transform child in transform._children)
            {
                child.gameObject.MarkDestroyed();
            }
        }
    }

    /// <summary>Something attached to a GameObject.</summary>
    public partial class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);

        internal void DestroyComponent()
        {
            if (this is Behaviour b)
            {
                b._dying = true;
                b.Sync();
                if (b._awoken)
                {
                    b.Send("OnDestroy");
                }
            }
            _gameObject._components.Remove(this);
            _destroyed = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The stand-in's one scene: every live object is in it.</summary>
    public partial struct Scene
    {
        private readonly bool _valid;

        internal Scene(bool valid)
        {
            _valid = valid;
        }

        /// <summary>
        /// This is always "Main" for a valid scene here, while Unity gives the loaded scene's own
        /// name.
        /// </summary>
        public string name => _valid ? "Main" : null;

        public bool IsValid() => _valid;
    }
}
