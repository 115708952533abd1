/*
 * Each frame copies the character's distance from the start and its time this dragon into two
 * labels.
 */
using UnityEngine;

public class jUIEditorInfo : MonoBehaviour
{
    public UILabel lblDist;
    public UILabel lblTime;

    // Update is called once per frame
    void Update()
    {
        lblDist.text = jCharInterface.instance.distFromStart.ToString();
        lblTime.text = jCharInterface.instance.timeThisDragon.ToString();
    }
}
