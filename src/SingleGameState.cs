/*
 * Sets up a minimal service set outside the state switcher: logging and persistence, then existing
 * singletons are disposed and a fresh "current" registry gets Unity events, queue, files and
 * content before its Init phase starts.
 */
using TelnoFen.Infrastructure;
using SingletonManagerCore = TelnoFen.Infrastructure.SingletonManagerCore;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.Infrastructure.FileSystem;

public class SingleGameState
{
    public static void Init()
    {
        Log.Init();
        RuntimePersistanceManager.Init();
        SingletonManager.Dispose();
        SingletonManager.Init("current");
        SingletonManager.Add<UnityEventRuntimeConductor>(false);
        SingletonManager.Add<UnityEvent>(SingletonManager.Get<UnityEventRuntimeConductor>(), false);
        SingletonManager.Add<QueueManager>(false);
        SingletonManager.Add<FilesManager>(false);
        SingletonManager.Add<ContentManager>(false);
        SingletonManager.InitiatePhase(SingletonManagerCore.SingletonPhase.Init);
    }
}
