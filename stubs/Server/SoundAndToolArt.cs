// Stand-in for the game's backend (deploy server): the sound bundles and the tools' model bundles, made by code.
using System.IO;
using System.Net;
using System.Text;

namespace BackendStandIn
{
    /// <summary>
    /// content/sounds/&lt;file&gt;: a bundle holding a blank copy of the sound file (the game plays
    /// the sounds from its data folder); content/artikul_models/&lt;bundle&gt;: a bundle whose object
    /// of that name is a tool's mesh.
    /// </summary>
    public static class SoundAndToolArt
    {
        [Route("content/sounds/")]
        static void Sound(Backend backend, HttpListenerContext context, string path)
        {
            Backend.Respond(context, 200, IslandMap.Bundle((Path.GetFileName(path), new byte[16])), "application/octet-stream");
        }

        [Route("content/artikul_models/")]
        static void ToolModel(Backend backend, HttpListenerContext context, string path)
        {
            Backend.Respond(context, 200, IslandMap.Bundle((Path.GetFileName(path) + ".prefab", Encoding.UTF8.GetBytes("MeshFilter\nMeshRenderer\n"))), "application/octet-stream");
        }
    }
}
