using UnityEngine;

/// <summary>
/// dragon is the egg's type string: the key of its EggData, of the saved egg counts and of its Ink
/// stitch ("EGG_" + the upper-cased dragon).
/// </summary>
public class AppraiserEgg : AppraiserShelfItem {
    [Header("Egg Settings")]
    public string dragon;
    public EggData eggData { get; set; }
}
