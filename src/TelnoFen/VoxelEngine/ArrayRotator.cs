/*
 * Reorders a six-element per-side array in place, using one of 24 rows of source indexes. Each row
 * gives, for each output slot, the input slot it takes its value from.
 */
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    public class ArrayRotator<T>
    {
        //dir,up = 0 [5], left = 1 [3], right = 2[2], front = 3[0], back = 4[1], down = 5[4]
        public static readonly byte[][] indexes =
         new byte[][]
         {
            new byte[]{0,1,2,3,4,5},
            new byte[]{5,4,2,3,0,1},
            new byte[]{1,0,2,3,5,4},
            new byte[]{4,5,2,3,1,0},
            new byte[]{2,3,1,0,4,5},
            new byte[]{5,4,1,0,2,3},
            new byte[]{3,2,1,0,5,4},
            new byte[]{4,5,1,0,3,2},
            new byte[]{2,3,4,5,0,1},
            new byte[]{1,0,4,5,2,3},
            new byte[]{3,2,4,5,1,0},
            new byte[]{0,1,4,5,3,2},
            new byte[]{2,3,0,1,5,4},
            new byte[]{4,5,0,1,2,3},
            new byte[]{3,2,0,1,4,5},
            new byte[]{5,4,0,1,3,2},
            new byte[]{2,3,5,4,1,0},
            new byte[]{0,1,5,4,2,3},
            new byte[]{3,2,5,4,0,1},
            new byte[]{1,0,5,4,3,2},
            new byte[]{0,1,3,2,5,4},
            new byte[]{4,5,3,2,0,1},
            new byte[]{1,0,3,2,4,5},
            new byte[]{5,4,3,2,1,0}
         };

        /// <summary>
        /// Returns null if input has fewer than six elements. A rotation code of 24 or higher falls
        /// back to row 0, which leaves the array unchanged. The same array is changed and returned,
        /// and elements past index 5 are not touched. For example, rotation 1 (row {5,4,2,3,0,1})
        /// sets new[0]=old[5], new[1]=old[4], new[4]=old[0] and new[5]=old[1], while slots 2 and 3
        /// stay the same.
        /// </summary>
        public static T[] Rotate(byte rotation, T[] input)
        {
            if (input.Length < 6) return null;
            byte[] arr;
            if (rotation < indexes.Length)
                arr = indexes[rotation];
            else
                arr = indexes[0];

            // All six values are read before any write. Writing in place straight away would
            // overwrite slots that later reads still need.
            T a = input[arr[0]];
            T b = input[arr[1]];
            T c = input[arr[2]];
            T d = input[arr[3]];
            T e = input[arr[4]];
            T f = input[arr[5]];

            input[0] = a;
            input[1] = b;
            input[2] = c;
            input[3] = d;
            input[4] = e;
            input[5] = f;

            return input;
        }
    }

}
