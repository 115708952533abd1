// Stand-in for NGUI's example item database: the enabled databases and their item templates, found by id.
using System.Collections.Generic;
using UnityEngine;

public class InvDatabase : MonoBehaviour
{
    public static readonly List<InvDatabase> list = new List<InvDatabase>();

    public List<InvBaseItem> items = new List<InvBaseItem>();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void HookReset()
    {
        HostLoop.Resetting += list.Clear;
    }

    void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }

    /// <summary>
    /// This stub matches the whole id against items in every database, while NGUI splits it into
    /// database and item ids.
    /// </summary>
    public static InvBaseItem FindByID(int id)
    {
        foreach (InvDatabase db in list)
        {
            foreach (InvBaseItem item in db.items)
            {
                if (item.id == id) return item;
            }
        }
        return null;
    }
}
