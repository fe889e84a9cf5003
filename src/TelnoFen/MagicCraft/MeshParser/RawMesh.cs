using System.Collections.Generic;
using UnityEngine;

namespace TelnoFen.MagicCraft.MeshParser
{
    /// <summary>
    /// Mesh lists with one entry per face corner (ver, nor, col, tex) and three indices a triangle.
    /// </summary>
    public class RawMesh
    {
        public List<Vector3> ver = new List<Vector3>();
        public List<Vector3> nor = new List<Vector3>();
        public List<Color32> col = new List<Color32>();
        public List<Vector2> tex = new List<Vector2>();
        public List<int> tri = new List<int>();
    }
}
