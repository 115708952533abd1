/*
 * Stores the scale prefab patterns and spacing that DragonScaleRandomizer reads: chance of
 * starting a pattern on each spine, the gap between scales, the rest after each set, and the z
 * bump and dead zone used when looping.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "EarthNight/Dragon Scale Randomizer Settings")]
public class DragonScaleRandomizerSettings : ScriptableObject
{
    [Header("Scale Patterns")]
    public ScalePattern[] patterns;

    [Header("Settings")]
    [Range(0, 1)]
    public float chanceOfScale = .2f;
    public int gapBetweenScales = 1;
    public int minDistBetweenScaleSets = 4;

    [Header("Loop Settings")]
    public int loopZBumpUpToSpineNum = 18;
    public float loopZBumpAmt = 10f;
    public int deadZoneStart;
    public int deadZoneEnd = 50;


    [System.Serializable]
    public struct ScalePattern
    {
        public GameObject[] scales;

        /// <summary>
        /// Builds the count followed by each prefab name; two scales named A and B give "2:  A  B
        /// ".
        /// </summary>
        public override string ToString()
        {
            string ret = scales.Length + ":  ";
            foreach (GameObject go in scales)
            {
                ret += go.name + "  ";
            }
            return ret;
        }
    }

}
