using TelnoFen.MagicCraft.Content;
using TelnoFen.VoxelEngine;
using Xunit;

/// <summary>
/// The island's rules and the voxel-box editor's data, through the game's classes.
/// </summary>
public class IslandTests
{
}
