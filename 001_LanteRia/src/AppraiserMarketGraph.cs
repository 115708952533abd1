using UnityEngine;
using DG.Tweening;

/// <summary>
/// The appraiser screen's graph of an item's value over the last days: one point per day, oldest
/// on the left and today on the right, spaced over graphWidth and raised between 0 (the lowest
/// value shown) and graphHeight (the highest). The screen sets graphShowing with the graph's
/// active state.
/// </summary>
public class AppraiserMarketGraph : MonoBehaviour {
    [Header("Graph Settings")]
    [SerializeField] private float graphWidth = 4f;
    [SerializeField] private float graphHeight = 1.5f;
    [SerializeField] private float pointMoveTime = 0.25f;
    [SerializeField] private Ease pointMoveEase = Ease.OutSine;

    [Header("Assign Refs")]
    [SerializeField] private Transform[] points;

    public bool graphShowing { get; set; }

    private Tween[] pointTweens;

    /// <summary>
    /// Moves each point to its day's value, from wherever the last graph left it. A flat history
    /// sits in the middle of the graph.
    /// </summary>
    public void DisplayGraph(MarketData marketData) {
        KillTweens();

        int numDays = points.Length;
        int[] values = new int[numDays];
        int min = int.MaxValue;
        int max = int.MinValue;
        for (int i = 0; i < numDays; i++) {
            values[i] = LanteRia.Singleton<ScrapStockMarket>.instance.GetValueDaysAgo(marketData, numDays - 1 - i);
            min = Mathf.Min(min, values[i]);
            max = Mathf.Max(max, values[i]);
        }

        pointTweens = new Tween[numDays];
        for (int i = 0; i < numDays; i++) {
            float t = max > min ? (values[i] - min) / (float)(max - min) : 0.5f;

            Vector3 pos = points[i].localPosition;
            pos.x = numDays > 1 ? graphWidth * i / (numDays - 1) : 0f;
            points[i].localPosition = pos;
            pointTweens[i] = points[i].DOLocalMoveY(t * graphHeight, pointMoveTime).SetEase(pointMoveEase);
        }
    }

    /// <summary>
    /// Drops every point to the bottom at once, so the next graph rises from there.
    /// </summary>
    public void ResetGraph() {
        KillTweens();

        foreach (Transform point in points) {
            Vector3 pos = point.localPosition;
            pos.y = 0f;
            point.localPosition = pos;
        }
    }

    private void KillTweens() {
        if (pointTweens == null) {
            return;
        }
        foreach (Tween tween in pointTweens) {
            if (tween != null && tween.IsPlaying()) {
                tween.Kill();
            }
        }
        pointTweens = null;
    }
}
