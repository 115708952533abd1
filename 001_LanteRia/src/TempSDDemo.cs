/*
 * Five seconds after starting, makes the character jump off and switches the camera to its skydive
 * state, only once.
 */
using UnityEngine;
using System.Collections;

public class TempSDDemo : MonoBehaviour {
    public jCharacterMovement charmove;
    public CameraManager cam;
    private tk2dAnimatedSprite m_Anim;

    // Use this for initialization
    void Start () {
        StartCoroutine(RunDemo());
    }

    IEnumerator RunDemo()
    {
        yield return new WaitForSeconds(5f);
        charmove.TriggerJumpOff();
        cam.ChangeCamState(CameraState.SKYDIVE);
    }
}
