using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Content;
using UnityEngine;

namespace TelnoFen.ShapeEngine
{
    /// <summary>
    /// The first handler of a click: along the aiming ray, within the interaction distance, the
    /// first point inside a shape's bounds makes the click a click on that shape, and no other
    /// handler gets it.
    /// </summary>
    public class ShapeInteraction
    {
        private const float Step = 0.05f;

        private readonly ShapeManager shapeManager_;
        private readonly CameraManager cameraManager_;
        private readonly InputManager inputManager_;

        public ShapeInteraction()
        {
            SingletonManager.Get(out shapeManager_);
            SingletonManager.Get(out cameraManager_);
            SingletonManager.Get(out inputManager_);
        }

        public void HandleClick(object sender, InputEventArgs args)
        {
            if (shapeManager_.Shapes.Count == 0)
                return;
            Ray ray = cameraManager_.PlayerCamera.ScreenPointToRay(inputManager_.Target);
            float distance = ContentMap.ClientSettings.InteractionDistance;
            for (float d = 0; d <= distance; d += Step)
            {
                Shape shape = shapeManager_.GetShape(ray.GetPoint(d));
                if (shape != null)
                {
                    shapeManager_.ReportClick(shape, args.pointerPosition);
                    args.used = true;
                    return;
                }
            }
        }
    }
}
