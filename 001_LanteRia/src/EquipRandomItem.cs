/*
 * On click, picks a random item from the first database in InvDatabase.list, gives it a random
 * quality and level, and equips it on the assigned equipment; it does nothing without equipment or
 * items.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Equip a random item on click.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
    public InvEquipment equipment;

    void OnClick()
    {
        if (equipment == null) return;
        List<InvBaseItem> items = InvDatabase.list[0].items;
        if (items.Count == 0) return;

        var qualities = 12;
        int index = Random.Range(0, items.Count);
        var item = items[index];
        var gi = new InvGameItem(index, item);

        gi.quality = (InvGameItem.Quality)Random.Range(0, qualities);
        gi.itemLevel = NGUITools.RandomRange(item.minItemLevel, item.maxItemLevel);

        equipment.Equip(gi);
    }
}
