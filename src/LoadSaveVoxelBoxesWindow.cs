/*
 * The voxel-box editor's file window: its save side takes a name and hands it to saveFile; its
 * load side lists the box files (SetItems, full paths, shown by file name) and hands the clicked
 * one's path to loadFile. ShowSave and ShowLoad pick the side; WindowsManager shows the window.
 */
using System;
using System.IO;
using TelnoFen.Infrastructure;
using UnityEngine;

public class LoadSaveVoxelBoxesWindow : TelnoFen.MagicCraft.GameWindow
{
    public Action<string> loadFile;
    public Action<string> saveFile;

    private readonly LoadSaveVoxelBoxHierarchy hierarchy_;

    public LoadSaveVoxelBoxesWindow() : base(true, true)
    {
        PrefabsManager prefabsManager;
        NGUIManager nguiManager;
        SingletonManager.Get(out prefabsManager);
        SingletonManager.Get(out nguiManager);
        prefabsManager.Load(PrefabHolders.NGuiPrefabsHolder);
        hierarchy_ = prefabsManager.InstantiateNGUIIn<LoadSaveVoxelBoxHierarchy>(PrefabNamesNGUI.UILoadSaveVoxelBoxesWindow, nguiManager.UiRoot.gameObject);
        SetContent(hierarchy_.transform);
        hierarchy_.LoadItemPrefab.SetActive(false);
        EventDelegate.Set(hierarchy_.SaveButton.onClick, HandleSaveClick);
        EventDelegate.Set(hierarchy_.SaveName.onSubmit, HandleSaveClick);
        ShowSave();
    }

    public void SetItems(string[] fullPaths)
    {
        Transform table = hierarchy_.LoadTable.transform;
        for (int i = table.childCount - 1; i >= 0; i--)
            UnityEngine.Object.Destroy(table.GetChild(i).gameObject);
        Array.Sort(fullPaths, StringComparer.Ordinal);
        foreach (string path in fullPaths)
        {
            GameObject item = UnityEngine.Object.Instantiate(hierarchy_.LoadItemPrefab, table, false);
            item.name = Path.GetFileName(path);
            item.GetComponentInChildren<UILabel>(true).text = Path.GetFileNameWithoutExtension(path);
            UIButton button = item.GetComponent<UIButton>() ?? item.AddComponent<UIButton>();
            string file = path;
            EventDelegate.Set(button.onClick, () => HandleLoadClick(file));
            item.SetActive(true);
        }
        hierarchy_.LoadTable.Reposition();
    }

    public void ShowSave()
    {
        hierarchy_.SaveWidget.gameObject.SetActive(true);
        hierarchy_.LoadWidget.gameObject.SetActive(false);
    }

    public void ShowLoad()
    {
        hierarchy_.SaveWidget.gameObject.SetActive(false);
        hierarchy_.LoadWidget.gameObject.SetActive(true);
    }

    /// <summary>
    /// An empty name saves nothing.
    /// </summary>
    private void HandleSaveClick()
    {
        string name = hierarchy_.SaveName.value.Trim();
        if (name.Length > 0 && saveFile != null)
            saveFile(name);
    }

    private void HandleLoadClick(string path)
    {
        if (loadFile != null)
            loadFile(path);
    }
}
