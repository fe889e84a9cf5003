/*
 * Checks SingletonManager's lifecycle with recording singletons. Each phase callback appends
 * "TypeName.Phase" to one static list, so a test can assert the exact order of calls. The manager
 * and the list are both static, so every test calls Start first, which disposes the manager,
 * clears the list and inits it under a new name.
 */
using System.Collections.Generic;
using TelnoFen.Infrastructure.SingletonManagerCore;
using Xunit;

public class SingletonManagerTests
{
    /// <summary>
    /// Shared by all tests and cleared by Start.
    /// </summary>
    static readonly List<string> calls = new List<string>();

    class Recorder : Singleton
    {
        public override void Init() => calls.Add(GetType().Name + ".Init");
        public override void OnDataLoaded() => calls.Add(GetType().Name + ".Data");
        public override void OnLogicLoaded() => calls.Add(GetType().Name + ".Logic");
        public override void Dispose() => calls.Add(GetType().Name + ".Dispose");
    }
    class First : Recorder { }
    class Base : Recorder { }
    class Second : Base { }
    /// <summary>
    /// Opts in to being initialised again after a Reset.
    /// </summary>
    class Reinit : Recorder { public override bool AllowReinitialization => true; }

    static void Start(string name)
    {
        SingletonManager.Dispose();
        calls.Clear();
        SingletonManager.Init(name);
    }

    [Fact]
    public void Phases_RunInAddOrder_OncePerInstanceUnderAlias_LogicLoadedFollowsDataLoaded()
    {
        Start("phases");
        SingletonManager.Add<First>(false);
        var second = new Second();
        // Second is added once as itself and once more under its base type Base, as an alias.
        SingletonManager.Add(second, false);
        SingletonManager.Add<Base>(second, false);
        SingletonManager.Add<Slowpoke>(false);

        SingletonManager.InitiatePhase(SingletonPhase.Init);
        // DataLoaded alone yields both the Data and the Logic calls, and every Logic call comes
        // after all Data calls.
        SingletonManager.InitiatePhase(SingletonPhase.DataLoaded);

        // Second appears once per phase despite its alias, and Get<Base> returns the same
        // instance.
        Assert.Equal(new[] { "First.Init", "Second.Init", "First.Data", "Second.Data", "First.Logic", "Second.Logic" }, calls);
        Assert.Same(second, SingletonManager.Get<Base>());
        SingletonManager.Dispose();
    }

    [Fact]
    public void Reset_KeepsPermanentAndItsAlias_RemovePermanentSingletonDropsBoth()
    {
        Start("one");
        var kept = new Second();
        SingletonManager.Add(kept, true);
        SingletonManager.Add<Base>(kept, true);
        SingletonManager.TryAddPermanentSingleton<Reinit>();
        SingletonManager.Add<First>(false);
        SingletonManager.InitiatePhase(SingletonPhase.Init);

        // Reset keeps permanent singletons and disposes the rest.
        SingletonManager.Reset();
        SingletonManager.Init("two");
        SingletonManager.TryAddPermanentSingleton<Reinit>();
        SingletonManager.InitiatePhase(SingletonPhase.Init);

        Assert.False(SingletonManager.Contains<First>());
        Assert.Same(kept, SingletonManager.Get<Base>());
        // Second.Init runs only once, and only First is disposed by Reset. Reinit runs Init again
        // after the second Init phase because AllowReinitialization is true.
        Assert.Equal(new[] { "Second.Init", "Reinit.Init", "First.Init", "First.Dispose", "Reinit.Init" }, calls);

        SingletonManager.RemovePermanentSingleton<Second>();
        Assert.False(SingletonManager.Contains<Second>());
        Assert.False(SingletonManager.TryGet(out Base alias));
        // Removing the permanent Second also drops its Base alias and disposes it.
        Assert.Equal("Second.Dispose", calls[^1]);
        SingletonManager.Dispose();
    }
}
