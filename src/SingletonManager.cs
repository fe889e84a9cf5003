using System;
using System.Collections.Generic;
using TelnoFen.Infrastructure.SingletonManagerCore;

/// <summary>
/// Registry of the current state's services, one instance per type key. An alias registers the same
/// instance under a second type; phases still run once per instance, in the order of adding.
/// Permanent instances stay registered across Reset, together with their aliases.
/// </summary>
public static class SingletonManager
{
    private static readonly Dictionary<Type, Singleton> singletons_ = new Dictionary<Type, Singleton>();
    private static readonly List<Singleton> order_ = new List<Singleton>();
    private static readonly HashSet<Singleton> permanent_ = new HashSet<Singleton>();
    private static string name_;

    public static void Init(string name)
    {
        name_ = name;
        Log.Info("SingletonManager: {0}", name_);
    }

    public static T Add<T>(bool permanent) where T : Singleton, new()
    {
        T instance = new T();
        Add(instance, permanent);
        return instance;
    }

    /// <summary>
    /// Registers the instance under the static type T, so Add&lt;Alias&gt;(instance) makes an alias.
    /// </summary>
    public static void Add<T>(T instance, bool permanent) where T : Singleton
    {
        singletons_.Add(typeof(T), instance);
        if (!order_.Contains(instance))
        {
            order_.Add(instance);
        }
        if (permanent)
        {
            permanent_.Add(instance);
        }
    }

    public static void TryAddPermanentSingleton<T>() where T : Singleton, new()
    {
        if (!Contains<T>())
        {
            Add<T>(true);
        }
    }

    /// <summary>
    /// Disposes the instance registered under T and drops it under every type it was added as.
    /// </summary>
    public static void RemovePermanentSingleton<T>() where T : Singleton
    {
        T instance;
        if (TryGet(out instance))
        {
            instance.Dispose();
            Remove(instance);
        }
    }

    public static bool Contains<T>() where T : Singleton
    {
        return singletons_.ContainsKey(typeof(T));
    }

    public static T Get<T>() where T : Singleton
    {
        return (T)singletons_[typeof(T)];
    }

    public static void Get<T>(out T instance) where T : Singleton
    {
        instance = Get<T>();
    }

    public static bool TryGet<T>(out T instance) where T : Singleton
    {
        Singleton found;
        singletons_.TryGetValue(typeof(T), out found);
        instance = (T)found;
        return found != null;
    }

    /// <summary>
    /// Disposes the non-permanent instances, last added first, and then drops them; while they are
    /// disposed every service can still be looked up.
    /// </summary>
    public static void Reset()
    {
        List<Singleton> gone = order_.FindAll(s => !permanent_.Contains(s));
        for (int i = gone.Count - 1; i >= 0; --i)
        {
            gone[i].Dispose();
        }
        foreach (Singleton singleton in gone)
        {
            Remove(singleton);
        }
    }

    public static void Dispose()
    {
        Singleton[] all = order_.ToArray();
        for (int i = all.Length - 1; i >= 0; --i)
        {
            all[i].Dispose();
        }
        singletons_.Clear();
        order_.Clear();
        permanent_.Clear();
    }

    /// <summary>
    /// Runs the phase on every instance in the order of adding, on a copy of the list, so a phase
    /// may add singletons or start another phase.
    /// </summary>
    public static void InitiatePhase(SingletonPhase phase)
    {
        Log.Info("SingletonManager {0}: {1}", name_, phase);
        foreach (Singleton singleton in order_.ToArray())
        {
            switch (phase)
            {
                case SingletonPhase.Init:
                    if (!singleton.initialized_ || singleton.AllowReinitialization)
                    {
                        singleton.initialized_ = true;
                        singleton.Init();
                    }
                    break;
                case SingletonPhase.DataLoaded:
                    singleton.OnDataLoaded();
                    break;
                case SingletonPhase.LogicLoaded:
                    singleton.OnLogicLoaded();
                    break;
                case SingletonPhase.ThreadStop:
                    singleton.OnThreadStop();
                    break;
            }
        }
    }

    private static void Remove(Singleton instance)
    {
        List<Type> keys = new List<Type>();
        foreach (KeyValuePair<Type, Singleton> pair in singletons_)
        {
            if (pair.Value == instance)
            {
                keys.Add(pair.Key);
            }
        }
        foreach (Type key in keys)
        {
            singletons_.Remove(key);
        }
        order_.Remove(instance);
        permanent_.Remove(instance);
    }
}
