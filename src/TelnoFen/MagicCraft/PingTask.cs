namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// Asks the current server whether the session is still alive; completes either way, with
    /// an error when the server refuses the session or cannot be reached.
    /// </summary>
    public class PingTask : ProgressableTask
    {
        public override void Start()
        {
            HttpCommandTask task = SingletonManager.Get<HttpService>().Send(AuthServerCommands.PING);
            task.Error += (sender, e) => CompleteWithError(e.Message, e.ErrorCode);
            task.Completed += (sender, e) =>
            {
                if (task.success)
                    Complete();
            };
        }
    }
}
