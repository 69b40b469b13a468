// Stand-in for DOTween (DG.Tweening), the third-party tween library: tweens and sequences that
// interpolate each frame from a hidden updater object, with eases, loops, delays, callbacks and kill.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Runs tweens and sequences each frame from one hidden updater object, but with less than
    /// DOTween offers. It has only the eases listed here, so every member after InOutCubic has a
    /// different number than in DOTween, which also has Quart, Expo, Circ, Back, Elastic and Bounce
    /// eases. There is no pausing, and OnComplete is the only callback.
    /// </summary>
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuint, OutQuint, InOutQuint }
    public enum LoopType { Restart, Yoyo, Incremental }
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal bool killed, started, inSequence;
        internal TweenCallback onComplete;
        public bool IsActive() { return !killed; }
        public bool IsPlaying() { return !killed && started; }
        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) { Apply(duration, false); if (onComplete != null) onComplete(); }
            killed = true;
        }
        // Position within one cycle, eased, in [0,1], with the loop direction applied.
        internal void Apply(float t, bool backwards) { ApplyAt(Eval(duration <= 0 ? 1f : Mathf.Clamp01(t / duration)), backwards); }
        internal abstract void ApplyAt(float easedT, bool backwards);
        internal virtual float Eval(float t) { return Evaluate(ease, t); }

        /// <summary>Moves the tween on by dt seconds; true while it still runs.</summary>
        internal bool Advance(float dt)
        {
            if (killed) return false;
            elapsed += dt;
            float t = elapsed - delay;
            if (t < 0) return true;
            if (!started) { started = true; OnStart(); }
            while (true)
            {
                // Only Yoyo reverses. LoopType.Incremental plays like Restart here, with each
                // cycle starting again from the captured start value, whereas DOTween moves the
                // end on by the previous cycle's change.
                bool back = loopType == LoopType.Yoyo && completedLoops % 2 == 1;
                if (t < duration) { Apply(back ? duration - t : t, back); return true; }
                Apply(back ? 0f : duration, back);
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops) { killed = !inSequence || killed; if (onComplete != null) onComplete(); return false; }
                OnLoop();
                t -= duration; elapsed -= duration;
                if (duration <= 0) return true;
            }
        }
        internal virtual void OnStart() { }
        internal virtual void OnLoop() { }

        internal static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Mathf.Pow(1f - t, 3f);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
                case Ease.InQuint: return Mathf.Pow(t, 5f);
                case Ease.OutQuint: return 1f - Mathf.Pow(1f - t, 5f);
                case Ease.InOutQuint: return t < 0.5f ? 16f * Mathf.Pow(t, 5f) : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    /// <summary>Drives one value from where it is when the tween starts to an end value.</summary>
    public class Tweener : Tween
    {
        readonly Func<Vector4> getter;
        readonly Action<Vector4> setter;
        readonly Func<bool> alive;
        Vector4 from, to;
        internal Tweener(Func<Vector4> getter, Action<Vector4> setter, Vector4 to, float duration, Func<bool> alive)
        {
            this.getter = getter; this.setter = setter; this.to = to; this.duration = duration; this.alive = alive;
        }
        internal override void OnStart() { from = getter(); }
        internal override void ApplyAt(float e, bool backwards)
        {
            if (!started) OnStart();
            if (alive != null && !alive()) { killed = true; return; }
            setter(new Vector4(from.x + (to.x - from.x) * e, from.y + (to.y - from.y) * e, from.z + (to.z - from.z) * e, from.w + (to.w - from.w) * e));
        }
    }

    /// <summary>Tweens and intervals placed on one time line.</summary>
    public class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
        float lastStart;
        internal Sequence() { ease = Ease.Linear; }
        internal override float Eval(float t) { return t; }
        public Sequence Append(Tween t) { Place(duration, t); return this; }
        public Sequence Join(Tween t) { Place(lastStart, t); return this; }
        public Sequence Insert(float at, Tween t) { Place(at, t); return this; }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence PrependInterval(float interval)
        {
            for (int i = 0; i < items.Count; i++) items[i] = new KeyValuePair<float, Tween>(items[i].Key + interval, items[i].Value);
            duration += interval; lastStart += interval; return this;
        }
        public Sequence AppendCallback(TweenCallback cb) { Tweener t = new Tweener(() => Vector4.zero, v => { }, Vector4.zero, 0f, null); t.onComplete = cb; Place(duration, t); return this; }
        void Place(float at, Tween t)
        {
            DOTween.tweens.Remove(t);
            t.inSequence = true;
            items.Add(new KeyValuePair<float, Tween>(at, t));
            lastStart = at;
            duration = Mathf.Max(duration, at + t.delay + t.duration * Math.Max(t.loops, 1));
        }
        internal override void OnLoop() { foreach (var kv in items) Reset(kv.Value); }
        static void Reset(Tween t) { t.elapsed = 0; t.completedLoops = 0; t.started = false; }
        internal override void ApplyAt(float e, bool backwards)
        {
            float now = e * duration;
            foreach (var kv in items)
            {
                Tween t = kv.Value;
                if (t.killed || now < kv.Key) continue;
                float want = now - kv.Key;
                if (want > t.elapsed || (want == t.elapsed && !t.started)) t.Advance(want - t.elapsed);
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static GameObject updater;
        public static void Init() { if (updater != null) return; updater = new GameObject("[DOTween]"); updater.AddComponent<DOTweenComponent>(); }
        internal static T Add<T>(T t) where T : Tween { Init(); tweens.Add(t); return t; }
        public static Sequence Sequence() { return Add(new Sequence()); }
        public static int KillAll(bool complete = false) { int n = 0; foreach (Tween t in tweens.ToArray()) if (!t.killed) { t.Kill(complete); n++; } tweens.Clear(); return n; }
        public static void ClearCachedTweens() { tweens.RemoveAll(t => t.killed); }
        public static void Clear(bool destroy = false)
        {
            KillAll();
            if (destroy && updater != null) { UnityEngine.Object.Destroy(updater); updater = null; }
        }
        public static int TotalPlayingTweens() { return tweens.FindAll(t => !t.killed).Count; }
        internal static void Update(float dt)
        {
            foreach (Tween t in tweens.ToArray()) if (!t.Advance(dt)) tweens.Remove(t);
        }
    }

    public class DOTweenComponent : MonoBehaviour
    {
        void Update() { DOTween.Update(Time.deltaTime); }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration) { return target.DOScale(new Vector3(endValue, endValue, endValue), duration); }
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(new Tweener(() => target.localScale, v => target.localScale = new Vector3(v.x, v.y, v.z), endValue, duration, () => target != null));
        }
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(() => new Vector4(target.volume, 0, 0, 0), v => target.volume = v.x, new Vector4(endValue, 0, 0, 0), duration, () => target != null));
        }
    }
}
