/*
 * An adjustable box at 1/32 of full height, making a thin layer on the floor.
 */
using TelnoFen.VoxelEngine;
using UnityEngine;


namespace TelnoFen.VoxelEngine
{
    public class CarpetBuilder : AdjustableBuilder
    {
        public CarpetBuilder(Vector2 uvSize) : base(uvSize)
        {
            height = 1f / 32f;
        }
    }
}
