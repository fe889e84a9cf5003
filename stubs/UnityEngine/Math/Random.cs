// Stand-in for UnityEngine.Random: one shared, thread-safe generator.
namespace UnityEngine
{
    public static class Random
    {
        static readonly object lock_ = new object();
        static readonly System.Random rng_ = new System.Random();

        // A float in [0, 1).
        public static float value
        {
            get { lock (lock_) return (float)rng_.NextDouble(); }
        }

        // min inclusive, max exclusive; min when the range is empty.
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (lock_) return rng_.Next(min, max);
        }

        // A float between min and max.
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
