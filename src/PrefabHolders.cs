/// <summary>
/// Groups of prefabs that PrefabsManager.Load brings in together; a group's prefab names are listed,
/// one a line, in the text asset of the same name under Resources.
/// </summary>
public enum PrefabHolders
{
    Main,
    FX_MOBILE,
    LoadingScreen,
    NGuiBasePrefabsHolder,
    NGuiAuthPrefabHolder,
    NGuiPrefabsHolder,
}
