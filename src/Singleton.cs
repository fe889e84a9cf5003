/// <summary>
/// A service registered in SingletonManager. The manager calls the phase methods in the order the
/// services were added; the defaults do nothing, so a service overrides only the phases it needs.
/// </summary>
public abstract class Singleton
{
    /// <summary>
    /// Set once Init has run; a permanent singleton carried into the next state runs Init again
    /// only if AllowReinitialization is true.
    /// </summary>
    internal bool initialized_;

    public virtual bool AllowReinitialization
    {
        get { return false; }
    }

    public virtual void Init()
    {
    }

    public virtual void OnDataLoaded()
    {
    }

    public virtual void OnLogicLoaded()
    {
    }

    public virtual void OnThreadStop()
    {
    }

    public virtual void Dispose()
    {
    }
}
