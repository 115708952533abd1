/*
 * Shelf item subtype that also carries a scrapData value.
 */
using UnityEngine;
using DG.Tweening;

public class AppraiserScrap : AppraiserShelfItem {
    public ScrapData scrapData { get; set; }
}
