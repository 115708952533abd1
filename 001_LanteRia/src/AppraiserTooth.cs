/*
 * Shelf item extended with an inspector-set tooth type and tooth data.
 */
using UnityEngine;

public class AppraiserTooth : AppraiserShelfItem
{
    [Header("Tooth Settings")]    
    public jPowerUpManager.DragonToothType toothType;
    public ToothData toothData { get; set; }
}
