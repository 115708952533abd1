/*
 * When any collider enters its trigger, switches the main camera's CameraManager to a pocket view
 * centred CenterXOffset to the right of this object, or back to running if ActivateCam is off.
 */
using UnityEngine;

public class PocketCam : MonoBehaviour {
	CameraManager m_pCamScript;
	
	public float CenterXOffset	= 100;
	public float PocketZoom		= -110;
	public bool ActivateCam		= true;
	public float PocketRange		= 200;
	
	void Start() {
		m_pCamScript = Camera.main.GetComponent<CameraManager>();
	}
	
	void OnTriggerEnter( Collider collision ) {
		if(ActivateCam) {
			m_pCamScript.ChangeCamState(CameraState.POCKET);
			m_pCamScript.SetupPocketCam(transform.position.x + CenterXOffset, PocketZoom, PocketRange);
		}
		else {
			m_pCamScript.ChangeCamState(CameraState.RUNNING);
		}
	}
}
