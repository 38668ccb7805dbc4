// Stand-in for DOTween's EaseManager: the standard easing formulas, and AnimationCurve eases.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class EaseManager
    {
        const float PiOver2 = Mathf.PI * 0.5f;
        const float TwoPi = Mathf.PI * 2f;

        public static float Evaluate(Tween t, float time, float duration)
        {
            return Evaluate(t.easeType, t.customEase, time, duration, t.easeOvershootOrAmplitude, t.easePeriod);
        }

        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration,
            float overshootOrAmplitude, float period)
        {
            if (duration <= 0f)
            {
                return 1f;
            }
            switch (easeType)
            {
                // In this stub all four Flash eases run linearly and ignore overshootOrAmplitude
                // and period, while DOTween uses those two values to make the tween flash back and
                // forth.
                case Ease.Linear:
                case Ease.Flash:
                case Ease.InFlash:
                case Ease.OutFlash:
                case Ease.InOutFlash:
                    return time / duration;
                case Ease.InSine:
                    return -(float)Math.Cos(time / duration * PiOver2) + 1f;
                case Ease.OutSine:
                    return (float)Math.Sin(time / duration * PiOver2);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Mathf.PI * time / duration) - 1f);
                case Ease.InQuad:
                    return (time /= duration) * time;
                case Ease.InOutQuad:
                    if ((time /= duration * 0.5f) < 1f) return 0.5f * time * time;
                    return -0.5f * ((--time) * (time - 2f) - 1f);
                case Ease.InCubic:
                    return (time /= duration) * time * time;
                case Ease.OutCubic:
                    return (time = time / duration - 1f) * time * time + 1f;
                case Ease.InOutCubic:
                    if ((time /= duration * 0.5f) < 1f) return 0.5f * time * time * time;
                    return 0.5f * ((time -= 2f) * time * time + 2f);
                case Ease.InQuart:
                    return (time /= duration) * time * time * time;
                case Ease.OutQuart:
                    return -((time = time / duration - 1f) * time * time * time - 1f);
                case Ease.InOutQuart:
                    if ((time /= duration * 0.5f) < 1f) return 0.5f * time * time * time * time;
                    return -0.5f * ((time -= 2f) * time * time * time - 2f);
                case Ease.InQuint:
                    return (time /= duration) * time * time * time * time;
                case Ease.OutQuint:
                    return (time = time / duration - 1f) * time * time * time * time + 1f;
                case Ease.InOutQuint:
                    if ((time /= duration * 0.5f) < 1f) return 0.5f * time * time * time * time * time;
                    return 0.5f * ((time -= 2f) * time * time * time * time + 2f);
                case Ease.InExpo:
                    return time == 0f ? 0f : (float)Math.Pow(2, 10 * (time / duration - 1f));
                case Ease.OutExpo:
                    return time == duration ? 1f : -(float)Math.Pow(2, -10 * time / duration) + 1f;
                case Ease.InOutExpo:
                    if (time == 0f) return 0f;
                    if (time == duration) return 1f;
                    if ((time /= duration * 0.5f) < 1f) return 0.5f * (float)Math.Pow(2, 10 * (time - 1f));
                    return 0.5f * (-(float)Math.Pow(2, -10 * --time) + 2f);
                case Ease.InCirc:
                    return -((float)Math.Sqrt(1f - (time /= duration) * time) - 1f);
                case Ease.OutCirc:
                    return (float)Math.Sqrt(1f - (time = time / duration - 1f) * time);
                case Ease.InOutCirc:
                    if ((time /= duration * 0.5f) < 1f) return -0.5f * ((float)Math.Sqrt(1f - time * time) - 1f);
                    return 0.5f * ((float)Math.Sqrt(1f - (time -= 2f) * time) + 1f);
                case Ease.InElastic:
                case Ease.OutElastic:
                case Ease.InOutElastic:
                    return Elastic(easeType, time, duration, overshootOrAmplitude, period);
                case Ease.InBack:
                    return (time /= duration) * time * ((overshootOrAmplitude + 1f) * time - overshootOrAmplitude);
                case Ease.OutBack:
                    return (time = time / duration - 1f) * time * ((overshootOrAmplitude + 1f) * time + overshootOrAmplitude) + 1f;
                case Ease.InOutBack:
                    overshootOrAmplitude *= 1.525f;
                    if ((time /= duration * 0.5f) < 1f)
                        return 0.5f * (time * time * ((overshootOrAmplitude + 1f) * time - overshootOrAmplitude));
                    return 0.5f * ((time -= 2f) * time * ((overshootOrAmplitude + 1f) * time + overshootOrAmplitude) + 2f);
                case Ease.InBounce:
                    return 1f - BounceOut(duration - time, duration);
                case Ease.OutBounce:
                    return BounceOut(time, duration);
                case Ease.InOutBounce:
                    if (time < duration * 0.5f) return (1f - BounceOut(duration - time * 2f, duration)) * 0.5f;
                    return BounceOut(time * 2f - duration, duration) * 0.5f + 0.5f;
                case Ease.INTERNAL_Zero:
                    return 1f;
                case Ease.INTERNAL_Custom:
                    // A null customEase falls back to linear progress here; DOTween calls the
                    // delegate without a null check, so the same tween would throw there.
                    return customEase != null ? customEase(time, duration, overshootOrAmplitude, period) : time / duration;
                default:
                    return -(time /= duration) * (time - 2f);
            }
        }

        static float Elastic(Ease easeType, float time, float duration, float amplitude, float period)
        {
            if (time == 0f) return 0f;
            bool inOut = easeType == Ease.InOutElastic;
            time /= inOut ? duration * 0.5f : duration;
            if (time == (inOut ? 2f : 1f)) return 1f;
            if (period == 0f) period = duration * (inOut ? 0.45f : 0.3f);
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = period / 4f;
            }
            else
            {
                s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            }
            switch (easeType)
            {
                case Ease.InElastic:
                    time -= 1f;
                    return -(amplitude * (float)Math.Pow(2, 10 * time) * (float)Math.Sin((time * duration - s) * TwoPi / period));
                case Ease.OutElastic:
                    return amplitude * (float)Math.Pow(2, -10 * time) * (float)Math.Sin((time * duration - s) * TwoPi / period) + 1f;
                default:
                    time -= 1f;
                    if (time < 0f)
                        return -0.5f * (amplitude * (float)Math.Pow(2, 10 * time) * (float)Math.Sin((time * duration - s) * TwoPi / period));
                    return amplitude * (float)Math.Pow(2, -10 * time) * (float)Math.Sin((time * duration - s) * TwoPi / period) * 0.5f + 1f;
            }
        }

        static float BounceOut(float time, float duration)
        {
            if ((time /= duration) < 1f / 2.75f) return 7.5625f * time * time;
            if (time < 2f / 2.75f) return 7.5625f * (time -= 1.5f / 2.75f) * time + 0.75f;
            if (time < 2.5f / 2.75f) return 7.5625f * (time -= 2.25f / 2.75f) * time + 0.9375f;
            return 7.5625f * (time -= 2.625f / 2.75f) * time + 0.984375f;
        }
    }
}
