namespace TelnoFen.Infrastructure
{
    /// <summary>
    /// Registered in every state next to the camera manager; nothing asks it for anything.
    /// </summary>
    public class PermanentUnityObjects : Singleton
    {
    }
}
