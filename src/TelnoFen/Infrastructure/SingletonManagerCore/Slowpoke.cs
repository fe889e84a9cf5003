namespace TelnoFen.Infrastructure.SingletonManagerCore
{
    /// <summary>
    /// Added last to every state, so its turn in a phase comes after all other singletons.
    /// </summary>
    public class Slowpoke : Singleton
    {
        /// <summary>
        /// Every other singleton has had its OnDataLoaded by now, so the logic phase starts here;
        /// nothing else starts LogicLoaded.
        /// </summary>
        public override void OnDataLoaded()
        {
            SingletonManager.InitiatePhase(SingletonPhase.LogicLoaded);
        }
    }
}
