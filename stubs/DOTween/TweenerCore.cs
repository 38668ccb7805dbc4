// Stand-in for DOTween's TweenerCore: a value read by a getter at start and written by a setter each frame.
using System;
using DG.Tweening.Plugins.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T2 startValue;
        public T2 endValue;
        public T2 changeValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;

        internal readonly ABSTweenPlugin<T1, T2, TPlugOptions> tweenPlugin;

        internal TweenerCore(ABSTweenPlugin<T1, T2, TPlugOptions> plugin, DOGetter<T1> getter, DOSetter<T1> setter,
            T2 endValue, float duration)
        {
            tweenPlugin = plugin;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Mathf.Max(0f, duration);
        }

        /// <summary>
        /// If the getter throws, the exception leaves Startup uncaught in this stub; DOTween in
        /// safe mode catches it, logs a warning and kills the tween.
        /// </summary>
        internal override void Startup()
        {
            if (!isFrom)
            {
                startValue = tweenPlugin.ConvertToStartValue(this, getter());
                if (isRelative)
                {
                    tweenPlugin.SetRelativeEndValue(this);
                }
            }
            tweenPlugin.SetChangeValue(this);
        }

        internal override void ApplyTween(int prevLoops, float prevPosition, UpdateMode mode)
        {
            if (TargetDestroyed())
            {
                Despawn(false);
                return;
            }
            float updatePosition = IsInverse() ? duration - position : position;
            int loopOffset = 0;
            if (loopType == LoopType.Incremental)
            {
                loopOffset = position < duration ? completedLoops : completedLoops - 1;
            }
            try
            {
                tweenPlugin.EvaluateAndApply(this, updatePosition, loopOffset);
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target failed and the tween was killed: " + e.Message);
                Despawn(false);
            }
        }
    }
}
