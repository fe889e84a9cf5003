/*
 * Event data naming a shape, with the shape's id copied at construction and an optional 2D point,
 * so later SetId calls on the shape do not change ShapeId.
 */
using System;
using UnityEngine;

namespace TelnoFen.ShapeEngine
{
    public class ShapeEventArgs : EventArgs
    {
        public int ShapeId { get; private set; }

        public Shape Shape { get; private set; }

        public Vector2 Point;

        public ShapeEventArgs(Shape shape)
        {
            Shape = shape;
            ShapeId = shape.id;
        }

        public ShapeEventArgs(Shape shape, Vector2 point)
        {
            Shape = shape;
            ShapeId = shape.id;
            Point = point;
        }
    }
}
