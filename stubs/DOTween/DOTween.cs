// Stand-in for the DOTween static class: settings, tween creation, and the tween list run by Host.BeforeLateUpdate.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static float timeScale = 1f;
        public static float unscaledTimeScale = 1f;
        public static AutoPlay defaultAutoPlay = AutoPlay.All;
        public static UpdateType defaultUpdateType = UpdateType.Normal;
        public static bool defaultTimeScaleIndependent;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod;
        public static bool defaultAutoKill = true;
        public static LoopType defaultLoopType = LoopType.Restart;

        static readonly List<Tween> _tweens = new List<Tween>();
        static readonly FloatPlugin _floatPlugin = new FloatPlugin();
        static readonly Vector2Plugin _vector2Plugin = new Vector2Plugin();
        static readonly Vector3Plugin _vector3Plugin = new Vector3Plugin();
        static readonly ColorPlugin _colorPlugin = new ColorPlugin();
        static readonly Vector3ArrayPlugin _vector3ArrayPlugin = new Vector3ArrayPlugin();

        static DOTween()
        {
            Host.BeforeLateUpdate += deltaTime => Update(UpdateType.Normal, deltaTime * timeScale,
                Time.unscaledDeltaTime * unscaledTimeScale);
            Host.Resetting += () => Clear(true);
        }

        // Advances the tweens of one update type; Normal, Late and Fixed all run with the frame.
        static void Update(UpdateType type, float deltaTime, float unscaledDeltaTime)
        {
            Tween[] current = _tweens.ToArray();
            foreach (Tween t in current)
            {
                // A tween whose updateType is Manual never passes this test, because Update is
                // only called with Normal; DOTween advances such tweens through
                // DOTween.ManualUpdate, and this stub has no such entry point.
                if (t.active && !t.isSequenced && (t.updateType == UpdateType.Manual) == (type == UpdateType.Manual))
                {
                    t.Update(t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
            }
            _tweens.RemoveAll(t => !t.active || t.isSequenced);
        }

        internal static T Register<T>(T t) where T : Tween
        {
            _tweens.Add(t);
            t.isPlaying = defaultAutoPlay == AutoPlay.All
                || (t is Sequence ? defaultAutoPlay == AutoPlay.AutoPlaySequences : defaultAutoPlay == AutoPlay.AutoPlayTweeners);
            return t;
        }

        public static Sequence Sequence()
        {
            return Register(new Sequence());
        }

        public static TweenerCore<T1, T2, TPlugOptions> To<T1, T2, TPlugOptions>(ABSTweenPlugin<T1, T2, TPlugOptions> plugin,
            DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration) where TPlugOptions : struct
        {
            return Register(new TweenerCore<T1, T2, TPlugOptions>(plugin, getter, setter, endValue, duration));
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return To(_floatPlugin, getter, setter, endValue, duration);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return To(_vector2Plugin, getter, setter, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return To(_vector3Plugin, getter, setter, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return To(_colorPlugin, getter, setter, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            TweenerCore<Color, Color, ColorOptions> t = To(_colorPlugin, getter, setter, new Color(0f, 0f, 0f, endValue), duration);
            t.plugOptions.alphaOnly = true;
            return t;
        }

        public static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> ToArray(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] endValues, float[] durations)
        {
            float total = 0f;
            foreach (float d in durations)
            {
                total += d;
            }
            TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = To(_vector3ArrayPlugin, getter, setter, endValues, total);
            t.plugOptions.durations = durations;
            return t;
        }

        // DOTween's punch: waypoints alternating around the start, shrinking to rest, each eased on its own.
        public static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter,
            Vector3 direction, float duration, int vibrato = 10, float elasticity = 1f)
        {
            elasticity = Mathf.Clamp01(elasticity);
            float strength = direction.magnitude;
            int count = Mathf.Max(2, (int)(vibrato * duration));
            float decay = strength / count;
            float[] durations = new float[count];
            float sum = 0f;
            for (int i = 0; i < count; i++)
            {
                durations[i] = duration * ((i + 1) / (float)count);
                sum += durations[i];
            }
            Vector3[] points = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                durations[i] *= sum > 0f ? duration / sum : 0f;
                if (i == count - 1)
                {
                    points[i] = Vector3.zero;
                    continue;
                }
                if (i == 0) points[i] = direction;
                else if (i % 2 != 0) points[i] = -Vector3.ClampMagnitude(direction, strength * elasticity);
                else points[i] = Vector3.ClampMagnitude(direction, strength);
                strength -= decay;
            }
            TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = ToArray(getter, setter, points, durations);
            t.isRelative = true;
            return t;
        }

        static bool Matches(Tween t, object targetOrId)
        {
            return t.active && !t.isSequenced && targetOrId != null
                && (Equals(t.target, targetOrId) || Equals(t.id, targetOrId)
                    || (targetOrId is string s && t.stringId == s) || (targetOrId is int n && t.intId == n));
        }

        static List<Tween> Find(object targetOrId)
        {
            List<Tween> found = new List<Tween>();
            foreach (Tween t in _tweens)
            {
                if (targetOrId == null ? t.active && !t.isSequenced : Matches(t, targetOrId))
                {
                    found.Add(t);
                }
            }
            return found;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            List<Tween> found = Find(targetOrId ?? new object());
            foreach (Tween t in found)
            {
                t.Kill(complete);
            }
            return found.Count;
        }

        // Drops every tween without callbacks and restores the default settings.
        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in _tweens.ToArray())
            {
                t.Despawn(false);
            }
            _tweens.Clear();
            if (destroy)
            {
                timeScale = unscaledTimeScale = 1f;
                defaultAutoPlay = AutoPlay.All;
                defaultUpdateType = UpdateType.Normal;
                defaultTimeScaleIndependent = false;
                defaultEaseType = Ease.OutQuad;
                defaultEaseOvershootOrAmplitude = 1.70158f;
                defaultEasePeriod = 0f;
                defaultAutoKill = true;
                defaultLoopType = LoopType.Restart;
            }
        }
    }
}
