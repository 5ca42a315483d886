/*
 * Helpers for Unity coroutines: waits, delayed callbacks, sequencing, a manual stepper that runs
 * two coroutines side by side, and easing curves for animating a float. StepCoroutine advances
 * nested IEnumerators depth-first, and Multiplex drives two coroutines through it once per frame.
 * LerpValue maps elapsed time to progress, shapes it with an easing function, and passes the
 * interpolated value to a callback each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Utils
{
    public static class Coroutines
    {
        /// <summary>
        /// Advances a coroutine by one step, first stepping any nested IEnumerator it is waiting
        /// on; the outer one moves on only after the nested one returns false. Any other yielded
        /// value counts as a single step. Returns false for null or a finished coroutine.
        /// </summary>
        public static bool StepCoroutine(IEnumerator coroutine)
        {
            if (coroutine == null)
                return false;

            IEnumerator stepIn = coroutine.Current as IEnumerator;
            if (stepIn != null && StepCoroutine(stepIn))
                return true;

            return coroutine.MoveNext();
        }

        [Obsolete("Use UnityEngine.WaitForSecondsRealtime")]
        public static IEnumerator WaitForRealSeconds(float time)
        {
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + time)
            {
                yield return null;
            }
        }

        public static IEnumerator DelayUntilTrue(Func<bool> condition)
        {
            while (!condition())
            {
                yield return null;
            }
        }

        public static IEnumerator WaitForSeconds(float time)
        {
            float start = Time.time;
            // Uses scaled Time.time, so the wait stretches or pauses with Time.timeScale, unlike
            // WaitForRealSeconds.
            while (Time.time < start + time)
            {
                yield return null;
            }
        }

        // Tween helpers
        public enum LerpType
        {
            Linear,
            Square,
            SquareRoot,
            Sinerp,
            Coserp,
            SmoothStep,
            Bounce,
            Elastic,
        }

        /// <summary>
        /// Piecewise parabolas with breakpoints at 1, 2 and 2.5 divided by 2.75. The first segment
        /// rises from 0 to c, and later segments are bounces whose depth scales with a; with c 1
        /// and a 1.40158, t = 1.5/2.75 gives 1 - 0.25a ≈ 0.65.
        /// </summary>
        public static float easeOutBounceHelper(float t, float c, float a)
        {
            if (t == 1f) return c;
            if (t < (1 / 2.75f))
            {
                return c * (7.5625f * t * t);
            }
            else if (t < (2 / 2.75f))
            {
                t -= (1.5f / 2.75f);
                return -a * (1f - (7.5625f * t * t + .75f)) + c;
            }
            else if (t < (2.5f / 2.75f))
            {
                t -= (2.25f / 2.75f);
                return -a * (1f - (7.5625f * t * t + .9375f)) + c;
            }
            else
            {
                t -= (2.625f / 2.75f);
                return -a * (1f - (7.5625f * t * t + .984375f)) + c;
            }
        }

        public static float easeOutBounce(float t, float a = 1.40158f)
        {
            return easeOutBounceHelper(t, 1f, a);
        }

        public static float easeOutElasticHelper(float t, float c, float a, float p)
        {
            if (t == 0)
                return 0;
            if (t == 1)
                return c;

            float s;
            // An amplitude below c is raised to c with phase p/4. easeOutElastic's a of 0.4 takes
            // this path, so s is 0.075; at t 0.5 the sine argument is 5π/6, giving 1 + 0.03125 ×
            // 0.5 ≈ 1.016.
            if (a < c)
            {
                a = c;
                s = p / 4;
            }
            else
            {
                s = (p / (2 * Mathf.PI) * Mathf.Asin(c / a));
            }

            return (a * Mathf.Pow(2, -10 * t) * Mathf.Sin((t - s) * (2 * Mathf.PI) / p) + c);
        }

        public static float easeOutElastic(float t)
        {
            return easeOutElasticHelper(t, 1f, 0.4f, 0.3f);
        }

        public static IEnumerator LerpValue(float from, float to, Action<float> action, LerpType lerpType, float timeSeconds, bool useUnscaled = false)
        {
            if (action == null)
                yield break;

            float startTime = useUnscaled ? Time.unscaledTime : Time.time;
            // Wait for timeSeconds seconds
            while (true)
            {
                float diff = (useUnscaled ? Time.unscaledTime : Time.time) - startTime;
                // A timeSeconds of zero or less breaks on the first check, so only the final
                // action(to) runs.
                if (diff >= timeSeconds)
                    break;

                // Progress runs from 0 to just under 1, and Linear has no case, so it stays
                // unchanged. SmoothStep is 6t⁵ - 15t⁴ + 10t³, so 0.5 stays 0.5.
                float progress = diff / timeSeconds;
                switch (lerpType)
                {
                    case LerpType.Square:
                        progress = progress * progress;
                        break;
                    case LerpType.SquareRoot:
                        progress = Mathf.Sqrt(progress);
                        break;
                    case LerpType.Sinerp:
                        progress = Mathf.Sin(progress * Mathf.PI * 0.5f);
                        break;
                    case LerpType.Coserp:
                        progress = 1f - Mathf.Cos(progress * Mathf.PI * 0.5f);
                        break;
                    case LerpType.SmoothStep:
                        progress = progress * progress * progress * (progress * (6f * progress - 15f) + 10f);
                        break;
                    case LerpType.Bounce:
                        progress = easeOutBounce(progress, 1.40158f);
                        break;
                    case LerpType.Elastic:
                        progress = easeOutElastic(progress);
                        break;
                }
                // Mathf.Lerp clamps progress to 0..1, so Elastic values above 1 are held at to.
                float value = Mathf.Lerp(from, to, progress);
                action(value);
                yield return null;
            }
            // Runs once after the loop, so the last value passed is exactly to.
            action(to);
        }

        public static IEnumerator DelayTask(float time, Action action, bool realtime = false)
        {
            if (!realtime)
                yield return new WaitForSeconds(time);
            else
                yield return new WaitForSecondsRealtime(time);
            action();
        }

        public static IEnumerator DelayOneFrame(Action action, bool untilEnd = false)
        {
            yield return null;
            if (untilEnd)
            {
                yield return new WaitForEndOfFrame();
            }
            action();
        }

        public static IEnumerator DelayUntilEndOfFrame(Action action)
        {
            yield return new WaitForEndOfFrame();
            action();
        }

        public static IEnumerator DelayTask(float time, IEnumerator action, bool realtime = false)
        {
            if (!realtime)
                yield return WaitForSeconds(time);
            else
                yield return new WaitForSecondsRealtime(time);
            yield return action;
        }

        public static IEnumerator Sequence(params IEnumerator[] actions)
        {
            foreach (var a in actions)
                yield return a;
        }

        /// <summary>
        /// Steps both coroutines every frame until both finish, and &amp;&amp; stops a finished one
        /// from being stepped again. The do-while yields at least once even if both are already
        /// done.
        /// </summary>
        public static IEnumerator Multiplex(IEnumerator action1, IEnumerator action2)
        {
            bool action1Running = true;
            bool action2Running = true;
            do
            {
                action1Running = action1Running && StepCoroutine(action1);
                action2Running = action2Running && StepCoroutine(action2);
                yield return null;
            }
            while (action1Running || action2Running);
        }

        /// <summary>
        /// Stops the coroutine held in stored, if any, then starts the task and writes its handle
        /// back through ref. At most one task per stored field therefore runs through this helper.
        /// </summary>
        public static void StartCoroutine(this MonoBehaviour behaviour, ref Coroutine stored, IEnumerator task)
        {
            if (stored != null)
                behaviour.StopCoroutine(stored);
            stored = behaviour.StartCoroutine(task);
        }
    }
}
