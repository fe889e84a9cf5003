/*
 * Mutable struct holding three int indices, ver, nor and tex, copied by value.
 */
namespace TelnoFen.MagicCraft.MeshParser
{
    public struct FaceIndex
    {
        public int ver;
        public int nor;
        public int tex;
    }
}
