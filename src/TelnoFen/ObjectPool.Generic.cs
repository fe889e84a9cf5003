using System.Collections.Generic;

namespace TelnoFen
{
    /// <summary>
    /// Reuses released objects; Get makes a new one when none is free.
    /// </summary>
    public class ObjectPool<T> where T : new()
    {
        protected readonly Stack<T> items_ = new Stack<T>();

        public ObjectPool()
        {
            ObjectPool.Register(Clear);
        }

        public virtual T Get()
        {
            return items_.Count > 0 ? items_.Pop() : new T();
        }

        public virtual void Release(T item)
        {
            items_.Push(item);
        }

        protected virtual void Clear()
        {
            items_.Clear();
        }
    }
}
