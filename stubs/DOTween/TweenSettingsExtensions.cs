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

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (Settable(t)) t.target = target;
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

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Settable(t)) t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && t != null && s.CanAdd(t)) s.Append(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.CanAdd(null)) s.AddInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && callback != null && s.CanAdd(null)) s.InsertCallback(s.duration, callback);
            return s;
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> SetOptions(this TweenerCore<Vector2, Vector2, VectorOptions> t, bool snapping)
        {
            if (Settable(t)) t.plugOptions.snapping = snapping;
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
    }
}
