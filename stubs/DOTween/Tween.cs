// Stand-in for DOTween's DG.Tweening.Tween/Tweener/Sequence (headless): playback state, loops, eases, timed children and callbacks.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal int loops_ = 1, done_;
        internal LoopType loopType_;
        internal Ease ease_ = Ease.OutQuad;
        internal bool autoKill_ = true, playing_ = true, complete_, killed_, entered_;
        internal TweenCallback onComplete_;
        // pos_: progress through the current loop; prev_: position last applied (-1: before the start).
        internal float pos_, prev_ = -1, lpos_;

        internal abstract float Duration { get; }
        internal abstract void Apply(float from, float to);
        internal abstract void Reset();
        internal float Full => Duration * Math.Max(loops_, 1);

        public void Play() { if (!killed_ && !complete_) playing_ = true; }
        public void Pause() { playing_ = false; }
        public bool IsPlaying() { return playing_ && !complete_ && !killed_; }
        /// <summary>
        /// includeDelay is ignored in this stub, which has no start delays at all; in DOTween it
        /// decides whether the delay is replayed.
        /// </summary>
        public void Restart(bool includeDelay = true) { Rewind(includeDelay); Play(); }

        public void Rewind(bool includeDelay = true)
        {
            if (killed_)
                return;
            Reset();
            pos_ = 0; prev_ = -1; done_ = 0;
            complete_ = playing_ = false;
        }

        public void Kill(bool complete = false)
        {
            if (killed_)
                return;
            if (complete && !complete_)
            {
                Apply(prev_, Duration);
                onComplete_?.Invoke();
            }
            killed_ = true;
            DOTween.live_.Remove(this);
        }

        // Advances a top-level tween: a Restart loop begins again from the start values, a Yoyo loop turns back.
        internal void Step(float dt)
        {
            while (playing_ && !complete_ && !killed_)
            {
                float d = Duration;
                if (dt < d - pos_) { pos_ += dt; dt = 0; }
                else { dt -= d - pos_; pos_ = d; }
                float at = loopType_ == LoopType.Yoyo && (done_ & 1) == 1 ? d - pos_ : pos_;
                Apply(prev_, at);
                prev_ = at;
                if (pos_ < d)
                    return;
                if (++done_ >= loops_ && loops_ >= 0)
                {
                    complete_ = true;
                    playing_ = false;
                    onComplete_?.Invoke();
                    if (autoKill_)
                        Kill();
                    return;
                }
                pos_ = 0;
                if (loopType_ == LoopType.Restart)
                {
                    Reset();
                    prev_ = -1;
                }
                if (d <= 0)
                    return;
            }
        }

        // Moves a tween nested in a sequence to local time l (its own finite loops included).
        internal void Seek(float l)
        {
            float d = Duration;
            int i = d > 0 ? Math.Min((int)(l / d), Math.Max(loops_, 1) - 1) : 0;
            float p = l - i * d;
            if (loopType_ == LoopType.Yoyo && (i & 1) == 1)
                p = d - p;
            entered_ = true;
            lpos_ = l;
            Apply(prev_, p);
            prev_ = p;
        }
    }

    public abstract class Tweener : Tween
    {
        internal float Eased(float t)
        {
            switch (ease_)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
                case Ease.OutBack: t -= 1; return t * t * (2.70158f * t + 1.70158f) + 1;
                default: return t * (2 - t);
            }
        }
    }

    // The start value is read from the getter when the tween first runs and kept for replays.
    sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> get_;
        readonly Action<T> set_;
        readonly Func<T, T, float, T> lerp_;
        readonly T end_;
        readonly float dur_;
        T start_;
        bool captured_;

        internal ValueTweener(Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        { get_ = get; set_ = set; end_ = end; dur_ = duration; lerp_ = lerp; }

        internal override float Duration => dur_;

        internal override void Apply(float from, float to)
        {
            if (!captured_)
            {
                start_ = get_();
                captured_ = true;
            }
            set_(lerp_(start_, end_, Eased(dur_ > 0 ? to / dur_ : 1)));
        }

        internal override void Reset() { if (captured_) set_(start_); }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float Key, Tween Value)> items_ = new List<(float, Tween)>();
        readonly List<(float Key, TweenCallback Value)> calls_ = new List<(float, TweenCallback)>();
        float dur_, last_;

        internal Sequence() { }

        internal override float Duration => dur_;

        public Sequence Append(Tween t) { return Insert(dur_, t); }
        public Sequence Join(Tween t) { return Insert(last_, t); }
        public Sequence AppendCallback(TweenCallback callback) { return InsertCallback(dur_, callback); }

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.live_.Remove(t);
            Add(items_, atPosition, t);
            dur_ = Math.Max(dur_, atPosition + t.Full);
            return this;
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            Add(calls_, atPosition, callback);
            dur_ = Math.Max(dur_, atPosition);
            return this;
        }

        // Kept in time order, ties in the order added.
        void Add<T>(List<(float Key, T Value)> list, float at, T item)
        {
            int i = list.Count;
            while (i > 0 && list[i - 1].Key > at)
                i--;
            list.Insert(i, (at, item));
            last_ = at;
        }

        // Children are moved in time order (backwards in reverse); callbacks fire once each time
        // the position passes their time, in either direction.
        internal override void Apply(float from, float to)
        {
            // A sequence's own ease_ is never read here, so its timeline always runs linearly
            // whatever ease is set on it; DOTween applies a sequence's ease to its whole timeline.
            if (to >= from)
            {
                for (int i = 0; i < items_.Count; i++)
                {
                    var t = items_[i].Value;
                    float l = Math.Min(to - items_[i].Key, t.Full);
                    if (l >= 0 && (!t.entered_ || t.lpos_ != l))
                        t.Seek(l);
                }
                for (int i = 0; i < calls_.Count; i++)
                    if (from < calls_[i].Key && calls_[i].Key <= to)
                        calls_[i].Value();
            }
            else
            {
                for (int i = items_.Count - 1; i >= 0; i--)
                {
                    var t = items_[i].Value;
                    float l = Math.Clamp(to - items_[i].Key, 0, t.Full);
                    if (t.entered_ && t.lpos_ != l)
                        t.Seek(l);
                }
                for (int i = calls_.Count - 1; i >= 0; i--)
                    if (to <= calls_[i].Key && calls_[i].Key < from)
                        calls_[i].Value();
            }
        }

        // Back to the start values: children undone latest first.
        internal override void Reset()
        {
            for (int i = items_.Count - 1; i >= 0; i--)
            {
                var t = items_[i].Value;
                if (!t.entered_)
                    continue;
                t.Reset();
                t.entered_ = false;
                t.prev_ = -1;
                t.lpos_ = 0;
            }
        }
    }
}
