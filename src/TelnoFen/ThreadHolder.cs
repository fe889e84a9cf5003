namespace TelnoFen
{
    /// <summary>
    /// Token for one of ThreadManager's slots, held from TryReserve until Release.
    /// </summary>
    public class ThreadHolder
    {
    }
}
