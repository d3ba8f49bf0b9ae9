// Stand-in for DOTween (namespaces DG.Tweening and DG.Tweening.Core): tweens and sequences that
// really play over the frames, advanced by Time.deltaTime on each Player.FrameUpdate; DOFade on a
// UI Graphic changes its color's alpha. A tween starts on the next update (its start value is read
// then, and that update already advances it by deltaTime), completes by setting the end value and calling onComplete, and is then killed; a tween
// whose target was destroyed is killed silently (DOTween's safe mode), and so is one that DOKill stops.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, OutQuad }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal object target;
        internal float duration, elapsed;
        internal Ease ease = DOTween.defaultEaseType;
        internal bool started, completed, killed, nested;

        internal bool TargetGone => target is UnityEngine.Object o && !o;

        /// <summary>Reads the start values (first time the tween plays).</summary>
        internal abstract void Startup();

        /// <summary>Sets the tweened value at a position in [0, duration].</summary>
        internal abstract void Apply(float position);

        /// <summary>Moves to a position; at the end completes: onComplete runs once.</summary>
        internal void Goto(float position)
        {
            if (killed || completed) return;
            if (TargetGone) { killed = true; return; }
            if (!started) { started = true; Startup(); }
            // Within a hundred-thousandth of a second of the end counts as the end (float sums of deltaTime).
            if (position > duration - 1e-5f) position = duration;
            elapsed = Math.Min(position, duration);
            Apply(elapsed);
            if (killed || position < duration) return;
            completed = true;
            Invoke(onComplete);
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Player.Report(e); }
        }

        internal float Eased(float position)
        {
            float t = duration <= 0 ? 1f : Mathf.Clamp01(position / duration);
            switch (ease == Ease.Unset ? DOTween.defaultEaseType : ease)
            {
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>Tweens played on one timeline: Join puts beside the last one added.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float start, Tween tween)> items = new List<(float, Tween)>();
        float lastInsertTime;

        internal void Insert(float time, Tween t)
        {
            if (t.nested) throw new ArgumentException("This tween is already nested in a Sequence.");
            t.nested = true;
            DOTween.active.Remove(t);
            items.Add((time, t));
            lastInsertTime = time;
            duration = Math.Max(duration, time + t.duration);
        }

        internal void Join(Tween t)
        {
            float at = lastInsertTime;
            Insert(at, t);
        }

        internal void AppendInterval(float interval)
        {
            lastInsertTime = duration;
            duration += interval;
        }

        internal override void Startup() { }

        internal override void Apply(float position)
        {
            foreach (var (start, tween) in items.OrderBy(i => i.start).ToList())
                if (position >= start) tween.Goto(position - start);
        }
    }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        internal static readonly List<Tween> active = new List<Tween>();

        static DOTween()
        {
            Player.FrameUpdate += Update;
            Player.Resetting += () => KillAll();
        }

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>Kills every tween (the host's clean-up between runs); returns how many.</summary>
        public static int KillAll()
        {
            var all = active.ToList();
            active.Clear();
            foreach (Tween t in all) t.killed = true;
            return all.Count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            active.Add(tween);
            return tween;
        }

        static void Update()
        {
            foreach (Tween t in active.ToList())
            {
                if (t.killed || t.nested) { active.Remove(t); continue; }
                t.Goto(t.elapsed + Time.deltaTime);
                if (t.completed || t.killed)
                {
                    active.Remove(t);
                    t.killed = true;
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Sequence Join(this Sequence s, Tween t) { s.Join(t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.AppendInterval(interval); return s; }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Kills the tweens playing on this target (their onComplete never runs); returns how many.</summary>
        public static int DOKill(this Component target)
        {
            var mine = DOTween.active.Where(t => t.target == (object)target && !t.killed).ToList();
            foreach (Tween t in mine) t.killed = true;
            return mine.Count;
        }
    }

    /// <summary>DOTween's UI shortcuts.</summary>
    public static class DOTweenModuleUI
    {
        /// <summary>Fades the graphic's color alpha to endValue over duration seconds.</summary>
        public static TweenerCore<Color> DOFade(this Graphic target, float endValue, float duration)
        {
            var t = new TweenerCore<Color>(() => target.color, c => target.color = c, new Color(0, 0, 0, endValue), duration,
                (from, to, k) => { Color c = target.color; c.a = from.a + (to.a - from.a) * k; return c; });
            t.target = target;
            return DOTween.Add(t);
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tween of one value through a getter and a setter.</summary>
    public class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        public T startValue, endValue;

        public TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Startup() => startValue = getter();

        internal override void Apply(float position) => setter(lerp(startValue, endValue, Eased(position)));
    }
}
