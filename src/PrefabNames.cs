/// <summary>
/// Prefabs outside the NGUI windows; each name is the file Name.prefab under Resources.
/// </summary>
public enum PrefabNames
{
    UIChatRoot,
    VoxelMaterialHolder,
    ItemsAtlas,
}
