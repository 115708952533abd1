/*
 * Scrolls the texture offset of every renderer material by uvAnimationRate per second.
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour
{
    public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
    public string textureName = "_MainTex";

    Vector2 uvOffset = Vector2.zero;

    void LateUpdate()
    {
        // The offset keeps growing while the renderer is disabled, so scrolling resumes at the
        // time-based position.
        uvOffset += (uvAnimationRate * Time.deltaTime);
        if (GetComponent<Renderer>().enabled)
        {
            foreach (Material m in GetComponent<Renderer>().materials)
            {
                m.SetTextureOffset(textureName, uvOffset);
            }
        }
    }

}
