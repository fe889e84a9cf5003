/*
 * Subscribes to an InputManager's pointer and button events and forwards each one to the
 * interaction handler objects in its public fields. Left clicks go through a chain of handlers,
 * and a stage runs only while args.used is still false. Right clicks, button releases and hold
 * start/end go only to VoxelInteraction. The constructor subscribes but does not set the three
 * interaction fields, so they need to be assigned before the first event.
 */
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.GameStates;
using System;
using TelnoFen.ShapeEngine;

namespace TelnoFen.VoxelEngine
{

    public class InputObserver
    {
        public delegate void HandledEvent(object sender, InputEventArgs args);

        /// <summary>
        /// With no manager passed in, the instance registered in SingletonManager is used.
        /// </summary>
        public InputObserver(InputManager inputManager = null)
        {
            if (inputManager == null)
                SingletonManager.Get(out inputManager);

            this.inputManager = inputManager;

            this.inputManager.PointerHoldStart += HoldMouseBgn;
            this.inputManager.PointerHoldEnd += HoldMouseEnd;
            this.inputManager.PointerClicked += HandleLeftClick;
            this.inputManager.MouseRightClick += HandleRightClick;
            this.inputManager.ButtonReleased += HandleButtonReleased;
        }

        public InputManager inputManager { get; private set; }

        public VoxelInteraction VoxelInteraction;
        public ShapeInteraction ShapeInteractiion;
        public ActorsInteraction ActorsInteraction;


        // Route function call to Respective Object subHandler classes
        private void HandleLeftClick(object sender, InputEventArgs args)
        {
            // The order is shapes, actors, voxels, then actor combat. The first handler to set
            // used stops the rest, so combat runs only when no earlier handler claimed the click.
            if (!args.used)
                ShapeInteractiion.HandleClick(sender, args);

            if (!args.used)
               ActorsInteraction.HandleClick(sender, args);

            if (!args.used)
                VoxelInteraction.HandleClick(sender, args);
            if(!args.used)
                ActorsInteraction.HandleClickCombat(sender, args);
        }

        private void HandleRightClick(object sender, InputEventArgs args)
        {
            VoxelInteraction.HandleMouseRightClick(sender, args);
        }

        private void HandleButtonReleased(object sender, InputEventArgs args)
        {
            VoxelInteraction.HandleButtonReleased(sender, args);
        }

        private void HoldMouseBgn(object sender, InputEventArgs args)
        {
            RouteHoldMouse(sender, args, true);
        }

        private void HoldMouseEnd(object sender, InputEventArgs args)
        {
            RouteHoldMouse(sender, args, false);
        }
        /// <summary>
        /// begin true starts digging and false ends it, both on VoxelInteraction.
        /// </summary>
        private void RouteHoldMouse(object sender, InputEventArgs args, bool begin)
        {
            if (begin)
            {
                VoxelInteraction.DigStart(sender, args);
            }
            else
            {
                VoxelInteraction.DigEnd(sender, args);
            }
        }
    }
}
