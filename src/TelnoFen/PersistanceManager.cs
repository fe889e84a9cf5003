using TelnoFen.Infrastructure;

namespace TelnoFen
{
    /// <summary>
    /// Saved data by type. Every Get of a type hands out the same object until Save stores
    /// another one of that type, so a change made through one reference is seen by all holders.
    /// </summary>
    public static class PersistanceManager
    {
        public static void Get<T>(out T data) where T : class, new()
        {
            data = (T)RuntimePersistanceManager.Get(typeof(T));
        }

        public static void Save(object data)
        {
            RuntimePersistanceManager.Store(data);
        }
    }
}
