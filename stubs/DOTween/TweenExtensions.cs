// Stand-in for DOTween's TweenExtensions: Play, Kill and Complete.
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
                    // withCallbacks is ignored here, unlike DOTween, which honours it for plain
                    // tweens as well.
                    t.DoGoto(t.FullDuration(), UpdateMode.Goto);
                }
            }
            if (t.active && t.isComplete)
            {
                if (t.autoKill) t.Despawn(true);
                else t.isPlaying = false;
            }
        }
    }
}
