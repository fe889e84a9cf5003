/*
 * Builds a cube-shaped voxel mesh, one quad per side flagged in BoxData.sides. For each side,
 * BuildBoxQuad takes a pooled QuadData and fills it in this order: corners from the eight virtual
 * corner properties, then colour, normal and the UV rectangle of the side's tile. It then applies
 * texture flip/rotation and passes the quad to QuadBuilder.PushQuad. Because Build, BuildMesh,
 * BuildBoxQuad and the corners are all virtual, subclasses can reshape the box or replace whole
 * steps and keep the rest.
 */
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    public class BoxBuilder : MeshBuilder
    {
        /// <summary>
        /// Minimum corner of the box; the ints default to 0.
        /// </summary>
        protected int offsetX_;
        protected int offsetY_;
        protected int offsetZ_;
        /// <summary>
        /// Indexed by side number, which gives the side order used everywhere: 0 is +X, 1 is -X, 2
        /// is +Y (top), 3 is -Y (bottom), 4 is +Z and 5 is -Z.
        /// </summary>
        protected readonly Vector3[] normalesBySide_ = new Vector3[]
        {
            new Vector3(1f,0,0),new Vector3(-1f,0,0),
            new Vector3(0,1f,0),new Vector3(0,-1f,0),
            new Vector3(0,0,1f),new Vector3(0,0,-1f)
        };

        /// <summary>
        /// Maximum corner. With the minimum corner at 0, the box is the unit cube from 0 to 1.
        /// </summary>
        protected int offsetX2_ = 1;
        protected int offsetY2_ = 1;
        protected int offsetZ2_ = 1;

        /// <summary>
        /// Left/Right pick the X minimum/maximum, Bottom/Top pick Y, and Back/Front pick Z.
        /// </summary>
        protected virtual Vector3 LeftBottomBack { get { return new Vector3(offsetX_, offsetY_, offsetZ_); } }
        protected virtual Vector3 LeftBottomFront { get { return new Vector3(offsetX_, offsetY_, offsetZ2_); } }
        protected virtual Vector3 LeftTopBack { get { return new Vector3(offsetX_, offsetY2_, offsetZ_); } }
        protected virtual Vector3 LeftTopFront { get { return new Vector3(offsetX_, offsetY2_, offsetZ2_); } }
        protected virtual Vector3 RightBottomBack { get { return new Vector3(offsetX2_, offsetY_, offsetZ_); } }
        protected virtual Vector3 RightBottomFront { get { return new Vector3(offsetX2_, offsetY_, offsetZ2_); } }
        protected virtual Vector3 RightTopBack { get { return new Vector3(offsetX2_, offsetY2_, offsetZ_); } }
        protected virtual Vector3 RightTopFront { get { return new Vector3(offsetX2_, offsetY2_, offsetZ2_); } }

        public BoxBuilder(Vector2 uvSize) : base(uvSize) { }

        /// <summary>
        /// Build only hands off to BuildMesh. Subclasses can then add steps before it
        /// (AdjustableBuilder) or skip it (CustomBuilder).
        /// </summary>
        protected override void Build(BoxData boxData)
        {
            BuildMesh(boxData);
        }
        protected virtual void BuildMesh(BoxData boxData)
        {
            // Only sides flagged true get a quad, so a voxel with every flag false adds nothing.
            for (byte i = 0; i < 6; i++)
            {
                if (boxData.sides[i])
                    BuildBoxQuad(boxData, i);
            }
        }

        protected void CalcUVOffset(Vector2[] uvs, TextureUV textureUV)
        {
            CalcUVOffset(uvs, textureUV.uv);
        }

        /// <summary>
        /// The offset is the tile's lower-left corner. The UVs come out top-right, top-left,
        /// bottom-left, bottom-right. For example, offset (0.25,0.5) with size (0.25,0.25) gives
        /// uv[0]=(0.5,0.75) and uv[2]=(0.25,0.5).
        /// </summary>
        protected void CalcUVOffset(Vector2[] uvs, Vector2 offest)
        {
            uvs[0] = new Vector2(offest.x + uvSize.x, offest.y + uvSize.y);
            uvs[1] = new Vector2(offest.x, offest.y + uvSize.y);
            uvs[2] = new Vector2(offest.x, offest.y);
            uvs[3] = new Vector2(offest.x + uvSize.x, offest.y);
        }

        protected virtual void BuildBoxQuad(BoxData boxData, byte side)
        {
            QuadData quad = QuadDataPool.Get();
            quad.mainColor = boxData.colors[side];
            // Vertex i pairs with uv[i]. On the four vertical faces, vertices 0 and 1 are the top
            // corners, matching the top UV edge. BuildMesh only passes sides 0 to 5, and every one
            // of them has a case.
            switch (side)
            {
                case 3:
                    quad.vertices[0] = RightBottomFront;
                    quad.vertices[1] = RightBottomBack;
                    quad.vertices[2] = LeftBottomBack;
                    quad.vertices[3] = LeftBottomFront;
                    break;
                case 1:
                    quad.vertices[0] = LeftTopBack;
                    quad.vertices[1] = LeftTopFront;
                    quad.vertices[2] = LeftBottomFront;
                    quad.vertices[3] = LeftBottomBack;
                    break;
                case 4:
                    quad.vertices[0] = LeftTopFront;
                    quad.vertices[1] = RightTopFront;
                    quad.vertices[2] = RightBottomFront;
                    quad.vertices[3] = LeftBottomFront;
                    break;
                case 5:
                    quad.vertices[0] = RightTopBack;
                    quad.vertices[1] = LeftTopBack;
                    quad.vertices[2] = LeftBottomBack;
                    quad.vertices[3] = RightBottomBack;
                    break;
                case 0:
                    quad.vertices[0] = RightTopFront;
                    quad.vertices[1] = RightTopBack;
                    quad.vertices[2] = RightBottomBack;
                    quad.vertices[3] = RightBottomFront;
                    break;
                case 2:
                    quad.vertices[0] = LeftTopBack;
                    quad.vertices[1] = RightTopBack;
                    quad.vertices[2] = RightTopFront;
                    quad.vertices[3] = LeftTopFront;
                    break;
            }

            quad.SetColors(quad.mainColor);
            // A side above 5 would index past this six-entry array.
            quad.normal = normalesBySide_[side];
            CalcUVOffset(quad.uv, boxData.voxelData.TexUVs[side]);
            // The quad reaches ApplyTextureFlipRotation with its vertices, colours and UVs already
            // set.
            ApplyTextureFlipRotation(boxData, quad, side);
            QuadBuilder.PushQuad(boxData, quad);
        }
    }
}
