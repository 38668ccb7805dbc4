// Stand-in for DOTween's Tween and Tweener: playback state, delays, loops and callbacks.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal enum UpdateMode
    {
        Update,
        Goto
    }

    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        public string stringId;
        public int intId = -999;
        public object target;
        public UpdateType updateType;
        public bool isIndependentUpdate;
        public TweenCallback onPlay;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal TweenCallback onStart;
        internal float duration;
        internal float delay;
        internal float elapsedDelay;
        internal bool delayComplete = true;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease easeType;
        internal EaseFunction customEase;
        internal float easeOvershootOrAmplitude;
        internal float easePeriod;
        internal bool autoKill;
        internal bool isRelative;
        internal bool isFrom;
        internal bool isPlaying;
        internal bool isComplete;
        internal bool startupDone;
        internal int completedLoops;
        internal bool isSequenced;

        public bool active { get; internal set; }
        public bool playedOnce { get; private set; }
        public float position { get; internal set; }

        protected Tween()
        {
            active = true;
            updateType = DOTween.defaultUpdateType;
            isIndependentUpdate = DOTween.defaultTimeScaleIndependent;
            loopType = DOTween.defaultLoopType;
            autoKill = DOTween.defaultAutoKill;
            easeType = DOTween.defaultEaseType;
            easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
            easePeriod = DOTween.defaultEasePeriod;
        }

        internal float ElapsedTotal()
        {
            int loopsToCount = position >= duration ? completedLoops - 1 : completedLoops;
            return Mathf.Max(0, loopsToCount) * duration + position;
        }

        internal float FullDuration()
        {
            return loops == -1 ? float.PositiveInfinity : duration * loops;
        }

        internal bool TargetDestroyed()
        {
            UnityEngine.Object unityTarget = target as UnityEngine.Object;
            return !ReferenceEquals(unityTarget, null) && unityTarget == null;
        }

        // Called once per frame for a tween that is not inside a Sequence.
        internal void Update(float deltaTime)
        {
            if (!active || !isPlaying)
            {
                return;
            }
            if (TargetDestroyed())
            {
                Despawn(false);
                return;
            }
            deltaTime *= timeScale;
            if (!delayComplete)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay)
                {
                    return;
                }
                deltaTime = elapsedDelay - delay;
                elapsedDelay = delay;
                delayComplete = true;
            }
            DoGoto(ElapsedTotal() + deltaTime, UpdateMode.Update);
            if (active && isComplete)
            {
                if (autoKill)
                {
                    Despawn(true);
                }
                else
                {
                    isPlaying = false;
                }
            }
        }

        // Moves the tween to a position (loops included), applying values and firing callbacks.
        internal void DoGoto(float to, UpdateMode mode)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
                if (!playedOnce)
                {
                    playedOnce = true;
                    Fire(onStart);
                    Fire(onPlay);
                }
                if (!active)
                {
                    return;
                }
            }
            int prevLoops = completedLoops;
            float prevPosition = position;
            bool wasComplete = isComplete;
            if (duration <= 0f || (loops != -1 && to >= duration * loops))
            {
                completedLoops = loops == -1 ? 1 : loops;
                position = duration;
                isComplete = true;
            }
            else
            {
                to = Mathf.Max(0f, to);
                completedLoops = (int)(to / duration);
                position = to - completedLoops * duration;
                isComplete = false;
            }
            ApplyTween(prevLoops, prevPosition, mode);
            if (!active)
            {
                return;
            }
            Fire(onUpdate);
            // onStepComplete fires here in Goto mode too, unlike DOTween, which fires it only on
            // Update-mode moves.
            for (int i = prevLoops; i < completedLoops && active; i++)
            {
                Fire(onStepComplete);
            }
            if (active && isComplete && !wasComplete)
            {
                Fire(onComplete);
            }
        }

        internal bool IsInverse()
        {
            return loopType == LoopType.Yoyo
                && (position < duration ? completedLoops % 2 != 0 : completedLoops % 2 == 0);
        }

        internal abstract void Startup();

        internal abstract void ApplyTween(int prevLoops, float prevPosition, UpdateMode mode);

        internal virtual void Despawn(bool fireOnKill)
        {
            if (!active)
            {
                return;
            }
            active = false;
            isPlaying = false;
            if (fireOnKill)
            {
                Fire(onKill);
            }
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                // A game callback's fault, reported as the frame loop reports any other.
                Engine.Report(e);
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }
}
