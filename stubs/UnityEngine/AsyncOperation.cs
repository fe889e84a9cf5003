// Stand-in for UnityEngine.AsyncOperation (headless): done when the host completes it.
namespace UnityEngine;

public class AsyncOperation
{
    public bool isDone { get; private set; }
    public float progress => isDone ? 1f : 0f;
    internal void Done() => isDone = true;
}
