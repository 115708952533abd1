public enum InventoryItemType
{
    Scrap,
    RareScrap,
    Egg,
    Tooth,
    Special,
    None = Scrap // the plain scrap under the name its pickups and inventory grids use
}
