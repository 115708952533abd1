using UnityEngine;

/// <summary>
/// Fills the spine children of this object with scale prefabs chosen from the settings' patterns,
/// leaving rest gaps between sets.
/// </summary>
public class DragonScaleRandomizer : MonoBehaviour {

    [SerializeField]
    DragonScaleRandomizerSettings settings;

    [SerializeField]
    bool loop;

    void Start() {

        SpawnRandomScales();
	}

    void SpawnRandomScales()
    {
        //Delete all preexisting scales
        foreach (Transform spine in transform)
        {
            // Children are removed back to front so the indices still to visit stay valid while
            // destroying.
            if (spine.childCount > 0)
            {
                for (int i = spine.childCount - 1; i >= 0; i--)
                {
                    Destroy(spine.GetChild(i).gameObject);
                }
            }
            
        }

        //Loop through children

        int patternIndex = -1;
        int patternScaleNum = 0;
        int scaleDist = 0;
        int totalDistSinceLastSet = 0;
        int restDist = 0;

        foreach (Transform spine in transform)
        {
            // Stops scattering near the end so a set is never begun within minDistBetweenScaleSets
            // of the last spine.
            if (totalDistSinceLastSet >= transform.childCount - settings.minDistBetweenScaleSets)
                break;

            //If looping, don't scale first couple spines, or spines within dead zone
            if (loop)
            {
                // In loop mode the first spines and the dead zone are skipped, but the counter
                // still advances so later spine indices stay aligned.
                if  (totalDistSinceLastSet <= settings.minDistBetweenScaleSets ||
                    (totalDistSinceLastSet >= settings.deadZoneStart && totalDistSinceLastSet <= settings.deadZoneEnd))
                {
                    totalDistSinceLastSet++;
                    continue;
                }
            }

            //if we're beyond a pattern, let's decide if we should scale here
            if (patternIndex == -1 && restDist == 0)
            {
                float rand = Random.value;
                // Rolled once per free spine; with chanceOfScale .2 about one free spine in five
                // starts a pattern.
                if (rand <= settings.chanceOfScale)
                {
                    // Throws if patterns is empty, because Range then returns 0 and index 0 does
                    // not exist.
                    patternIndex = Random.Range(0, settings.patterns.Length);
                    patternScaleNum = 0;
                    scaleDist = 0;
                }
            }

            //Are we putting a scale down?
            if (patternIndex >= 0 && restDist == 0)
            {
                //If we haven't waited at all, scale
                if (scaleDist == 0)
                {
                    // Loop mode walks each pattern backwards, so a three-scale pattern places
                    // indices 2, 1, 0.
                    int scalePlace = loop ? settings.patterns[patternIndex].scales.Length - 1 - patternScaleNum : patternScaleNum;
                    GameObject go = Instantiate(settings.patterns[patternIndex].scales[scalePlace], spine);
                    //bump spine over in z if we're looping and at a spine before the player in the crowd
                    if (loop && totalDistSinceLastSet <= settings.loopZBumpUpToSpineNum)
                    {
                        MeshRenderer[] renderers = go.GetComponentsInChildren<MeshRenderer>();
                        foreach (MeshRenderer r in renderers)
                        {
                            // Only renderers on this sorting layer are pushed toward the camera;
                            // other layers keep their depth.
                            if (r.sortingLayerName == "Dragon FG")
                            {
                                r.transform.position += Vector3.back * settings.loopZBumpAmt;
                            }
                        }
                    }

                    patternScaleNum++;
                    //If we place down a whole pattern, prepare to decide to scale again
                    if (patternScaleNum >= settings.patterns[patternIndex].scales.Length)
                    {
                        // Once a full pattern is placed, the next minDistBetweenScaleSets spines
                        // are left empty before another roll.
                        restDist = settings.minDistBetweenScaleSets;
                        patternIndex = -1;
                        patternScaleNum = 0;
                    }
                    scaleDist++;
                }
                //If we're at a wait, continue to wait
                else if (scaleDist >= settings.gapBetweenScales)
                {
                    scaleDist = 0;
                }
                //Otherwise, increment wait dist
                else
                {
                    scaleDist++;
                }
            }
            //If we're past a whole pattern, iterate out the rest dist
            else if (restDist > 0)
            {
                restDist--;
            }

            totalDistSinceLastSet++;
        }
    }
}
