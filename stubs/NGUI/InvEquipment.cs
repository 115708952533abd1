// Stand-in for NGUI's example equipment holder: one item per slot; equipping replaces what the slot held.
using UnityEngine;

public class InvEquipment : MonoBehaviour
{
    public InvGameItem[] equippedItems = new InvGameItem[System.Enum.GetValues(typeof(InvBaseItem.Slot)).Length];

    public InvGameItem Equip(InvGameItem item)
    {
        if (item == null || item.baseItem == null || item.baseItem.slot == InvBaseItem.Slot.None) return item;
        int slot = (int)item.baseItem.slot;
        InvGameItem prev = equippedItems[slot];
        equippedItems[slot] = item;
        return prev;
    }
}
