/*
 * Widens every active tiled cloud sprite as the main camera moves ahead of this object. The width
 * is 4096 plus twice the camera's x distance, so a distance of 100 gives 4296. Without a main
 * camera at Start, nothing changes.
 */
using UnityEngine;

public class InfClouds : MonoBehaviour {

    public tk2dTiledSprite[] Clouds;
    private Transform tfCam;
    void Start() {

        if (Camera.main != null) {
            tfCam = Camera.main.transform;
        }
    }

    void Update() {
        if (tfCam != null) {
            for (int i = 0; i < Clouds.Length; i++) {
                if (!Clouds[i].gameObject.activeInHierarchy) {
                    continue;
                }
                float size = 4096 + ((tfCam.position.x - transform.position.x) * 2);
                Clouds[i].dimensions = new Vector2(size, Clouds[i].dimensions.y);
            }
        }
    }
}
