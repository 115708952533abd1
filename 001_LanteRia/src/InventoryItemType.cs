/// <summary>
/// Which inventory bucket a pickup goes to. Inventory files Scrap and RareScrap, Tooth, Egg and
/// Special in their own collections and puts anything else, None included, with the scraps.
/// </summary>
public enum InventoryItemType
{
    Scrap,
    RareScrap,
    Egg,
    Tooth,
    Special,
    None
}
