using UnityEngine;
using DG.Tweening;

public class AppraiserMarketGraph : MonoBehaviour {
    [Header("Graph Settings")]
    [SerializeField] private float graphWidth = 4f;
    [SerializeField] private float graphHeight = 1.5f;
    [SerializeField] private float pointMoveTime = 0.25f;
    [SerializeField] private Ease pointMoveEase = Ease.OutSine;

    [Header("Assign Refs")]
    [SerializeField] private Transform[] points;

    public bool graphShowing { get; set; } // set by the screen with the graph's active state

    private Tween[] pointTweens;

    /// <summary>
    /// The leftmost point is the oldest day (numDays - 1 days ago) and the rightmost is today.
    /// Heights are scaled between the lowest and highest value shown, not from zero.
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
            // A flat market would divide by zero, so it sits at half height. Example: values 100,
            // 150, 200 give t of 0, 0.5 and 1.
            float t = max > min ? (values[i] - min) / (float)(max - min) : 0.5f;

            Vector3 pos = points[i].localPosition;
            // With one point there is no spacing to divide, so it goes at x 0. Five points over a
            // width of 4 are 1 apart.
            pos.x = numDays > 1 ? graphWidth * i / (numDays - 1) : 0f;
            points[i].localPosition = pos;
            // Only y is tweened. x is snapped at once, so changing the point count re-spaces the
            // points without animating them.
            pointTweens[i] = points[i].DOLocalMoveY(t * graphHeight, pointMoveTime).SetEase(pointMoveEase);
        }
    }

    public void ResetGraph() {
        KillTweens();

        foreach (Transform point in points) {
            Vector3 pos = point.localPosition;
            pos.y = 0f;
            point.localPosition = pos;
        }
    }

    /// <summary>
    /// Only tweens still playing are killed. The array is then dropped, so a second call returns
    /// straight away.
    /// </summary>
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
