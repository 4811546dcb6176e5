// Stand-in for Unity's UnityEngine.Behaviour/MonoBehaviour (messages, coroutines), Time and the yield instructions; FrameDriver is stub-only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A component that can be enabled; receives Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy.</summary>
    public partial class Behaviour : Component
    {
        internal static readonly List<Behaviour> _all = new List<Behaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();

        private bool _enabled = true;
        // Lifecycle state: Awake called, OnEnable in force, Start called, being destroyed.
        [NonSerialized] internal bool _awoken, _live, _started, _dying;

        public Behaviour()
        {
            _all.Add(this);
        }

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    Sync();
                }
            }
        }

        public bool isActiveAndEnabled => _live;

        internal void OnAdded()
        {
            _awoken = true;
            Send("Awake");
            Sync();
        }

        /// <summary>Calls Awake on first activation and OnEnable/OnDisable when the enabled-and-active state flips.</summary>
        internal virtual void Sync()
        {
            if (_destroyed)
            {
                return;
            }
            bool active = !_dying && gameObject.activeInHierarchy;
            if (active && !_awoken)
            {
                _awoken = true;
                Send("Awake");
            }
            bool live = active && _enabled && !_dying;
            if (live != _live)
            {
                _live = live;
                Send(live ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>Calls the parameterless method of that name (any visibility), found once per type.</summary>
        internal void Send(string message)
        {
            Type type = GetType();
            if (!_messages.TryGetValue((type, message), out MethodInfo method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; method == null && t != typeof(Behaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                }
                _messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    /// <summary>Base of scripts; runs coroutines.</summary>
    public partial class MonoBehaviour : Behaviour
    {
        [NonSerialized] private readonly List<Coroutine> _coroutines = new List<Coroutine>();

        /// <summary>Runs the routine up to its first yield at once, then once per frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(routine);
            _coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine._done = true;
                _coroutines.Remove(routine);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in _coroutines)
            {
                coroutine._done = true;
            }
            _coroutines.Clear();
        }

        // Coroutines end when the GameObject becomes inactive or the behaviour is destroyed.
        internal override void Sync()
        {
            base.Sync();
            if (_dying || !gameObject.activeInHierarchy)
            {
                StopAllCoroutines();
            }
        }

        internal void StepCoroutines()
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (!coroutine._done && coroutine.Ready)
                {
                    coroutine.Step();
                }
            }
            _coroutines.RemoveAll(c => c._done);
        }
    }

    /// <summary>Base of what a coroutine can yield.</summary>
    public partial class YieldInstruction
    {
    }

    /// <summary>A running coroutine, as returned by StartCoroutine.</summary>
    public sealed partial class Coroutine : YieldInstruction
    {
        private readonly IEnumerator _routine;
        private int _frame;
        private object _wait;
        private double _until;
        internal bool _done;

        internal Coroutine(IEnumerator routine)
        {
            _routine = routine;
        }

        // A step waits at least for the next frame, and for the time its yielded wait asks.
        internal bool Ready => Time.frameCount > _frame
            && (_wait is WaitForSecondsRealtime ? Time._unscaledTime >= _until : !(_wait is WaitForSeconds) || Time._time >= _until);

        internal void Step()
        {
            _frame = Time.frameCount;
            try
            {
                if (!_routine.MoveNext())
                {
                    _done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                _done = true;
                return;
            }
            _wait = _routine.Current;
            if (_wait is WaitForSecondsRealtime realtime)
            {
                _until = Time._unscaledTime + realtime.waitTime;
            }
            else if (_wait is WaitForSeconds scaled)
            {
                _until = Time._time + scaled._seconds;
            }
        }
    }

    /// <summary>Waits the given game time.</summary>
    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    /// <summary>Waits the given unscaled (real) time.</summary>
    public partial class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }
    }

    /// <summary>Frame time, advanced by FrameDriver.</summary>
    public static partial class Time
    {
        internal static double _time;
        internal static double _unscaledTime;

        public static float time => (float)_time;

        public static float unscaledTime => (float)_unscaledTime;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            unscaledDeltaTime = dt;
            _time += dt;
            _unscaledTime += dt;
        }
    }

    /// <summary>STUB-ONLY: plays one frame of the engine loop.</summary>
    public static partial class FrameDriver
    {
        /// <summary>
        /// Advances Time, then calls Start on new behaviours, Update on all, resumes coroutines,
        /// calls LateUpdate on all and performs the queued Destroy calls.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Behaviour._all.RemoveAll(b => b._destroyed);
            // A snapshot: behaviours added during the frame start on the next one.
            Behaviour[] all = Behaviour._all.ToArray();
            foreach (Behaviour b in all)
            {
                if (b._live && !b._started && !b._destroyed)
                {
                    b._started = true;
                    b.Send("Start");
                }
            }
            foreach (Behaviour b in all)
            {
                if (b._live && b._started && !b._destroyed)
                {
                    b.Send("Update");
                }
            }
            foreach (Behaviour b in all)
            {
                if (b is MonoBehaviour m && !m._destroyed && m.gameObject.activeInHierarchy)
                {
                    m.StepCoroutines();
                }
            }
            foreach (Behaviour b in all)
            {
                if (b._live && b._started && !b._destroyed)
                {
                    b.Send("LateUpdate");
                }
            }
            Object.FlushDestroyQueue();
        }
    }
}
