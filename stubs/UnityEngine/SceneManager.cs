// Stand-in for UnityEngine.SceneManagement.SceneManager (headless): loading a scene clears it.
namespace UnityEngine.SceneManagement;

public class SceneManager
{
    // At the end of this frame every root not kept by DontDestroyOnLoad is destroyed and the operation is done
    // (seen on a later frame). Every scene is empty here.
    public static AsyncOperation LoadSceneAsync(string sceneName) => Host.loading_ = new AsyncOperation();
}
