/*
 * Parse resets all state and walks the text line by line, collecting positions, normals and UVs
 * into the private lists. Each face line turns its corners into indices against those lists as
 * they stand at that point, and AddQuad copies the referenced values into rawMesh at once. A face
 * can therefore only use vertices that appear earlier in the text. Every Parse assigns a fresh
 * rawMesh, so a mesh taken from an earlier call is not changed by later parsing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TelnoFen.MagicCraft.MeshParser
{
    /// <summary>
    /// Reads Wavefront OBJ text (v, vt, vn and f lines; other lines are skipped) into rawMesh. Every
    /// face becomes quads of four corners each: a quad as it is, a triangle with its last corner
    /// repeated, a larger polygon as a fan of such triangles. Colours are white.
    /// </summary>
    public class ObjParser
    {
        public RawMesh rawMesh = new RawMesh();

        private readonly List<Vector3> positions_ = new List<Vector3>();
        private readonly List<Vector3> normals_ = new List<Vector3>();
        private readonly List<Vector2> uvs_ = new List<Vector2>();

        public void Parse(string text)
        {
            // A new instance rather than clearing the lists, so a RawMesh handed out before stays
            // as it was.
            rawMesh = new RawMesh();
            positions_.Clear();
            normals_.Clear();
            uvs_.Clear();
            foreach (string raw in text.Split('\n'))
            {
                // A null separator array splits on any whitespace, and RemoveEmptyEntries drops
                // runs of spaces or tabs. Trim also removes a trailing '\r' from CRLF text.
                string[] parts = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                switch (parts[0])
                {
                    case "v":
                        // Float fills missing coordinates with 0; any fourth value after x, y and
                        // z is ignored.
                        positions_.Add(new Vector3(Float(parts, 1), Float(parts, 2), Float(parts, 3)));
                        break;
                    case "vn":
                        normals_.Add(new Vector3(Float(parts, 1), Float(parts, 2), Float(parts, 3)));
                        break;
                    case "vt":
                        uvs_.Add(new Vector2(Float(parts, 1), Float(parts, 2)));
                        break;
                    case "f":
                        var corners = new List<FaceIndex>();
                        for (int i = 1; i < parts.Length; i++) corners.Add(Corner(parts[i]));
                        if (corners.Count == 4)
                        {
                            AddQuad(corners[0], corners[1], corners[2], corners[3]);
                        }
                        // The fan covers every non-quad face, with the last corner repeated. A
                        // triangle (0,1,2) gives one quad (0,1,2,2). A pentagon gives (0,1,2,2),
                        // (0,2,3,3) and (0,3,4,4). A face with fewer than three corners adds
                        // nothing.
                        for (int i = 1; corners.Count != 4 && i + 1 < corners.Count; i++)
                        {
                            AddQuad(corners[0], corners[i], corners[i + 1], corners[i + 1]);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The invariant culture makes '.' the decimal point in every locale. A malformed number
        /// throws FormatException, which ends Parse.
        /// </summary>
        private static float Float(string[] parts, int index)
        {
            return index < parts.Length ? float.Parse(parts[index], CultureInfo.InvariantCulture) : 0f;
        }

        /// <summary>
        /// "v", "v/t", "v//n" or "v/t/n"; indices count from 1, negative ones from the end.
        /// </summary>
        private FaceIndex Corner(string text)
        {
            string[] ids = text.Split('/');
            return new FaceIndex
            {
                ver = Index(ids, 0, positions_.Count),
                tex = Index(ids, 1, uvs_.Count),
                nor = Index(ids, 2, normals_.Count)
            };
        }

        /// <summary>
        /// Turns OBJ's 1-based indices into 0-based ones. For example, "3" becomes 2, and "-1" with
        /// 10 items read becomes 9, the last one. A missing or empty field, such as the middle of
        /// "v//n", becomes -1, which AddQuad treats as absent.
        /// </summary>
        private static int Index(string[] ids, int slot, int count)
        {
            if (slot >= ids.Length || ids[slot].Length == 0) return -1;
            int i = int.Parse(ids[slot], CultureInfo.InvariantCulture);
            return i < 0 ? count + i : i - 1;
        }

        private void AddQuad(FaceIndex a, FaceIndex b, FaceIndex c, FaceIndex d)
        {
            // start is the first of the four corner entries this call appends, so the triangle
            // indices point at them.
            int start = rawMesh.ver.Count;
            foreach (FaceIndex corner in new[] { a, b, c, d })
            {
                // The position index must fall inside positions_. A missing normal or UV becomes a
                // zero vector.
                rawMesh.ver.Add(positions_[corner.ver]);
                rawMesh.nor.Add(corner.nor >= 0 ? normals_[corner.nor] : Vector3.zero);
                rawMesh.tex.Add(corner.tex >= 0 ? uvs_[corner.tex] : Vector2.zero);
                rawMesh.col.Add(new Color32(255, 255, 255, 255));
            }
            // Two triangles share the diagonal start to start+2 and keep the corners' winding
            // order. When d repeats c, the second triangle has zero area.
            rawMesh.tri.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
        }
    }
}
