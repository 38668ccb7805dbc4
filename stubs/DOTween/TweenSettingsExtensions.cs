// Stand-in for DOTween's TweenSettingsExtensions: chained settings, callbacks and Sequence building.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        static bool Settable(Tween t)
        {
            return t != null && t.active;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (Settable(t) && !t.isSequenced) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            if (Settable(t)) t.id = objectId;
            return t;
        }

        public static T SetId<T>(this T t, string stringId) where T : Tween
        {
            if (Settable(t)) t.stringId = stringId;
            return t;
        }

        public static T SetId<T>(this T t, int intId) where T : Tween
        {
            if (Settable(t)) t.intId = intId;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (Settable(t)) t.target = target;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (Settable(t) && !t.startupDone)
            {
                t.loops = loops < -1 || loops == 0 ? 1 : loops;
                if (t.isSequenced && t.loops == -1) t.loops = 1;
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (Settable(t) && !t.startupDone)
            {
                t.SetLoops(loops);
                t.loopType = loopType;
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (Settable(t))
            {
                t.easeType = ease == Ease.Unset ? DOTween.defaultEaseType : ease;
                t.customEase = null;
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (Settable(t))
            {
                t.SetEase(ease);
                t.easeOvershootOrAmplitude = overshoot;
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (Settable(t))
            {
                t.SetEase(ease);
                t.easeOvershootOrAmplitude = amplitude;
                t.easePeriod = period;
            }
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (Settable(t) && animCurve != null)
            {
                t.easeType = Ease.INTERNAL_Custom;
                t.customEase = EaseManager.FromCurve(animCurve);
            }
            return t;
        }

        public static T SetEase<T>(this T t, EaseFunction customEase) where T : Tween
        {
            if (Settable(t) && customEase != null)
            {
                t.easeType = Ease.INTERNAL_Custom;
                t.customEase = customEase;
            }
            return t;
        }

        public static T SetRecyclable<T>(this T t) where T : Tween
        {
            return t.SetRecyclable(true);
        }

        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween
        {
            if (Settable(t)) t.isRecyclable = recyclable;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            return t.SetUpdate(DOTween.defaultUpdateType, isIndependentUpdate);
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (Settable(t))
            {
                t.updateType = updateType;
                t.isIndependentUpdate = isIndependentUpdate;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (Settable(t) && !t.isSequenced && !t.startupDone)
            {
                t.delay = delay;
                t.elapsedDelay = 0f;
                t.delayComplete = delay <= 0f;
            }
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (Settable(t) && !t.startupDone && !t.isFrom) t.isRelative = isRelative;
            return t;
        }

        public static T From<T>(this T t, bool isRelative = false) where T : Tweener
        {
            if (Settable(t) && !t.startupDone && !t.isFrom)
            {
                t.SetFrom(isRelative);
            }
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onStart = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onPlay = action;
            return t;
        }

        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onPause = action;
            return t;
        }

        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onRewind = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && t != null && s.CanAdd(t)) s.Append(t);
            return s;
        }

        public static Sequence Prepend(this Sequence s, Tween t)
        {
            if (s != null && t != null && s.CanAdd(t)) s.Prepend(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && t != null && s.CanAdd(t)) s.Join(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && t != null && s.CanAdd(t)) s.Insert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.CanAdd(null)) s.AddInterval(interval);
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            if (s != null && s.CanAdd(null)) s.PrependInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && callback != null && s.CanAdd(null)) s.InsertCallback(s.duration, callback);
            return s;
        }

        public static Sequence PrependCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && callback != null && s.CanAdd(null)) s.InsertCallback(0f, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s != null && callback != null && s.CanAdd(null)) s.InsertCallback(atPosition, callback);
            return s;
        }

        public static TweenerCore<float, float, FloatOptions> SetOptions(this TweenerCore<float, float, FloatOptions> t, bool snapping)
        {
            if (Settable(t)) t.plugOptions.snapping = snapping;
            return t;
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> SetOptions(this TweenerCore<Vector2, Vector2, VectorOptions> t, bool snapping)
        {
            if (Settable(t)) t.plugOptions.snapping = snapping;
            return t;
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> SetOptions(this TweenerCore<Vector2, Vector2, VectorOptions> t,
            AxisConstraint axisConstraint, bool snapping = false)
        {
            if (Settable(t))
            {
                t.plugOptions.axisConstraint = axisConstraint;
                t.plugOptions.snapping = snapping;
            }
            return t;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> SetOptions(this TweenerCore<Vector3, Vector3, VectorOptions> t, bool snapping)
        {
            if (Settable(t)) t.plugOptions.snapping = snapping;
            return t;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> SetOptions(this TweenerCore<Vector3, Vector3, VectorOptions> t,
            AxisConstraint axisConstraint, bool snapping = false)
        {
            if (Settable(t))
            {
                t.plugOptions.axisConstraint = axisConstraint;
                t.plugOptions.snapping = snapping;
            }
            return t;
        }

        public static TweenerCore<Vector4, Vector4, VectorOptions> SetOptions(this TweenerCore<Vector4, Vector4, VectorOptions> t, bool snapping)
        {
            if (Settable(t)) t.plugOptions.snapping = snapping;
            return t;
        }

        public static TweenerCore<Color, Color, ColorOptions> SetOptions(this TweenerCore<Color, Color, ColorOptions> t, bool alphaOnly)
        {
            if (Settable(t)) t.plugOptions.alphaOnly = alphaOnly;
            return t;
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> SetOptions(this TweenerCore<Quaternion, Vector3, QuaternionOptions> t,
            bool useShortest360Route = true)
        {
            if (Settable(t)) t.plugOptions.rotateMode = useShortest360Route ? RotateMode.Fast : RotateMode.FastBeyond360;
            return t;
        }
    }
}
