/*
 * Internal enum naming the three value kinds Int, Float and Stirng.
 */
using System;
using UnityEngine;

namespace TelnoFen.MagicCraft.Content
{
    enum ValueType
    {
        Int = 0,
        Float,
        Stirng
    }
}
