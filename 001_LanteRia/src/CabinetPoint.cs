using UnityEngine;
using System;

/// <summary>
/// Grid address of a shelf slot: cabinet, page, and x/y within the page. The struct is Serializable
/// so Unity can store it.
/// </summary>
[Serializable]
public struct CabinetPoint {
    public CabinetPoint(int cabinet, int page, int x, int y) {
        this.cabinet = cabinet;
        this.page = page;
        this.x = x;
        this.y = y;
    }

    public int cabinet;
    public int page;
    public int x;
    public int y;

    public override string ToString() {
        return $"Cab: {cabinet},  Page: {page},  x: {x},  y: {y}";
    }
}
