// Stand-in for DOTween's DG.Tweening.DOTween (headless): makes tweens and sequences, advances every live one each frame, drops all on Host.Boot.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, OutBack }
    public enum LoopType { Restart, Yoyo }

    public static class DOTween
    {
        internal static readonly List<Tween> live_ = new List<Tween>();
        static bool hooked_;

        public static Sequence Sequence() { return Add(new Sequence()); }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new ValueTweener<Vector3>(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        // A rotation tweened through euler angles, each axis turning the short way round.
        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration)
        {
            return Add(new ValueTweener<Vector3>(() => getter().eulerAngles, v => setter(Quaternion.Euler(v)), endValue, duration,
                (a, b, t) => a + new Vector3(Short(b.x - a.x), Short(b.y - a.y), Short(b.z - a.z)) * t));
        }

        static float Short(float d)
        {
            d %= 360f;
            return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
        }

        static T Add<T>(T t) where T : Tween
        {
            if (!hooked_)
            {
                hooked_ = true;
                Host.AfterUpdate += Update;
                Host.Resetting += () => { foreach (var t in live_.ToArray()) t.Kill(); };
            }
            live_.Add(t);
            return t;
        }

        // Tweens made during this pass start on the next frame. A tween whose getter, setter or
        // callback throws (its target destroyed) is killed, as DOTween's safe mode does.
        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in live_.ToArray())
            {
                if (t.killed_)
                    continue;
                try { t.Step(dt); }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: tween killed: " + e.Message);
                    t.Kill();
                }
            }
        }
    }
}
