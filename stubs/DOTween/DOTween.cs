// Stand-in for the DOTween tweening library (not its code): tweens run on the host's frames (Host.FrameUpdate) with their ease.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// The stub defines only six eases; DOTween also has the In and InOut forms of each curve and
    /// more, such as InSine and InOutQuad, which cannot be asked for here.
    /// </summary>
    public enum Ease { Linear, OutSine, OutQuad, OutBack, OutElastic, OutBounce }

    public abstract class Tween
    {
        internal float duration, position;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete, onKill;
        internal bool killed, completed, inSequence;

        internal abstract void Render(float time);

        // Moves to a time; at the end it completes (OnComplete) and, unless nested, kills itself (OnKill).
        internal void Goto(float time)
        {
            if (killed || completed) return;
            position = Math.Min(time, duration);
            Render(position);
            if (position < duration) return;
            completed = true;
            onComplete?.Invoke();
            if (!inSequence) Kill();
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && !completed)
            {
                Goto(duration);
                if (killed) return;
            }
            killed = true;
            DOTween.active.Remove(this);
            OnKilled();
            onKill?.Invoke();
        }

        internal virtual void OnKilled() { }
        public bool IsActive() => !killed;
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> startup;
        Action<float> apply;

        // startup reads the start value on the first update and returns the setter of eased progress.
        internal Tweener(float duration, Func<Action<float>> startup)
        {
            this.duration = duration;
            this.startup = startup;
        }

        internal override void Render(float time)
        {
            apply ??= startup();
            apply(Evaluate(ease, duration > 0 ? time / duration : 1));
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.OutBack:
                    const float s = 1.70158f;
                    t -= 1;
                    return t * t * ((s + 1) * t + s) + 1;
                case Ease.OutElastic:
                    if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                    const float p = 0.3f;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - p / 4) * (2 * Math.PI) / p) + 1);
                default: // OutBounce
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
                    if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
                    return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
            }
        }
    }

    public class Sequence : Tween
    {
        // Nested tweens and callbacks by their start time (callback null for a tween, and the reverse).
        internal readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();

        internal Sequence() { ease = Ease.Linear; }

        internal override void Render(float time)
        {
            foreach (var item in items.OrderBy(i => i.at).ToArray())
            {
                if (item.at > time) continue;
                if (item.tween != null) item.tween.Goto(time - item.at);
                else
                {
                    items.Remove(item);
                    item.callback();
                }
            }
        }

        internal override void OnKilled()
        {
            foreach (var item in items) item.tween?.Kill();
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        static DOTween()
        {
            Host.FrameUpdate += dt =>
            {
                foreach (var t in active.ToArray()) t.Goto(t.position + dt);
            };
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            active.Add(tween);
            return tween;
        }

        internal static Tweener Float(float duration, Func<float> get, Action<float> set, float end)
            => Add(new Tweener(duration, () =>
            {
                float start = get();
                return e => set(start + (end - start) * e);
            }));

        internal static Tweener Vector(float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end)
            => Add(new Tweener(duration, () =>
            {
                var s = get();
                return e => set(new Vector3(s.x + (end.x - s.x) * e, s.y + (end.y - s.y) * e, s.z + (end.z - s.z) * e));
            }));

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Float(duration, () => getter(), v => setter(v), endValue);

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => Float(duration, () => getter(), v => setter((int)Math.Round(v)), endValue);

        public static Sequence Sequence() => Add(new Sequence());
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            DOTween.active.Remove(t);
            t.inSequence = true;
            s.items.Add((s.duration, t, null));
            s.duration += t.duration;
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            s.items.Add((atPosition, null, callback));
            s.duration = Math.Max(s.duration, atPosition);
            return s;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Vector(duration, () => target.localScale, v => target.localScale = v, endValue);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.Vector(duration, () => target.localPosition, v => target.localPosition = snapping
                ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v, endValue);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.Float(duration, () => target.alpha, v => target.alpha = v, endValue);

        public static Tweener DOFade(this Image target, float endValue, float duration) => Fade(target, endValue, duration);
        public static Tweener DOFade(this RawImage target, float endValue, float duration) => Fade(target, endValue, duration);
        public static Tweener DOFade(this Text target, float endValue, float duration) => Fade(target, endValue, duration);

        static Tweener Fade(Graphic target, float endValue, float duration)
            => DOTween.Float(duration, () => target.color.a, a =>
            {
                var c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue);
    }
}
