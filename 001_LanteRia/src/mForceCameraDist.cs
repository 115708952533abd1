/*
 * Acts as a hidden marker. On spawn, it forces the main camera's zoom by passing the fixed
 * arguments of the chosen CameraMode to CameraManager.ForceCamZoom.
 */
using UnityEngine;

public class mForceCameraDist : MonoBehaviour {

    /// <summary>
    /// ZOOMCAM is 0, and the other modes follow as 1 to 3.
    /// </summary>
    public enum CameraDist {
        ZOOMCAM = 0,
        NORMALCAM,
        WIDECAM,
        SUPERWIDECAM
    }

    public CameraDist CameraMode = CameraDist.NORMALCAM;

    void OnSpawned()
    {
        if (CameraMode == CameraDist.ZOOMCAM)
        {
            CameraManager cam = Camera.main.GetComponent<CameraManager>();
            cam.ForceCamZoom(30f,0,0);
        }

        if (CameraMode == CameraDist.NORMALCAM)
        {
            CameraManager cam = Camera.main.GetComponent<CameraManager>();
            cam.ForceCamZoom(-10f,0,0);
        }

        if (CameraMode == CameraDist.WIDECAM)
        {
            CameraManager cam = Camera.main.GetComponent<CameraManager>();
            cam.ForceCamZoom(-60f, 0, -10);
        }

        if (CameraMode == CameraDist.SUPERWIDECAM)
        {
            CameraManager cam = Camera.main.GetComponent<CameraManager>();
            cam.ForceCamZoom(-110f, 55,0);
        }
    }


    void Awake() {
        // The renderer is switched off so the marker cannot be seen.
        GetComponent<Renderer>().enabled = false;
    }

}
