/*
 * Easing curves that accelerate and then decelerate. The four-argument forms go from b at t = 0 to
 * b + c at t = d, and the three-argument form takes a 0–1 fraction.
 */
using UnityEngine;

public static class Easing
{
    public static float InOutQuad(float t, float b, float c, float d)
    {
        // Rescales t so the first half of d maps to [0,1) and the second half to [1,2). Example: t
        // = d gives t = 2, then 1 after the decrement, so the result is b + c.
        t /= d/2;
        if (t < 1) return c/2*t*t + b;
        t--;
        return -c/2 * (t*(t-2) - 1) + b;
    }

    public static float InOutSine2(float t, float b, float c, float d)
    {
        return -c/2 * (Mathf.Cos(Mathf.PI*t/d) - 1) + b;
    }

    public static float InOutQuart(float t, float b, float c, float d)
    {
        if ((t/=d/2) < 1) return c/2*t*t*t*t + b;
        return -c/2 * ((t-=2)*t*t*t - 2) + b;
    }

    public static float InOutCubic(float t, float b, float c, float d)
    {
        if ((t/=d/2) < 1) return c/2*t*t*t + b;
        return c/2*((t-=2)*t*t + 2) + b;
    }

    public static float InOutSine(float start, float end, float val)
    {
         end -= start;
         // val is a 0–1 fraction. Example: start 0, end 10, val 0.5 gives cos(π/2) = 0, so the
         // result is 5.
         return -end / 2 * (Mathf.Cos(Mathf.PI * val / 1) - 1) + start;
    }
}
