/*
 * Builds at runtime a container under a parent, with an optional UIPanel and a vertical UIGrid
 * widget. The grid is anchored either at the parent's center or near its bottom. AddButton fills
 * the grid with wide yellow buttons wired to callbacks, and Clear destroys them.
 */
using TelnoFen.Infrastructure;

using UnityEngine;
using System;

public class GridPanel
{
    UIGrid grid_;

    PrefabsManager prefabsManager_;

    public GameObject gameObject;

    public GridPanel(Transform parent, bool addPanel, bool center, int width = 220, int height = 50)
    {
        GameObject panelContainer = new GameObject("gridPanel");
        panelContainer.transform.SetParent(parent, false);
        // Layer 5 is Unity's built-in UI layer.
        panelContainer.layer = 5;

        if (addPanel)
        {
            UIPanel panel = panelContainer.AddComponent<UIPanel>();
            panel.depth = 10;
        }

        gameObject = new GameObject("grid");
        gameObject.transform.SetParent(panelContainer.transform, false);
        gameObject.layer = 5;

        grid_ = gameObject.AddComponent<UIGrid>();
        grid_.cellWidth = width;
        grid_.cellHeight = height;
        grid_.arrangement = UIGrid.Arrangement.Vertical;

        UIWidget gridWidget = gameObject.AddComponent<UIWidget>();
        gridWidget.width = width;
        gridWidget.height = width;

        if (center)
        {
            grid_.pivot = UIWidget.Pivot.Center;
            // All four edges are anchored to the parent's center with zero offsets.
            gridWidget.SetAnchor(parent.gameObject, NGUIAnchors.HorizontalCenter, 0, NGUIAnchors.VerticalCenter, 0, NGUIAnchors.HorizontalCenter, 0, NGUIAnchors.VerticalCenter, 0);
        }
        else
        {
            grid_.pivot = UIWidget.Pivot.Bottom;
            // The left, right and bottom edges sit at the parent's bottom center. The top edge is
            // offset by 80 + height, so it is 130 pixels up for the default height of 50.
            gridWidget.SetAnchor(parent.gameObject, NGUIAnchors.HorizontalCenter, 0, NGUIAnchors.VerticalBottom, 0, NGUIAnchors.HorizontalCenter, 0, NGUIAnchors.VerticalBottom, 80 + height);
        }
    }

    public void AddButton(string title, EventDelegate.Callback callback, int? width = null)
    {
        SingletonManager.Get <PrefabsManager>(out prefabsManager_);
        
        if (width == null)
        {
            // With no width given, the button takes the grid's cell width.
            width = (int)grid_.cellWidth;
        }

        UIButton button = prefabsManager_.InstantiateNGUIInAndSetUIText <UIButton>(PrefabNamesNGUI.UIWideButtonYellow, gameObject, title);
        button.GetComponent <UIWidget>().width = width.Value;

        EventDelegate.Set(button.onClick, callback);

        button.GetComponent <UIWidget>().depth = 5;
        // The label depth sits one above the button, so the text draws over it.
        button.GetComponentInChildren <UILabel>().GetComponent <UIWidget>().depth = 6;
    }

    public void Clear()
    {
        for (int i = gameObject.transform.childCount - 1; i >= 0; i--)
        {
            // Unity destroys the children at frame end, so the grid still lists them until then.
            UnityEngine.Object.Destroy(gameObject.transform.GetChild(i).gameObject);
        }
    }
}
