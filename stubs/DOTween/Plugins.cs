// Stand-in for DOTween's plugins and options: interpolation of floats, vectors, colours and punches.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
        public bool snapping;
    }

    public struct VectorOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;
    }

    public struct ColorOptions
    {
        public bool alphaOnly;
    }

    public struct Vector3ArrayOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;
        internal float[] durations;
    }
}

namespace DG.Tweening.Plugins.Core
{
    public abstract class ABSTweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct
    {
        public abstract T2 ConvertToStartValue(TweenerCore<T1, T2, TPlugOptions> t, T1 value);

        public abstract void SetRelativeEndValue(TweenerCore<T1, T2, TPlugOptions> t);

        public abstract void SetChangeValue(TweenerCore<T1, T2, TPlugOptions> t);

        // elapsed is the time within the current loop; loopOffset counts the completed incremental loops.
        public abstract void EvaluateAndApply(TweenerCore<T1, T2, TPlugOptions> t, float elapsed, int loopOffset);
    }
}

namespace DG.Tweening.Plugins
{
    public class FloatPlugin : ABSTweenPlugin<float, float, FloatOptions>
    {
        public override float ConvertToStartValue(TweenerCore<float, float, FloatOptions> t, float value) { return value; }

        public override void SetRelativeEndValue(TweenerCore<float, float, FloatOptions> t) { t.endValue += t.startValue; }

        public override void SetChangeValue(TweenerCore<float, float, FloatOptions> t) { t.changeValue = t.endValue - t.startValue; }

        public override void EvaluateAndApply(TweenerCore<float, float, FloatOptions> t, float elapsed, int loopOffset)
        {
            float value = t.startValue + t.changeValue * (loopOffset + EaseManager.Evaluate(t, elapsed, t.duration));
            t.setter(t.plugOptions.snapping ? Mathf.Round(value) : value);
        }
    }

    public class Vector2Plugin : ABSTweenPlugin<Vector2, Vector2, VectorOptions>
    {
        public override Vector2 ConvertToStartValue(TweenerCore<Vector2, Vector2, VectorOptions> t, Vector2 value) { return value; }

        public override void SetRelativeEndValue(TweenerCore<Vector2, Vector2, VectorOptions> t) { t.endValue += t.startValue; }

        public override void SetChangeValue(TweenerCore<Vector2, Vector2, VectorOptions> t)
        {
            t.changeValue = VectorMath.Constrain(t.endValue - t.startValue, Vector2.zero, t.plugOptions.axisConstraint);
        }

        public override void EvaluateAndApply(TweenerCore<Vector2, Vector2, VectorOptions> t, float elapsed, int loopOffset)
        {
            Vector2 value = t.startValue + t.changeValue * (loopOffset + EaseManager.Evaluate(t, elapsed, t.duration));
            if (t.plugOptions.axisConstraint != AxisConstraint.None)
            {
                value = VectorMath.Constrain(value, t.getter(), t.plugOptions.axisConstraint);
            }
            t.setter(t.plugOptions.snapping ? VectorMath.Round(value) : value);
        }
    }

    public class Vector3Plugin : ABSTweenPlugin<Vector3, Vector3, VectorOptions>
    {
        public override Vector3 ConvertToStartValue(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 value) { return value; }

        public override void SetRelativeEndValue(TweenerCore<Vector3, Vector3, VectorOptions> t) { t.endValue += t.startValue; }

        public override void SetChangeValue(TweenerCore<Vector3, Vector3, VectorOptions> t)
        {
            t.changeValue = VectorMath.Constrain(t.endValue - t.startValue, Vector3.zero, t.plugOptions.axisConstraint);
        }

        public override void EvaluateAndApply(TweenerCore<Vector3, Vector3, VectorOptions> t, float elapsed, int loopOffset)
        {
            Vector3 value = t.startValue + t.changeValue * (loopOffset + EaseManager.Evaluate(t, elapsed, t.duration));
            if (t.plugOptions.axisConstraint != AxisConstraint.None)
            {
                value = VectorMath.Constrain(value, t.getter(), t.plugOptions.axisConstraint);
            }
            t.setter(t.plugOptions.snapping ? VectorMath.Round(value) : value);
        }
    }

    public class ColorPlugin : ABSTweenPlugin<Color, Color, ColorOptions>
    {
        public override Color ConvertToStartValue(TweenerCore<Color, Color, ColorOptions> t, Color value) { return value; }

        public override void SetRelativeEndValue(TweenerCore<Color, Color, ColorOptions> t) { t.endValue += t.startValue; }

        public override void SetChangeValue(TweenerCore<Color, Color, ColorOptions> t) { t.changeValue = t.endValue - t.startValue; }

        public override void EvaluateAndApply(TweenerCore<Color, Color, ColorOptions> t, float elapsed, int loopOffset)
        {
            Color value = t.startValue + t.changeValue * (loopOffset + EaseManager.Evaluate(t, elapsed, t.duration));
            if (t.plugOptions.alphaOnly)
            {
                Color current = t.getter();
                current.a = value.a;
                value = current;
            }
            t.setter(value);
        }
    }

    // Waypoints reached one after another, each over its own duration; punches are offsets from the start.
    public class Vector3ArrayPlugin : ABSTweenPlugin<Vector3, Vector3[], Vector3ArrayOptions>
    {
        public override Vector3[] ConvertToStartValue(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, Vector3 value)
        {
            Vector3[] start = new Vector3[t.endValue.Length];
            for (int i = 0; i < start.Length; i++)
            {
                start[i] = i == 0 ? value : t.endValue[i - 1];
            }
            return start;
        }

        public override void SetRelativeEndValue(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t)
        {
            Vector3 origin = t.startValue[0];
            for (int i = 0; i < t.endValue.Length; i++)
            {
                t.endValue[i] += origin;
                if (i > 0)
                {
                    t.startValue[i] = t.endValue[i - 1];
                }
            }
        }

        public override void SetChangeValue(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t)
        {
            t.changeValue = new Vector3[t.endValue.Length];
            for (int i = 0; i < t.endValue.Length; i++)
            {
                t.changeValue[i] = t.endValue[i] - t.startValue[i];
            }
        }

        /// <summary>
        /// loopOffset is ignored here, so an Incremental loop replays the same waypoints each time,
        /// while DOTween shifts the path by its net change for every completed loop.
        /// </summary>
        public override void EvaluateAndApply(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, float elapsed, int loopOffset)
        {
            float[] durations = t.plugOptions.durations;
            int index = durations.Length - 1;
            float segmentStart = 0f;
            for (int i = 0; i < durations.Length; i++)
            {
                if (elapsed <= segmentStart + durations[i] || i == durations.Length - 1)
                {
                    index = i;
                    break;
                }
                segmentStart += durations[i];
            }
            float eased = EaseManager.Evaluate(t, Mathf.Min(elapsed - segmentStart, durations[index]), durations[index]);
            Vector3 value = t.startValue[index] + t.changeValue[index] * eased;
            if (t.plugOptions.axisConstraint != AxisConstraint.None)
            {
                value = VectorMath.Constrain(value, t.getter(), t.plugOptions.axisConstraint);
            }
            t.setter(t.plugOptions.snapping ? VectorMath.Round(value) : value);
        }
    }

    internal static class VectorMath
    {
        // Keeps the constrained axis of value and takes the others from rest.
        public static Vector3 Constrain(Vector3 value, Vector3 rest, AxisConstraint axis)
        {
            switch (axis)
            {
                case AxisConstraint.X: rest.x = value.x; return rest;
                case AxisConstraint.Y: rest.y = value.y; return rest;
                case AxisConstraint.Z: rest.z = value.z; return rest;
                default: return value;
            }
        }

        public static Vector2 Constrain(Vector2 value, Vector2 rest, AxisConstraint axis)
        {
            switch (axis)
            {
                case AxisConstraint.X: rest.x = value.x; return rest;
                case AxisConstraint.Y: rest.y = value.y; return rest;
                default: return value;
            }
        }

        public static Vector3 Round(Vector3 v) { return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)); }

        public static Vector2 Round(Vector2 v) { return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)); }
    }
}
