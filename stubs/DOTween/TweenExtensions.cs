// Stand-in for DOTween's TweenExtensions: Play, Pause, Kill, Complete, Goto, IsActive, WaitForCompletion...
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        static bool Valid(Tween t)
        {
            return t != null && t.active;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (Valid(t) && !t.isSequenced && !t.isPlaying && !t.isComplete)
            {
                t.isPlaying = true;
                if (t.playedOnce)
                {
                    Tween.Fire(t.onPlay);
                }
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (Valid(t) && !t.isSequenced && t.isPlaying)
            {
                t.isPlaying = false;
                Tween.Fire(t.onPause);
            }
            return t;
        }

        public static void TogglePause(this Tween t)
        {
            if (Valid(t) && t.isPlaying) t.Pause();
            else t.Play();
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Valid(t) || t.isSequenced)
            {
                return;
            }
            if (complete)
            {
                t.Complete();
            }
            t.Despawn(true);
        }

        public static void Complete(this Tween t)
        {
            t.Complete(false);
        }

        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (!Valid(t) || t.isSequenced || t.loops == -1)
            {
                return;
            }
            if (!t.isComplete)
            {
                if (t is Sequence s)
                {
                    s.CompleteWithCallbacks(withCallbacks);
                }
                else
                {
                    t.DoGoto(t.FullDuration(), UpdateMode.Goto);
                }
            }
            if (t.active && t.isComplete)
            {
                if (t.autoKill) t.Despawn(true);
                else t.isPlaying = false;
            }
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!Valid(t) || t.isSequenced)
            {
                return;
            }
            t.delayComplete = true;
            t.elapsedDelay = t.delay;
            t.DoGoto(Mathf.Clamp(to, 0f, t.FullDuration()), UpdateMode.Goto);
            if (!t.active)
            {
                return;
            }
            t.isPlaying = andPlay && !t.isComplete;
            if (t.isComplete && t.autoKill) t.Despawn(true);
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (!Valid(t) || t.isSequenced)
            {
                return;
            }
            if (changeDelayTo >= 0f)
            {
                t.delay = changeDelayTo;
            }
            t.DoRewind();
            if (!includeDelay)
            {
                t.delayComplete = true;
            }
            t.isPlaying = true;
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (!Valid(t) || t.isSequenced)
            {
                return;
            }
            bool wasAtStart = t.ElapsedTotal() <= 0f && !t.isComplete;
            t.DoRewind();
            if (!includeDelay)
            {
                t.delayComplete = true;
            }
            t.isPlaying = false;
            if (!wasAtStart)
            {
                Tween.Fire(t.onRewind);
            }
        }

        public static void PlayForward(this Tween t)
        {
            t.Play();
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return Valid(t) && t.isPlaying;
        }

        public static bool IsComplete(this Tween t)
        {
            return Valid(t) && t.isComplete;
        }

        public static bool IsInitialized(this Tween t)
        {
            return Valid(t) && t.startupDone;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (!Valid(t)) return 0f;
            return includeLoops ? t.FullDuration() : t.duration;
        }

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (!Valid(t)) return 0f;
            return includeLoops ? t.ElapsedTotal() : t.position;
        }

        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (!Valid(t)) return 0f;
            if (includeLoops)
            {
                return t.loops == -1 || t.duration <= 0f ? 0f : t.ElapsedTotal() / t.FullDuration();
            }
            return t.duration <= 0f ? 1f : t.position / t.duration;
        }

        public static float ElapsedDelay(this Tween t)
        {
            return Valid(t) ? t.elapsedDelay : 0f;
        }

        public static float Delay(this Tween t)
        {
            return Valid(t) ? t.delay : 0f;
        }

        public static int CompletedLoops(this Tween t)
        {
            return Valid(t) ? t.completedLoops : 0;
        }

        public static int Loops(this Tween t)
        {
            return Valid(t) ? t.loops : 0;
        }

        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitForTween(t, () => t.isComplete);
        }

        public static CustomYieldInstruction WaitForKill(this Tween t)
        {
            return new WaitForTween(t, () => false);
        }

        public static CustomYieldInstruction WaitForStart(this Tween t)
        {
            return new WaitForTween(t, () => t.playedOnce);
        }

        // Keeps a coroutine waiting while the tween is alive and the condition is not met.
        sealed class WaitForTween : CustomYieldInstruction
        {
            readonly Tween _tween;
            readonly System.Func<bool> _done;

            public WaitForTween(Tween tween, System.Func<bool> done)
            {
                _tween = tween;
                _done = done;
            }

            public override bool keepWaiting
            {
                get { return _tween != null && _tween.active && !_done(); }
            }
        }
    }
}
