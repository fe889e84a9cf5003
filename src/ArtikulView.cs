/*
 * Builds a flat textured quad that shows one sprite from the NGUI atlas, chosen by the artikul ID,
 * under a new root GameObject exposed as View. The Standard-shader material and the atlas texture
 * size are created by the first view and cached in static fields for all later views, while each
 * view builds its own mesh. A held view is flipped and put on the weapon layer; any other view
 * subscribes to Update and turns its quad toward the player camera every frame. Dispose
 * unsubscribes and destroys the objects and the mesh.
 */
using TelnoFen.Infrastructure;
using System;
using UnityEngine;
using TelnoFen.VoxelEngine;
using DG.Tweening;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using SpawnerInstrument;


public class ArtikulView : IDisposable
{
    /// <summary>
    /// Static and fetched only when still null, so it is looked up once and shared by every view.
    /// </summary>
    private static NGUIManager     NGUIManager_;
    private static float           texWidth_;
    private static float           texHeight_;
    /// <summary>
    /// Created by the first view that finds the atlas; texWidth_ and texHeight_ are only filled in
    /// that same step, so the UV math below depends on it having run.
    /// </summary>
    private static Material        material;
    private GameObject             model_;
    private UnityEvent             unityEvent_;
    private UISprite UISprite_;
    private Transform playerCamera;
    private bool hand_;

    public ArtikulView(int ArtikulID, bool hand = true)
    {
        hand_ = hand;
        SingletonManager.Get(out unityEvent_);
        if (NGUIManager_ == null)
        {
            SingletonManager.Get(out NGUIManager_);
        }

        // The root is made before the manager check, so a view with no atlas still has a View but
        // no child quad.
        View = new GameObject("ArticulView");

        // Модель
        if (NGUIManager_ != null)
        {
            // Atlas sprites are named by the artikul ID as a decimal string.
            var sprite = NGUIManager_.Atlas.GetSprite(ArtikulID.ToString());

            if (material == null)
            {
                material = new Material(NGUIManager_.Atlas.spriteMaterial);
                // Standard shader with _Mode 1 and _ALPHATEST_ON is the cutout setup, so
                // transparent atlas pixels are discarded rather than blended.
                material.shader = Shader.Find("Standard");
                material.SetFloat("_Mode", 1);
                material.EnableKeyword("_ALPHATEST_ON");

                var texture = NGUIManager_.Atlas.spriteMaterial.mainTexture;
                material.mainTexture = texture;
                texWidth_ = texture.width;
                texHeight_ = texture.height;
            }

            // Sprite rectangles are in pixels from the texture's top edge while UV v runs from the
            // bottom, hence the 1 - y flip; e.g. texture height 1024, sprite y 0, height 64 gives
            // v from 1.0 down to 0.9375.
            var uv_x1 = sprite.x / texWidth_;
            var uv_y1 = 1.0f - sprite.y / texHeight_;
            var uv_x2 = (sprite.x + sprite.width) / texWidth_;
            var uv_y2 = 1.0f - (sprite.y + sprite.height) / texHeight_;


            // A unit quad centred on the origin in the XY plane, vertices top-left, bottom-left,
            // bottom-right, top-right; triangles 0,1,2 and 0,2,3 cover it, and the UVs map the
            // sprite rectangle onto the same corners.
            var mesh = new Mesh
            {
                vertices = new[]
                {
                    new Vector3(-0.5f, 0.5f, 0),
                    new Vector3(-0.5f, -0.5f, 0),
                    new Vector3(0.5f, -0.5f, 0),
                    new Vector3(0.5f, 0.5f, 0)
                },

                uv = new[]
                {
                    new Vector2(uv_x1, uv_y1),
                    new Vector2(uv_x1, uv_y2),
                    new Vector2(uv_x2, uv_y2),
                    new Vector2(uv_x2, uv_y1)
                },

                colors32 = new Color32[]
                {
                    Color.white,
                    Color.white,
                    Color.white,
                    Color.white
                },

                triangles = new[] { 0, 1, 2, 0, 2, 3 }
            };
            // Normals are needed for the lit Standard shader.
            mesh.RecalculateNormals();


            model_ = new GameObject("Articul:" + ArtikulID);
            // worldPositionStays false keeps the quad at the root's local origin wherever View
            // sits.
            model_.transform.SetParent(View.transform, false);
            model_.transform.localPosition = Vector3.zero;
            var filter = model_.AddComponent<MeshFilter>();
            var modelRenderer = model_.AddComponent<MeshRenderer>();
            modelRenderer.sharedMaterial = material;
            filter.sharedMesh = mesh;

            if (hand)
            {
                // Half a turn about Y flips which side of the one-sided quad faces forward for the
                // held pose.
                model_.transform.localRotation = Quaternion.Euler(0, 180, 0);
                // The weapon camera only renders this layer, so the held quad is drawn by it and
                // not by the world camera.
                model_.layer = GameConstants.WEAPON_LAYER;
            }
            else
            {
                CameraManager cameraManager;
                SingletonManager.Get(out cameraManager);
                // The camera transform is cached once; UpdateBillboars reads its position every
                // frame.
                playerCamera = cameraManager.PlayerCamera.transform;
                unityEvent_.Subscribe(UnityEventType.Update, UpdateBillboars);
            }
        }
    }


    public GameObject View { get; private set; }

    public bool Ready { get; private set; }

    public string Bundle { get; private set; }

    /// <summary>
    /// LookAt aims the quad's local +Z at the camera, keeping the billboard facing the player.
    /// </summary>
    void UpdateBillboars()
    {
        if (!hand_)
        {

            if (playerCamera != null && model_ != null)
            {
                model_.transform.LookAt(playerCamera.position);
            }
        }
    }

    public void Dispose()
    {
        // Mirrors the constructor, which subscribes only for non-hand views; skipping it would
        // leave the Update handler alive after the objects are destroyed.
        if(!hand_)
        unityEvent_.Unsubscribe(UnityEventType.Update, UpdateBillboars);
        // Each view built its own quad mesh, so the mesh goes with it.
        if (model_ != null)
            GameObject.Destroy(model_.GetComponent<MeshFilter>().sharedMesh);
        GameObject.Destroy(model_);
        // The static material is not destroyed because later views keep using it; fields are
        // cleared so the view holds no destroyed objects.
        GameObject.Destroy(View);
        model_ = null;
        View = null;
    }
}
