/*
 * Phases numbered in order, from Init (0) to ThreadStop (3).
 */
namespace TelnoFen.Infrastructure.SingletonManagerCore
{
    public enum SingletonPhase
    {
        Init = 0,
        DataLoaded = 1,
        LogicLoaded = 2,
        ThreadStop = 3
    }
}
