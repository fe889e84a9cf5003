/*
 * Emits the voxel's own model mesh when voxelData.Mesh is set, and plain box faces when it is not.
 * The model goes into a mesh from meshHolder sized for its visibleQuadCount. It is pushed at the
 * cell offset plus the cell centre, with colour slot 6. For TorchRotation voxels, the rotation
 * code is turned into a direction and a fixed tilt and shift are chosen per direction; otherwise
 * the voxel's rotor is passed through.
 */
using TelnoFen.VoxelEngine;
using UnityEngine;


namespace TelnoFen.VoxelEngine
{
    public class CustomBuilder : BoxBuilder
    {
        public CustomBuilder(Vector2 uvSize) : base(uvSize)
        {
            transparent = true;
        }
        /// <summary>
        /// Added to boxData.offset, so the position passed to PushMesh is the middle of the cell
        /// rather than its corner.
        /// </summary>
        private static Vector3 center = new Vector3(0.5f, 0.5f, 0.5f);
        public override int MaxQuadPerVoxel(VoxelData data)
        {
            // The quad count reported here must match the count requested from GetMeshForQuads in
            // Build.
            if (data.Mesh == null)
                return base.MaxQuadPerVoxel(data);
            return data.Mesh.visibleQuadCount;
        }

        protected override void Build(BoxData boxData)
        {
            DLL.Mesh mesh;
            DLL.Mesh voxelMesh = boxData.voxelData.Mesh;
            if (voxelMesh == null)
            {
                // Without a model, the side flags decide which box faces are built, as in
                // BoxBuilder.
                BuildMesh(boxData);
            }
            else
            {
                // Requested before the branch, so both rotation paths push into the same mesh.
                mesh = boxData.meshHolder.GetMeshForQuads(voxelMesh.visibleQuadCount);

                // special case if Voxel Rotation needed
                if (boxData.voxelData.TorchRotation)
                {
                    Vector3 offsetAdjust = Vector3.zero;
                    Quaternion corerctRotation = Quaternion.identity;

                    // Only directions 0 to 5 have cases. Any other value keeps the identity
                    // rotation and zero shift.
                    byte direction = VoxelMath.DirectionFromRotation(boxData.rotation);

                    switch (direction)
                    {
                        // side 0 --> Up 
                        case 0:
                                corerctRotation = Quaternion.Euler(0, 0, 0);
                            break;

                        // side 1 --> Left
                        case 1:
                            // A 30° tilt about Z plus a shift. For example, the model centre for
                            // this direction lands at offset + (0.8, 0.6, 0.5).
                            corerctRotation = Quaternion.Euler(0, 0, 30);
                            offsetAdjust = new Vector3(0.3f, 0.1f, 0);
                            break;

                        // side 2 --> Right
                        case 2:
                            corerctRotation = Quaternion.Euler(30, 0, 0);
                            offsetAdjust = new Vector3(0,0.1f,-0.3f);
                            break;

                        // side 3 --> Backwards
                        case 3:
                            corerctRotation = Quaternion.Euler(0, 0, -30);
                            offsetAdjust = new Vector3(-0.3f, 0.1f, 0);
                            break;

                        // side 4 --> Front
                        case 4:
                            corerctRotation = Quaternion.Euler(-30, 0, 0);
                            offsetAdjust = new Vector3(0, 0.1f, 0.3f);
                            break;

                        // side 5 --> Buttom
                        case 5:
                            // A 180° turn about Z with no shift.
                            corerctRotation = Quaternion.Euler(0, 0, 180);
                            offsetAdjust = new Vector3(0, 0f, 0);
                            break;
                    }

                    // On this path the computed rotation replaces boxData.rotor, so the rotor has
                    // no effect on TorchRotation voxels.
                    mesh.PushMesh(voxelMesh, boxData.offset + center + offsetAdjust, corerctRotation, boxData.colors[6]);
                }
                else
                {
                    mesh.PushMesh(voxelMesh, boxData.offset + center, boxData.rotor, boxData.colors[6]);
                }
                
            }
        }

    }
}
