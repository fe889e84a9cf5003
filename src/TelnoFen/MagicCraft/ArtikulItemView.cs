/*
 * Builds a 3D preview object for an inventory entry under a given parent and owns it until
 * disposed. The first non-zero id decides the kind of preview: a model_id gives an InstrumentView,
 * a voxel_id gives a mesh built for that single voxel, and any other entry gives an ArtikulView. A
 * null entry, or a voxel with no mesh builder, falls back to a Unity cube primitive. View exposes
 * the object's transform, and Dispose destroys it.
 */
using TelnoFen.MagicCraft.Content;
using TelnoFen.VoxelEngine;
using System;
using UnityEngine;

namespace TelnoFen.MagicCraft
{
    public class ArtikulItemView : IDisposable
    {
        MeshBuilder builder;
        GameObject gameobject_;
        Mesh mesh_;
        InstrumentView instrumantView_;
        ArtikulView articulView_;
        public ArtikulItemView(Transform parent, ArtikulsEntries articul, float yOffset = 0.0f, float scale = 0.2f)
        {
            VoxelManager voxelManager = SingletonManager.Get<VoxelManager>();
            float offset = 0f;
            if (articul != null)
                if (articul.model_id != 0)
                {
                    // model_id is checked before voxel_id, so an entry that has both always gets
                    // the instrument view.
                    instrumantView_ = new InstrumentView(articul.model_id, false);
                    offset = 0f;
                    gameobject_ = instrumantView_.View;
                    gameobject_.transform.SetParent(parent, false);
                    // Scale is multiplied by 100/40 = 2.5, so the default scale of 0.2 gives a
                    // local scale of 0.5.
                    gameobject_.transform.localScale = Vector3.one * 100f / 40f * scale;
                    gameobject_.transform.localPosition = new Vector3(offset, yOffset, offset);
                }
                else
                if (articul.voxel_id != 0)
                {
                    MeshBuilder builder;
                    VoxelData voxel;
                    // The mesh data is looked up by voxel_id narrowed to ushort.
                    voxelManager.Settings.GetMeshData((ushort)articul.voxel_id, out voxel, out builder);

                    // A voxel with no builder still gets a preview, as a plain cube with the
                    // default primitive material.
                    if (builder == null)
                    {
                        gameobject_ = GameObject.CreatePrimitive(PrimitiveType.Cube);

                    }
                    else
                    {
                        gameobject_ = new GameObject("view");
                        // Добавляем необхдимые компоненты
                        var mr = gameobject_.AddComponent<MeshRenderer>();
                        var mf = gameobject_.AddComponent<MeshFilter>();
                        // Each preview gets its own new Mesh, filled by the builder with just this
                        // one voxel.
                        mf.sharedMesh = mesh_ = new Mesh();
                        builder.BuildSingleVoxel(voxel, mf.sharedMesh);
                        mr.sharedMaterial = voxelManager.Settings.VoxelMaterial;
                    }
                    // Both voxel outcomes, built mesh or cube, are shifted by -0.1 on x and z.
                    offset = -0.1f;
                    gameobject_.transform.SetParent(parent, false);
                    gameobject_.transform.localScale = Vector3.one * scale;
                    gameobject_.transform.localPosition = new Vector3(offset, yOffset, offset);
                }
                else
                {
                    articulView_ = new ArtikulView(articul.id, false);
                    gameobject_ = articulView_.View;
                    gameobject_.transform.SetParent(parent, false);
                    // No local position is set on this branch, so yOffset is not applied here.
                    gameobject_.transform.localScale = Vector3.one *scale;
                }
            else
            {
                gameobject_ = GameObject.CreatePrimitive(PrimitiveType.Cube);
                offset = 0f;
                gameobject_.transform.SetParent(parent, false);
                gameobject_.transform.localScale = Vector3.one * scale;
                gameobject_.transform.localPosition = new Vector3(offset, yOffset, offset);
            }

        }
        public Transform View
        {
            get
            {
                // gameobject_ is assigned on every constructor branch, so this returns a transform
                // until Dispose has destroyed the object.
                return gameobject_.transform;
            }
        }
        public void Dispose()
        {
            if (gameobject_ != null)
            {
                // Unity's Destroy is deferred to the end of the frame, so the object stays visible
                // for the rest of the current frame.
                UnityEngine.Object.Destroy(gameobject_);
            }
            // A voxel preview's own mesh goes with it.
            UnityEngine.Object.Destroy(mesh_);
        }
    }
}
