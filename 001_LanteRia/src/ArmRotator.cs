/*
 * Sways the object's local z rotation in a sine wave while the shared flag is on. When the flag
 * turns off, it eases back to zero once.
 */
using DG.Tweening;
using UnityEngine;

public class ArmRotator : MonoBehaviour {
    public static bool rotateArmsOn = true;

    [SerializeField] private float rotFreq = 2f;
    [SerializeField] private float rotAmp = 10f;

    float t = 0f;

    bool rotating = false;

    private void Awake() {
        // A random starting phase keeps several arms from swaying in step.
        t = Random.Range(0f, 100f);
    }

    private void Update() {
        if (rotateArmsOn) {
            t += Time.deltaTime;

            Vector3 rot = transform.localEulerAngles;
            rot.z = -Mathf.Sin(t * rotFreq) * rotAmp;
            transform.localEulerAngles = rot;

            rotating = true;
        } else {
            if (rotating) {
                rotating = false;
                transform.DOLocalRotate(Vector3.zero, 1f);
            }
        }
    }
}
