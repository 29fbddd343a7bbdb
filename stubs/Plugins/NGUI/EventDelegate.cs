// NGUI replacement: a callback kept in a list; Execute runs the list in order.
using System.Collections.Generic;

/// <summary>
/// A callback that can sit in a widget's event list (onClick, onChange, onFinished...).
/// </summary>
public class EventDelegate
{
    /// <summary>The callback type event lists hold.</summary>
    public delegate void Callback();

    Callback mCallback;

    /// <summary>Removed from its list after it has run once.</summary>
    public bool oneShot;

    public EventDelegate(Callback call) { mCallback = call; }

    /// <summary>Runs the callback; false when none is set.</summary>
    public bool Execute()
    {
        if (mCallback == null) return false;
        mCallback();
        return true;
    }

    public override bool Equals(object obj)
    {
        if (obj is EventDelegate other)
        {
            return ReferenceEquals(this, other) || (mCallback != null && Equals(mCallback, other.mCallback));
        }
        if (obj is Callback call) return Equals(mCallback, call);
        return false;
    }

    public override int GetHashCode() { return mCallback != null ? mCallback.GetHashCode() : 0; }

    /// <summary>
    /// Runs every delegate of the list in order; one-shot delegates leave the list after running.
    /// A callback may change the list while it runs.
    /// </summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; )
        {
            EventDelegate del = list[i];
            if (del != null)
            {
                del.Execute();
                if (i >= list.Count) break;
                if (list[i] != del) continue;
                if (del.oneShot)
                {
                    list.RemoveAt(i);
                    continue;
                }
            }
            ++i;
        }
    }

    /// <summary>Replaces the list's contents with this one callback.</summary>
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        EventDelegate del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }

    /// <summary>Adds the callback unless the list already holds it.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    /// <summary>Adds the callback unless the list already holds it.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (EventDelegate existing in list)
        {
            if (existing != null && existing.Equals(callback)) return existing;
        }
        EventDelegate del = new EventDelegate(callback);
        del.oneShot = oneShot;
        list.Add(del);
        return del;
    }

    /// <summary>Adds the delegate unless the list already holds an equal one.</summary>
    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null || ev == null) return;
        foreach (EventDelegate existing in list)
        {
            if (existing != null && existing.Equals(ev)) return;
        }
        list.Add(ev);
    }

    /// <summary>Removes the entry holding this callback; false when none does.</summary>
    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i] != null && list[i].Equals(callback))
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    /// <summary>Removes the entry equal to this delegate; false when none is.</summary>
    public static bool Remove(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null || ev == null) return false;
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i] != null && list[i].Equals(ev))
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
}
