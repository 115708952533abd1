/*
 * Equips each listed item ID onto this object's InvEquipment at startup, adding that component if
 * it is missing, then removes itself so the setup runs once. Each item found gets a random quality
 * and a level within its own range, and IDs that don't resolve are logged and skipped.
 */
using UnityEngine;

/// <summary>
/// Equip the specified items on this object.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
    public int[] itemIDs;

    void Start()
    {
        if (itemIDs != null && itemIDs.Length > 0)
        {
            var inv = GetComponent<InvEquipment>();
            if (inv == null) inv = gameObject.AddComponent<InvEquipment>();

            var qualities = 12;

            for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
            {
                int id = itemIDs[i];
                var item = InvDatabase.FindByID(id);

                if (item != null)
                {
                    var gi = new InvGameItem(id, item);
                    // Random.Range with ints excludes the upper bound, so the quality index falls
                    // between 0 and 11.
                    gi.quality = (InvGameItem.Quality)UnityEngine.Random.Range(0, qualities);
                    gi.itemLevel = NGUITools.RandomRange(item.minItemLevel, item.maxItemLevel);
                    inv.Equip(gi);
                }
                else Debug.LogWarning("Can't resolve the item ID of " + id);
            }
        }
        Destroy(this);
    }
}
