/*
 * Builds four vertical quads along the voxel's two diagonals, 31/32 of the cell high. Each
 * diagonal gets two quads over the same plane, with opposite vertex order and opposite normals, so
 * the shape can be seen from both sides. All four quads use side 0's texture tile and
 * flip/rotation, and colour slot 6. The BuildMesh override does not read BoxData.sides, so side
 * flags have no effect here.
 */
using TelnoFen.VoxelEngine;
using UnityEngine;


namespace TelnoFen.VoxelEngine
{
    public class CrossBuilder : AdjustableBuilder
    {
        public CrossBuilder(Vector2 uvSize) : base(uvSize)
        {
            height = 31f / 32f;
        }

        /// <summary>
        /// Always exactly the four quads built below, whatever the voxel data.
        /// </summary>
        public override int MaxQuadPerVoxel(VoxelData data)
        {
            return 4;
        }

        protected override void BuildMesh(BoxData boxData)
        {
            Color col = boxData.colors[6];
            TextureUV texUV = boxData.voxelData.TexUVs[0];
            QuadData quad = GetQuad(col, texUV);
            // Crops the top UV edge by uvSize.y/32, the same cut AdjustableBuilder makes on its
            // side faces, to match the 31/32 height.
            quad.uv[0].y -= uvSize.y * (1f - height);
            quad.uv[1].y -= uvSize.y * (1f - height);
            quad.vertices[0] = LeftTopBack;
            quad.vertices[1] = RightTopFront;
            quad.vertices[2] = RightBottomFront;
            quad.vertices[3] = LeftBottomBack;
            // This plane runs from (0,0) to (1,1) in X/Z. The normal is perpendicular to it but is
            // not unit length.
            quad.normal = new Vector3(-1, 0, 1);
            BuildQuad(boxData, quad);

            quad = GetQuad(col, texUV);
            quad.uv[0].y -= uvSize.y * (1f - height);
            quad.uv[1].y -= uvSize.y * (1f - height);
            quad.vertices[0] = RightTopFront;
            quad.vertices[1] = LeftTopBack;
            quad.vertices[2] = LeftBottomBack;
            quad.vertices[3] = RightBottomFront;
            quad.normal = new Vector3(1, 0, -1);
            BuildQuad(boxData, quad);

            quad = GetQuad(col, texUV);
            quad.uv[0].y -= uvSize.y * (1f - height);
            quad.uv[1].y -= uvSize.y * (1f - height);
            // The second diagonal plane runs from (1,0) to (0,1) in X/Z.
            quad.vertices[0] = RightTopBack;
            quad.vertices[1] = LeftTopFront;
            quad.vertices[2] = LeftBottomFront;
            quad.vertices[3] = RightBottomBack;
            quad.normal = new Vector3(-1, 0, -1);
            BuildQuad(boxData, quad);

            quad = GetQuad(col, texUV);
            quad.uv[0].y -= uvSize.y * (1f - height);
            quad.uv[1].y -= uvSize.y * (1f - height);
            quad.vertices[0] = LeftTopFront;
            quad.vertices[1] = RightTopBack;
            quad.vertices[2] = RightBottomBack;
            quad.vertices[3] = LeftBottomFront;
            quad.normal = new Vector3(1, 0, 1);
            BuildQuad(boxData, quad);
        }

        /// <summary>
        /// Always uses side 0 for flip/rotation, whichever diagonal the quad lies on.
        /// </summary>
        protected void BuildQuad(BoxData boxData, QuadData quad)
        {
            ApplyTextureFlipRotation(boxData, quad, 0);
            QuadBuilder.PushQuad(boxData, quad);
        }

        /// <summary>
        /// Returns a pooled quad with every vertex in one colour and the UVs covering the whole
        /// tile. The caller still has to set the vertices and the normal.
        /// </summary>
        protected QuadData GetQuad(Color col, TextureUV texUV)
        {
            QuadData quad = QuadDataPool.Get();
            quad.SetColors(col);
            CalcUVOffset(quad.uv, texUV);
            return quad;
        }
    }
}
