using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small tween engine. Tweens run on a hidden object created on first use, which advances every
/// started tween each frame: the delay first, then OnStart, then OnUpdate with the eased value,
/// then OnComplete after the last update. A stopped tween calls nothing more.
/// </summary>
public class Tween : MonoBehaviour
{
    public enum Ease
    {
        linear,
        easeInQuad,
        easeOutQuad,
        easeInOutQuad
    }

    static Tween runner;
    static readonly List<Base> running = new List<Base>();

    public class Base
    {
        protected float time;
        protected float delay;
        protected float from = 0f;
        protected float to = 1f;
        protected float elapsed;
        protected bool started;

        Tween.Ease ease = Tween.Ease.easeInOutQuad;
        Action onStart;
        Action<float> onUpdate;
        Action onComplete;
        bool loop;
        bool pingPong;
        bool realTime;
        bool stopped;

        internal object target;
        internal string[] tags = new string[0];

        public Base(float time, float delay)
        {
            this.time = time;
            this.delay = delay;
        }

        public Base From(float value) { from = value; return this; }
        public Base To(float value) { to = value; return this; }
        public Base OnStart(Action action) { onStart = action; return this; }
        public Base OnUpdate(Action<float> action) { onUpdate = action; return this; }
        public Base OnComplete(Action action) { onComplete = action; return this; }
        public Base Target(object value) { target = value; return this; }
        public Base Tags(params string[] values) { tags = values ?? new string[0]; return this; }
        public Base Ease(Tween.Ease value) { ease = value; return this; }

        /// <summary>
        /// Restarts after each cycle; OnComplete is not called for a looping tween.
        /// </summary>
        public Base Loop { get { loop = true; return this; } }

        /// <summary>
        /// One cycle goes from From to To and back again, taking twice the time.
        /// </summary>
        public Base PingPong { get { pingPong = true; return this; } }

        /// <summary>
        /// Runs on unscaled time, so it also advances while Time.timeScale is zero.
        /// </summary>
        public Base RealTime { get { realTime = true; return this; } }

        public Base Start()
        {
            EnsureRunner();
            stopped = false;
            started = false;
            elapsed = -delay;
            if (!running.Contains(this))
            {
                running.Add(this);
            }
            return this;
        }

        public void Stop()
        {
            stopped = true;
            running.Remove(this);
        }

        internal bool HasTag(string tag)
        {
            return Array.IndexOf(tags, tag) >= 0;
        }

        internal void Advance()
        {
            // A tween whose target object was destroyed stops without further calls.
            UnityEngine.Object unityTarget = target as UnityEngine.Object;
            if (!ReferenceEquals(unityTarget, null) && unityTarget == null)
            {
                Stop();
            }
            if (stopped)
            {
                return;
            }

            elapsed += realTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (elapsed < 0f)
            {
                return;
            }

            if (!started)
            {
                started = true;
                Begin();
                if (onStart != null)
                {
                    onStart();
                }
                if (stopped)
                {
                    return;
                }
            }

            float cycle = pingPong ? time * 2f : time;
            bool finished = elapsed >= cycle;
            if (finished && loop && cycle > 0f)
            {
                elapsed %= cycle;
                finished = false;
            }

            float p = time > 0f ? Mathf.Min(elapsed, cycle) / time : 1f;
            if (pingPong && p > 1f)
            {
                p = 2f - p;
            }

            Apply(from + (to - from) * Evaluate(p));
            if (stopped)
            {
                return;
            }

            if (finished)
            {
                Stop();
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        protected virtual void Begin()
        {
        }

        protected virtual void Apply(float value)
        {
            if (onUpdate != null)
            {
                onUpdate(value);
            }
        }

        float Evaluate(float p)
        {
            switch (ease)
            {
                case Tween.Ease.easeInQuad:
                    return p * p;
                case Tween.Ease.easeOutQuad:
                    return p * (2f - p);
                case Tween.Ease.easeInOutQuad:
                    return p < 0.5f ? 2f * p * p : -1f + (4f - 2f * p) * p;
                default:
                    return p;
            }
        }
    }

    /// <summary>
    /// Moves, rotates or scales a component's transform from where it is when the delay ends to
    /// the given target.
    /// </summary>
    public class TransformTween : Base
    {
        public enum Kind
        {
            Move,
            Rotate,
            Scale
        }

        readonly Transform transform;
        readonly Kind kind;
        Func<Vector3, Vector3> goal = v => v;
        Vector3 start;
        Vector3 end;

        public TransformTween(Component component, Kind kind, float time, float delay)
            : base(time, delay)
        {
            this.transform = component.transform;
            this.kind = kind;
            this.target = component;
        }

        public Base To(Vector3 value)
        {
            goal = v => value;
            return this;
        }

        public Base To(float x, float y)
        {
            goal = v => new Vector3(x, y, v.z);
            return this;
        }

        public Base ToZ(float z)
        {
            goal = v => new Vector3(v.x, v.y, z);
            return this;
        }

        protected override void Begin()
        {
            start = Current();
            end = goal(start);
            if (kind == Kind.Rotate)
            {
                // Angles take the short way round, so 355 to -10 turns by -5 degrees.
                end = start + new Vector3(Angle(end.x - start.x), Angle(end.y - start.y), Angle(end.z - start.z));
            }
        }

        protected override void Apply(float value)
        {
            Vector3 v = start + (end - start) * value;
            switch (kind)
            {
                case Kind.Move:
                    transform.localPosition = v;
                    break;
                case Kind.Rotate:
                    transform.localEulerAngles = v;
                    break;
                default:
                    transform.localScale = v;
                    break;
            }
            base.Apply(value);
        }

        Vector3 Current()
        {
            switch (kind)
            {
                case Kind.Move:
                    return transform.localPosition;
                case Kind.Rotate:
                    return transform.localEulerAngles;
                default:
                    return transform.localScale;
            }
        }

        static float Angle(float delta)
        {
            delta %= 360f;
            if (delta > 180f) delta -= 360f;
            if (delta < -180f) delta += 360f;
            return delta;
        }
    }

    /// <summary>
    /// A float from 0 to 1 (unless From/To say otherwise) over time seconds after delay seconds.
    /// </summary>
    public static Base Value(float time, float delay)
    {
        return new Base(time, delay);
    }

    /// <summary>
    /// Calls action once time seconds have passed.
    /// </summary>
    public static Base Delay(float time, Action action)
    {
        return new Base(time, 0f).OnComplete(action);
    }

    public static TransformTween Move(Component component, float time, float delay)
    {
        return new TransformTween(component, TransformTween.Kind.Move, time, delay);
    }

    public static TransformTween Rotate(Component component, float time, float delay)
    {
        return new TransformTween(component, TransformTween.Kind.Rotate, time, delay);
    }

    public static TransformTween Scale(Component component, float time, float delay)
    {
        return new TransformTween(component, TransformTween.Kind.Scale, time, delay);
    }

    /// <summary>
    /// Stops every running tween whose target is target.
    /// </summary>
    public static void Stop(object target)
    {
        Stop(target, null);
    }

    /// <summary>
    /// Stops the running tweens whose target is target and that carry tag (any tag when null).
    /// </summary>
    public static void Stop(object target, string tag)
    {
        foreach (Base tween in running.ToArray())
        {
            if (ReferenceEquals(tween.target, target) && (tag == null || tween.HasTag(tag)))
            {
                tween.Stop();
            }
        }
    }

    static void EnsureRunner()
    {
        // A destroyed runner (for example after the whole scene was torn down) is replaced, and
        // the tweens it was running are dropped with it.
        if (runner == null)
        {
            running.Clear();
            GameObject go = new GameObject("Tween");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            runner = go.AddComponent<Tween>();
        }
    }

    void Update()
    {
        if (runner != this)
        {
            return;
        }

        foreach (Base tween in running.ToArray())
        {
            try
            {
                tween.Advance();
            }
            catch (Exception e)
            {
                tween.Stop();
                Debug.LogException(e);
            }
        }
    }
}
