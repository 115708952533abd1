// Stand-in for NGUI's example inventory item instance: a template with a rolled quality (12 steps) and level.
using System;

[Serializable]
public class InvGameItem
{
    public enum Quality { Ruined, Poor, Worn, Plain, Sturdy, Fine, Good, Superior, Excellent, Masterwork, Epic, Legendary }

    public Quality quality = Quality.Plain;
    public int itemLevel = 1;
    public InvBaseItem baseItem;

    public InvGameItem(int id, InvBaseItem bi)
    {
        baseItem = bi;
    }
}
