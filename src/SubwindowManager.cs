using System.Collections.Generic;
using TelnoFen.MagicCraft;

/// <summary>
/// The pages of one window by id; the current page starts at id 0.
/// </summary>
public class SubwindowManager
{
    private readonly Dictionary<int, GameSubwindow> subwindows_ = new Dictionary<int, GameSubwindow>();

    public int CurrentSubwindowId { get; private set; }

    public void Add(int id, GameSubwindow subwindow)
    {
        subwindows_[id] = subwindow;
    }

    public void ShowSubwindow(int id)
    {
        CurrentSubwindowId = id;
        ShowCurrentSubwindow();
    }

    /// <summary>
    /// Shows the current page and hides the others.
    /// </summary>
    public void ShowCurrentSubwindow()
    {
        foreach (KeyValuePair<int, GameSubwindow> pair in subwindows_)
        {
            if (pair.Key != CurrentSubwindowId)
            {
                pair.Value.Hide();
            }
        }
        subwindows_[CurrentSubwindowId].Show();
    }

    public void HideAllSubwindows()
    {
        foreach (GameSubwindow subwindow in subwindows_.Values)
        {
            subwindow.Hide();
        }
    }
}
