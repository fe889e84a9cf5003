using System.Collections.Generic;

namespace TelnoFen.VoxelEngine
{
    /// <summary>
    /// What the builders need to draw one kind of block: the atlas cell per side, an optional
    /// model mesh and flags from the content tables.
    /// </summary>
    public class VoxelData
    {
        public Dictionary<byte, TextureUV> TexUVs = new Dictionary<byte, TextureUV>();
        public DLL.Mesh Mesh;
        public int ModelId;
        public int soundGroup;
        public bool transparent;
        public bool NoCracks;
        public bool TorchRotation;
    }
}
