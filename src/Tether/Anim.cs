using System;
using System.Collections;
using UnityEngine;

namespace Tether
{
    // Tweens and easing curves. Every IEnumerator here runs as a coroutine, either through
    // StartCoroutine or yielded directly from another coroutine.
    public static class Anim
    {
        public enum Modes
        {
            None,
            Linear,
            EaseIn,
            EaseOut,
            EaseInOut,
            Spring,
            CustomCurve
        }

        // Eased 0..1 fraction of t/duration. Spring overshoots 1 on the way and ends at exactly 1.
        // A zero or negative duration counts as finished.
        public static float getPct(float t, float duration, Modes mode, AnimationCurve curve = null)
        {
            float x = (duration > 0f) ? Mathf.Clamp01(t / duration) : 1f;

            switch (mode)
            {
                case Modes.EaseIn:
                    return x * x;
                case Modes.EaseOut:
                    return 1f - (1f - x) * (1f - x);
                case Modes.EaseInOut:
                    return x * x * (3f - 2f * x);
                case Modes.Spring:
                    if (x >= 1f)
                    {
                        return 1f;
                    }
                    // Damped wave: 0 at the start, overshoots, settles at 1 (cos(3.5 pi) is 0).
                    return 1f - Mathf.Exp(-7f * x) * Mathf.Cos(x * Mathf.PI * 3.5f);
                case Modes.CustomCurve:
                    if (curve != null && curve.length > 0)
                    {
                        return curve.Evaluate(x);
                    }
                    return x;
                default:
                    return x;
            }
        }

        public static IEnumerator delay(float seconds, Action then)
        {
            if (seconds > 0f)
            {
                yield return new WaitForSeconds(seconds);
            }
            if (then != null)
            {
                then();
            }
        }

        // Fades the object's visuals (UI through a CanvasGroup, sprites through their colour) from 0 to 1.
        public static IEnumerator fadeIn(GameObject go, float time, float delay = 0f, Modes mode = Modes.Linear)
        {
            if (go == null)
            {
                yield break;
            }
            Tools.setAlpha(go, 0f);
            yield return fade(go, 0f, 1f, time, delay, mode, null);
        }

        // Fades the object's visuals from their current alpha to 0, then calls onDone.
        public static IEnumerator fadeOut(GameObject go, float time, float delay = 0f, Modes mode = Modes.Linear, Action onDone = null)
        {
            if (go == null)
            {
                yield break;
            }
            yield return fade(go, Tools.getAlpha(go), 0f, time, delay, mode, onDone);
        }

        public static IEnumerator fadeOut(SpriteRenderer sr, float time, float delay, Modes mode, Action onDone)
        {
            if (sr == null)
            {
                yield break;
            }
            float from = sr.color.a;
            yield return interp(time, delay, mode, (float pct) => {
                if (sr != null)
                {
                    sr.color = Colors.alpha(sr.color, Mathf.LerpUnclamped(from, 0f, pct));
                }
            }, null, onDone);
        }

        static IEnumerator fade(GameObject go, float from, float to, float time, float delay, Modes mode, Action onDone)
        {
            yield return interp(time, delay, mode, (float pct) => {
                if (go != null)
                {
                    Tools.setAlpha(go, Mathf.LerpUnclamped(from, to, pct));
                }
            }, null, onDone);
        }

        // Calls onUpdate(pct) every frame for `time` seconds after `delay`, then onUpdate and onEnd
        // with the final value, then onComplete. A zero or negative time jumps straight to the end.
        public static IEnumerator interp(float time, float delay, Modes mode, Action<float> onUpdate, Action<float> onEnd = null, Action onComplete = null)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            float t = 0f;
            while (t < time)
            {
                if (onUpdate != null)
                {
                    onUpdate(getPct(t, time, mode));
                }
                yield return null;
                t += Time.deltaTime;
            }

            float final = getPct(1f, 1f, mode);
            if (onUpdate != null)
            {
                onUpdate(final);
            }
            if (onEnd != null)
            {
                onEnd(final);
            }
            if (onComplete != null)
            {
                onComplete();
            }
        }

        public static IEnumerator localMove(Transform t, Vector3 from, Vector3 to, float time, float delay, Modes mode)
        {
            if (t == null)
            {
                yield break;
            }
            yield return interp(time, delay, mode, (float pct) => {
                if (t != null)
                {
                    t.localPosition = Vector3.LerpUnclamped(from, to, pct);
                }
            });
        }

        // Tweens a uniform localScale from `from` to `to`.
        public static IEnumerator scale(Transform t, float from, float to, float time, float delay, Modes mode, Action onDone = null)
        {
            if (t == null)
            {
                yield break;
            }
            yield return interp(time, delay, mode, (float pct) => {
                if (t != null)
                {
                    t.localScale = Vector3.one * Mathf.LerpUnclamped(from, to, pct);
                }
            }, null, onDone);
        }
    }
}
