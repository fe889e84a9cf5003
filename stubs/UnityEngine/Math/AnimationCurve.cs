// Stand-in for UnityEngine.AnimationCurve: keys by time, evaluated linearly between them and held at the ends.
using System;

namespace UnityEngine
{
    public class AnimationCurve
    {
        Keyframe[] keys_;

        public AnimationCurve(params Keyframe[] keys)
        {
            keys_ = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
            Array.Sort(keys_, (p, q) => p.time.CompareTo(q.time));
        }

        public Keyframe[] keys => (Keyframe[])keys_.Clone();

        public float Evaluate(float time)
        {
            if (keys_.Length == 0) return 0f;
            if (time <= keys_[0].time) return keys_[0].value;
            for (int i = 1; i < keys_.Length; i++)
            {
                Keyframe a = keys_[i - 1], b = keys_[i];
                // Unity blends keys along their tangents as a Hermite curve, while this stub draws
                // a straight line between them.
                if (time < b.time) return a.value + (b.value - a.value) * ((time - a.time) / (b.time - a.time));
            }
            return keys_[keys_.Length - 1].value;
        }
    }
}
