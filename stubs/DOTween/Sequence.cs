// Stand-in for DOTween's Sequence: nested tweens and callbacks placed on a timeline and run in order.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float start;
            public float end;
            public Tween tween;
            public TweenCallback callback;
        }

        List<Item> _items = new List<Item>();
        float _timeline = -1f;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal bool CanAdd(Tween t)
        {
            if (!active || startupDone || isSequenced)
            {
                return false;
            }
            return t == null || (t.active && !t.isSequenced && t != this);
        }

        internal void Insert(float atPosition, Tween t)
        {
            atPosition += t.delay;
            t.isSequenced = true;
            t.isPlaying = true;
            if (t.loops == -1)
            {
                t.loops = 1;
            }
            t.autoKill = false;
            t.delay = t.elapsedDelay = 0f;
            t.delayComplete = true;
            float end = atPosition + t.duration * t.loops;
            _items.Add(new Item { start = atPosition, end = end, tween = t });
            duration = Mathf.Max(duration, end);
        }

        internal void Append(Tween t)
        {
            Insert(duration, t);
        }

        internal void AddInterval(float interval)
        {
            duration += interval;
        }

        internal void InsertCallback(float atPosition, TweenCallback callback)
        {
            _items.Add(new Item { start = atPosition, end = atPosition, callback = callback });
            duration = Mathf.Max(duration, atPosition);
        }

        internal override void Startup()
        {
            _items = _items.OrderBy(i => i.start).ToList();
        }

        internal override void ApplyTween(int prevLoops, float prevPosition, UpdateMode mode)
        {
            int fromLoop = prevPosition >= duration && prevLoops > 0 ? prevLoops - 1 : prevLoops;
            int toLoop = position >= duration && completedLoops > 0 ? completedLoops - 1 : completedLoops;
            if (toLoop == fromLoop)
            {
                Cycle(Timeline(toLoop, position), mode);
            }
            else if (toLoop > fromLoop)
            {
                Cycle(Timeline(fromLoop, duration), mode);
                for (int loop = Mathf.Max(fromLoop + 1, toLoop - 1); loop <= toLoop && active; loop++)
                {
                    if (loopType != LoopType.Yoyo)
                    {
                        RewindChildren();
                    }
                    Cycle(Timeline(loop, loop == toLoop ? position : duration), mode);
                }
            }
            else
            {
                RewindChildren();
                Cycle(Timeline(toLoop, position), UpdateMode.Goto);
            }
        }

        float Timeline(int loop, float loopPosition)
        {
            float t = loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - loopPosition : loopPosition;
            return easeType == Ease.Linear ? t : EaseManager.Evaluate(this, t, duration) * duration;
        }

        void RewindChildren()
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                Tween t = _items[i].tween;
                if (t != null && t.startupDone)
                {
                    t.DoGoto(0f, UpdateMode.Goto);
                }
            }
            _timeline = -1f;
        }

        // Moves the timeline from where it was to 'to', forwards firing callbacks, backwards not.
        void Cycle(float to, UpdateMode mode)
        {
            float from = _timeline;
            if (to >= from)
            {
                foreach (Item item in _items)
                {
                    if (!active)
                    {
                        return;
                    }
                    if (item.start > to)
                    {
                        break;
                    }
                    if (item.callback != null)
                    {
                        if (item.start > from && mode == UpdateMode.Update)
                        {
                            Fire(item.callback);
                        }
                    }
                    else if (item.tween.active && !(from >= item.end && item.tween.isComplete))
                    {
                        item.tween.DoGoto(to - item.start, mode);
                    }
                }
            }
            else
            {
                for (int i = _items.Count - 1; i >= 0; i--)
                {
                    Item item = _items[i];
                    if (item.tween != null && item.tween.active && item.tween.startupDone && from >= item.start)
                    {
                        item.tween.DoGoto(Mathf.Max(0f, to - item.start), UpdateMode.Goto);
                    }
                }
            }
            _timeline = to <= 0f && to < from ? -1f : to;
        }

        internal void CompleteWithCallbacks(bool withCallbacks)
        {
            DoGoto(FullDuration(), withCallbacks ? UpdateMode.Update : UpdateMode.Goto);
        }

        internal override void Despawn(bool fireOnKill)
        {
            if (!active)
            {
                return;
            }
            foreach (Item item in _items)
            {
                if (item.tween != null)
                {
                    item.tween.Despawn(false);
                }
            }
            base.Despawn(fireOnKill);
        }
    }
}
