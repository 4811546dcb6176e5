// Stand-in for Unity's UnityEngine.Object (null semantics, Instantiate, Destroy), Resources, ScriptableObject, Debug and the component attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>Base of every engine object. A destroyed object compares equal to null.</summary>
    public partial class Object
    {
        internal static readonly List<Object> _objects = new List<Object>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly Dictionary<Type, FieldInfo[]> _fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static int _nextId;

        private int _id;
        private string _name = "";
        internal bool _destroyed;

        public Object()
        {
            Register();
        }

        /// <summary>The object's name; a component's name is its GameObject's.</summary>
        public string name
        {
            get => this is Component c && c.gameObject is not null ? ((Object)c.gameObject)._name : _name;
            set
            {
                if (this is Component c && c.gameObject is not null)
                {
                    ((Object)c.gameObject)._name = value;
                }
                else
                {
                    _name = value;
                }
            }
        }

        public int GetInstanceID() => _id;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object exists) => exists != null;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && _destroyed;

        public override int GetHashCode() => _id;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Instantiate((Object)original, parent, worldPositionStays);

        public static Object Instantiate(Object original) => Instantiate(original, null, false);

        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);

        /// <summary>
        /// Copies a GameObject hierarchy (or a component's whole GameObject) with all components,
        /// pointing references inside the original hierarchy at their copies. Other objects are
        /// copied shallowly.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            // A null original fails here with a NullReferenceException at the MemberwiseClone
            // call, whereas Unity throws an ArgumentException saying the object to instantiate is
            // null.
            if (!(original is GameObject) && !(original is Component))
            {
                // Unity copies a ScriptableObject or other non-scene object through serialization,
                // so its lists and nested serializable data become new instances. This
                // MemberwiseClone instead shares every reference field with the original.
                var clone = (Object)original.MemberwiseClone();
                clone.Register();
                clone._name = original._name + "(Clone)";
                return clone;
            }

            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";

            if (parent is not null)
            {
                Transform t = copy.transform;
                t.Relink(parent);
                if (instantiateInWorldSpace)
                {
                    t.localScale = Transform.Div(source.transform.lossyScale, parent.lossyScale);
                    t.position = source.transform.position;
                }
            }
            // Awake and OnEnable run now on the copy's behaviours that are active in hierarchy.
            copy.SyncTree();
            return map[original];
        }

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is not null)
            {
                _destroyQueue.Add(obj);
            }
        }

        /// <summary>Destroys the object at once: a GameObject with its children and components.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyTree();
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            }
            else if (obj is Component component)
            {
                component.DestroyComponent();
            }
            else
            {
                obj._destroyed = true;
            }
        }

        /// <summary>Nothing to do: the stand-in never loads another scene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>Runs the Destroy calls queued during the frame.</summary>
        internal static void FlushDestroyQueue()
        {
            Object[] queued = _destroyQueue.ToArray();
            _destroyQueue.Clear();
            foreach (Object obj in queued)
            {
                DestroyImmediate(obj);
            }
            _objects.RemoveAll(o => o._destroyed);
        }

        private void Register()
        {
            _id = ++_nextId;
            _destroyed = false;
            _objects.Add(this);
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            if (source.transform is RectTransform)
            {
                copy.UseRectTransform();
            }
            copy._activeSelf = source._activeSelf;
            copy.layer = source.layer;
            map[source] = copy;
            foreach (Component c in source._components)
            {
                Component cc = c is Transform ? copy.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform))
                {
                    copy.Attach(cc);
                }
                map[c] = cc;
            }
            foreach (Transform child in source.transform._children)
            {
                CloneTree(child.gameObject, map).transform.Relink(copy.transform);
            }
            return copy;
        }

        // Shallow copy of every serialized instance field, with references into the copied
        // hierarchy remapped and UnityEvents replaced by fresh, empty ones.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                object value = f.GetValue(from);
                // Unity copies the persistent listeners of a serialized UnityEvent into the clone.
                // Here the clone's events always start empty, so listeners wired on the original
                // are not carried over.
                if (value is UnityEventBase || typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                {
                    Type type = value?.GetType() ?? f.FieldType;
                    value = type.IsAbstract ? null : Activator.CreateInstance(type, true);
                }
                else if (value is Object)
                {
                    value = Remap(value, map);
                }
                else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                {
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(Remap(copy.GetValue(i), map), i);
                    }
                    value = copy;
                }
                else if (value is IList list && value.GetType().IsGenericType
                         && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        copy.Add(Remap(item, map));
                    }
                    value = copy;
                }
                // Lists and arrays of non-Object elements, and nested serializable classes, are
                // assigned by reference, so the original and the copy share them. Unity's
                // serialized copy gives the clone its own instances.
                f.SetValue(to, value);
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
            => value is Object obj && map.TryGetValue(obj, out Object copy) ? copy : value;

        // Instance fields from the component's type up to Component, without [NonSerialized] ones.
        private static FieldInfo[] Fields(Type type)
        {
            if (!_fieldCache.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    foreach (FieldInfo f in t.GetFields(flags))
                    {
                        // Unity copies only fields of serializable types that are public or marked
                        // [SerializeField]. This list takes every instance field not marked
                        // [NonSerialized], private ones included, so a copy can carry state that
                        // Unity would leave at its default.
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            list.Add(f);
                        }
                    }
                }
                fields = list.ToArray();
                _fieldCache[type] = fields;
            }
            return fields;
        }
    }

    /// <summary>Finds loaded objects.</summary>
    public static partial class Resources
    {
        /// <summary>Every live object of the type, active or not.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object obj in Object._objects)
            {
                if (obj is T t && !obj._destroyed)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }
    }

    /// <summary>A data object that lives outside GameObjects.</summary>
    public partial class ScriptableObject : Object
    {
        /// <summary>
        /// Unity also calls Awake and OnEnable on a ScriptableObject made by CreateInstance; this
        /// stub only runs the constructor.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    /// <summary>Log output, written to the console.</summary>
    public static partial class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);

        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    /// <summary>Marks a private field as serialized.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class SerializeField : Attribute
    {
    }

    /// <summary>Components that AddComponent adds first when they are missing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed partial class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent)
        {
            m_Type1 = requiredComponent2;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
            : this(requiredComponent, requiredComponent2)
        {
            m_Type2 = requiredComponent3;
        }
    }
}
