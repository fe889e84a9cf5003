/*
 * Each pool operation runs under a lock on the shared stack, so Get, Release and the Clear that
 * ObjectPool.ClearAll calls never touch it from two threads at once.
 */
namespace TelnoFen
{
    /// <summary>
    /// ObjectPool that many threads may use at once.
    /// </summary>
    public class ThreadObjectPool<T> : ObjectPool<T> where T : new()
    {
        public override T Get()
        {
            // The base Get checks Count and then pops, so both steps must sit inside one lock, or
            // two threads could both see the same last item.
            lock (items_)
            {
                return base.Get();
            }
        }

        public override void Release(T item)
        {
            lock (items_)
            {
                base.Release(item);
            }
        }

        protected override void Clear()
        {
            lock (items_)
            {
                base.Clear();
            }
        }
    }
}
