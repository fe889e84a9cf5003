/*
 * Builds a text panel on each Update showing the voxel at LookAtVoxel with its chunk, whether the
 * current island allows changing it, the player position, the current target and the FPS. Init
 * fetches the voxel manager and sandbox and subscribes Update; until it runs, ready stays false
 * and the panel stays hidden. The constructor creates the FPS counter object, and in editor builds
 * it also turns the panel on.
 */
using System.Text;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Targeting;
using TelnoFen.VoxelEngine.Logic;
using TelnoFen.VoxelEngine.Lighting;
using System;
using System.Linq;
using TelnoFen.Utils;
using UnityEngine;
using UnityStandardAssets.Utility;

namespace TelnoFen.VoxelEngine
{
    public class VoxelDebug : Singleton
    {
        private VoxelManager voxelManager_;

        public TargetManager targetManager;

        /// <summary>
        /// Shows or hides the panel; it starts true in editor builds.
        /// </summary>
        public bool active;

        public DebugHierarchy debugHierarchy;
        public PlayerController playerController;

        /// <summary>
        /// Only when set is the voxel at LookAtVoxel queried and described.
        /// </summary>
        public bool look;

        public VoxelKey LookAtVoxel;

        /// <summary>
        /// Set at the end of Init; before that, Update keeps the panel hidden.
        /// </summary>
        private bool ready;
        private FPSCounter FPSCounter_;
        private VoxelSandbox voxelSandbox_;

        public VoxelDebug()
        {
            // A new GameObject with an FPSCounter is created every time this singleton is
            // constructed.
            var counterObject = new GameObject("FPSCounter");
            FPSCounter_ = counterObject.AddComponent<FPSCounter>();

            if (CompileConstants.EDITOR)
                active = true;
        }

   

        public override void Init()
        {
            SingletonManager.Get(out voxelManager_);
            SingletonManager.Get(out voxelSandbox_);
            // Subscribed after both managers are fetched, so DisplayData can use them.
            SingletonManager.Get<UnityEvent>().Subscribe(UnityEventType.Update, Update);

            ready = true;
        }

        public void Update()
        {
            // Without a debugHierarchy nothing is shown or hidden.
            if (debugHierarchy != null)
            { 
                if(active && ready)
                {
                    debugHierarchy.gameObject.SetActive(true);
                    DisplayData();
                }
                else
                {
                    debugHierarchy.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Each section writes its line, or blank lines when its data is missing, and the result
        /// replaces the panel text.
        /// </summary>
        private void DisplayData()
        {
            var builder = new StringBuilder();

            // Pooled wrap, released at the end of the method.
            var wrap = VoxelWrap.Get();

            if (voxelManager_ != null && look)
            {
                voxelManager_.GetVoxel(wrap, LookAtVoxel);
                if (wrap != null)
                {
                    builder.Append(wrap.ToString());
                    builder.Append("\n");
                    if(wrap.parent != null)
                    {
                        builder.Append(wrap.parent.ToString());
                    }
                    // Uses voxelSandbox_.CurrentIsland directly to ask whether the looked-at voxel
                    // may be changed.
                    builder.Append("\nCan change: " + voxelSandbox_.CurrentIsland.IsAllowChange(LookAtVoxel));
                    builder.Append("\n");
                }
                else
                {
                    builder.Append("\n\n");
                }
            }
            else
            {
                builder.Append("\n\n");
            }

            if (playerController != null)
            {
                builder.Append(String.Format("Player pos: {0:0.0}x{1:0.0}x{2:0.0}\n", playerController.position.x, playerController.position.y, playerController.position.z));
            }
            else
            {
                builder.Append("\n");
            }

            if(targetManager != null && targetManager.CurrentTarget != null && targetManager.CurrentTarget.TargetTransform != null)
            {
                var pos = targetManager.CurrentTarget.TargetTransform.position;
                builder.Append(
                    String.Format("\nTarget: {0}\npos: {1:0.0}x{2:0.0}x{3:0.0}\n",
                    targetManager.CurrentTarget.TargetTransform.name,
                    pos.x,
                    pos.y,
                    pos.z
                ));
                builder.Append("\n");
            }
            else
            {
                builder.Append("\n\n");
            }

            // The look key is printed whenever the wrap exists, even when look is false.
            if(wrap != null)
            {
                builder.Append("Look: ");
                builder.Append(LookAtVoxel.ToString());
            }
            builder.Append("\n");

            if(FPSCounter_ != null)
            {
                builder.Append(FPSCounter_.FPS);
                builder.Append(" FPS");
            }

            debugHierarchy.Text.text = builder.ToString();


            VoxelWrap.Release(wrap);
        }
    }
}
