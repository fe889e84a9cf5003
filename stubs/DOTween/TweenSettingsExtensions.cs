// Stand-in for DOTween's DG.Tweening.TweenSettingsExtensions (headless): the chained tween settings.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Unlike DOTween, which returns a null tween unchanged, these setters throw on null.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease_ = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops_ = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops_ = loops; t.loopType_ = loopType; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill_ = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete_ = action; return t; }
    }
}
