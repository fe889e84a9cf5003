/*
 * Builds a box whose four top corners sit at a fraction of full height, so the voxel looks like a
 * slab. The bottom corners and the face layout come from BoxBuilder; only the top corners and the
 * texture cropping differ. The top face is always built, and the side faces have their texture cut
 * down to match the lower height. The constructor sets `transparent` to true.
 */
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    public class AdjustableBuilder : BoxBuilder
    {
        /// <summary>
        /// Scales the Y of the top corners: with the default offsetY2_ of 1, a height of 0.5 puts
        /// the top at y = 0.5. Subclasses set their own value in their constructors.
        /// </summary>
        public float height = 0.5f;

        public AdjustableBuilder(Vector2 uvSize) : base(uvSize)
        {
            transparent = true;
        }

        /// <summary>
        /// Only the top corners are overridden. The bottom corners are inherited unchanged, so a
        /// height of 1 gives the full box again.
        /// </summary>
        protected override Vector3 LeftTopBack { get { return new Vector3(offsetX_, offsetY2_ * height, offsetZ_); } }
        protected override Vector3 LeftTopFront { get { return new Vector3(offsetX_, offsetY2_ * height, offsetZ2_); } }
        protected override Vector3 RightTopBack { get { return new Vector3(offsetX2_, offsetY2_ * height, offsetZ_); } }
        protected override Vector3 RightTopFront { get { return new Vector3(offsetX2_, offsetY2_ * height, offsetZ2_); } }

        protected override void Build(BoxData boxData)
        {
            // Forces side 2 (the top, +Y) on, whatever flag the caller passed in. A lowered top is
            // visible even when a voxel sits above it. This changes the caller's BoxData.
            boxData.sides[2] = true;
            BuildMesh(boxData);
        }

        protected override void BuildBoxQuad(BoxData boxData, byte side)
        {
            QuadData quad = QuadDataPool.Get();
            quad.mainColor = boxData.colors[side];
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
            quad.normal = normalesBySide_[side];
            // Uses the tile's UV offset directly, through the Vector2 overload of CalcUVOffset.
            Vector2 textureUV = boxData.voxelData.TexUVs[side].uv;
            CalcUVOffset(quad.uv, textureUV);

            // Only the four vertical faces are cropped; the top and bottom keep the whole tile.
            switch (side)
            {
                case 0:
                case 1:
                case 4:
                case 5:
                    // For these faces, vertices 0 and 1 are the top corners, and uv[0] and uv[1]
                    // are the top UV edge. Lowering that edge by the missing height shows the
                    // lower part of the tile unsquashed. For example, height 0.5 with uvSize.y
                    // 0.0625 lowers the edge by 0.03125.
                    quad.uv[0].y -= uvSize.y * (1f - height);
                    quad.uv[1].y -= uvSize.y * (1f - height);
                    break;
            }
            // Runs after the crop, so it receives the already cropped UVs.
            ApplyTextureFlipRotation(boxData, quad, side);
            QuadBuilder.PushQuad(boxData, quad);
        }
    }
}
