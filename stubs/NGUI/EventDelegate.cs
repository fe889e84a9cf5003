// Stand-in for NGUI's EventDelegate: a list entry wrapping a callback; Set replaces, Add appends, Execute runs in order.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback callback_;

    public EventDelegate(Callback callback) { callback_ = callback; }

    public void Execute() { if (callback_ != null) callback_(); }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        list.Clear();
        return Add(list, callback);
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        foreach (EventDelegate d in list)
            if (d.callback_ == callback) return d;
        EventDelegate added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        // A callback may Set the very list it runs from, so run from a snapshot.
        foreach (EventDelegate d in list.ToArray()) d.Execute();
    }
}
