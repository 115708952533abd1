/*
 * Makes two scale transforms hover. Each one bobs vertically and rocks about Z on sine waves whose
 * frequencies and amplitudes are randomised once in Start. The back one runs the same waves
 * delayed by backScaleOffSet seconds, so the pair moves out of step.
 */
using UnityEngine;

public class BelcalisScales : MonoBehaviour
{
    private const float backScaleOffSet = 1;

    [SerializeField] private Transform frontScale;
    [SerializeField] private Transform backScale;

    private const float hoverYFreq = 2;
    private const float hoverYAmp = 3;
    private const float hoverRotFreq = 1;
    private const float hoverRotAmp = 6;

    private const float hoverYFreqRand = 0.25f;
    private const float hoverYAmpRand = 0.25f;
    private const float hoverRotFreqRand = 0.25f;
    private const float hoverRotAmpRand = 0.25f;

    private float yFreq;
    private float yAmp;
    private float rotFreq;
    private float rotAmp;

    private Vector3 posPreHoverFront;
    private Vector3 hoverPosFront;
    private Vector3 hoverRotFront;
    
    private Vector3 posPreHoverBack;
    private Vector3 hoverPosBack;
    private Vector3 hoverRotBack;

    private float t;

    // Start is called before the first frame update
    void Start()
    {
        posPreHoverFront = frontScale.localPosition;
        posPreHoverBack = backScale.localPosition;

        // Each value gets a uniform offset of up to ±0.25 around its base; for example, yFreq
        // lands between 1.75 and 2.25.
        yFreq = hoverYFreq + Random.Range(-hoverYFreqRand, hoverYFreqRand);
        yAmp = hoverYAmp + Random.Range(-hoverYAmpRand, hoverYAmpRand);
        rotFreq = hoverRotFreq + Random.Range(-hoverRotFreqRand, hoverRotFreqRand);
        rotAmp = hoverRotAmp + Random.Range(-hoverRotAmpRand, hoverRotAmpRand);

        hoverPosFront = posPreHoverFront;
        hoverRotFront = Vector3.zero;
        hoverPosBack = posPreHoverBack;

        posPreHoverFront = frontScale.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        t += Time.deltaTime;
        // Lagging the back scale by one second makes it trail the front; t2 is negative during the
        // first second, which Sin accepts.
        float t2 = t - backScaleOffSet;

        // Y Coordinate
        frontScale.localPosition = hoverPosFront;
        // The position applied just above was computed on the previous frame, so the vertical
        // motion shows one frame behind the rotation.
        hoverPosFront.y = posPreHoverFront.y + Mathf.Sin(t * yFreq) * yAmp;

        backScale.localPosition = hoverPosBack;
        hoverPosBack.y = posPreHoverBack.y + Mathf.Sin(t2 * yFreq) * yAmp;

        // Z Rotation
        hoverRotFront.z = Mathf.Sin(t * rotFreq) * rotAmp;
        // Euler angles are in degrees, so the front scale rocks about ±6 degrees. x and y stay at
        // zero.
        frontScale.localEulerAngles = hoverRotFront;

        hoverRotBack.z = Mathf.Sin(t2 * rotFreq) * rotAmp;
        backScale.localEulerAngles = hoverRotBack;
    }
}
