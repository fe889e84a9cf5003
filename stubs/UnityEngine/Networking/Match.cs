// Stand-in for UNet's matchmaker responses (UnityEngine.Networking.Match), named in NetworkManager callbacks only.
namespace UnityEngine.Networking.Match
{
    public class CreateMatchResponse
    {
    }

    public class ListMatchResponse
    {
    }
}
