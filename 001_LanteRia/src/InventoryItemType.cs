/// <summary>
/// Which inventory bucket a pickup goes to; Inventory keeps each in its own collection.
/// </summary>
public enum InventoryItemType
{
    Scrap,
    RareScrap,
    Egg,
    Tooth,
    Special,
    /// <summary>
    /// The plain scrap under the name its pickups and inventory grids use.
    /// </summary>
    None = Scrap
}
