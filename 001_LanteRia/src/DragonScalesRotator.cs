/*
 * Gives each listed scale transform an endless back-and-forth sway and gives each listed animator
 * a randomized playback speed when the object starts. Each sway is a DOTween sequence that is
 * tagged with this component, so Stop can end all of them with one call. The two serializable
 * nested classes hold the per-scale and per-animator settings edited in the inspector.
 */
using UnityEngine;
using DG.Tweening;

public class DragonScalesRotator : MonoBehaviour {

    [SerializeField]
    ScaleRotation[] scaleRotations;
    [SerializeField]
    AnimatorSpeedRandomizor[] animRandomizers;
    [SerializeField]
    Ease rotEase;

    Sequence rotSequence;

	void Start () {

        //Shifting rotation
        foreach (ScaleRotation sr in scaleRotations)
        {
            // Starts each scale at a random angle within its own min to max range, so the scales
            // do not sway in step.
            sr.scaleTrans.eulerAngles = Vector3.forward * Random.Range(sr.minRotAngle, sr.maxRotAngle);
                      
            
            // The field keeps only the last sequence built; each sequence carries this component
            // as its id so Stop kills every scale's sway.
            rotSequence = DOTween.Sequence()
                                .SetId(this)
                                .SetLoops(-1, LoopType.Yoyo)
                                .SetEase(rotEase)
                                .SetDelay(sr.startDelay);
            // The sequence rotates to maxRotAngle, then back to minRotAngle. With infinite Yoyo
            // loops it then plays backward and forward forever after its startDelay.
            rotSequence.Append(sr.scaleTrans.DORotate(Vector3.forward * sr.maxRotAngle, 
                                                     sr.rotTime + Random.Range(sr.rotTimeRandomness, sr.rotTimeRandomness)));
            rotSequence.Append(sr.scaleTrans.DORotate(Vector3.forward * sr.minRotAngle,
                                                     sr.rotTime + Random.Range(sr.rotTimeRandomness, sr.rotTimeRandomness)));

        }

        //Randomize animator spinning speed
        foreach(AnimatorSpeedRandomizor asr in animRandomizers)
        {
            // Each read of randomSpeed rolls a new value. With speedRandomness 0.2, the speed
            // lands between 0.8 and 1.2.
            asr.animator.speed = 1 + asr.randomSpeed;
        }

    }

    public void Stop()
    {
        // Kills tweens by id, which matches the SetId(this) given to every sway sequence.
        DOTween.Kill(this);
    }
    #region Custom Structures
    [System.Serializable]
    public class ScaleRotation
    {
        public Transform scaleTrans;
        public float startDelay;
        public float minRotAngle = -10;
        public float maxRotAngle = 10;
        public float rotTime = 3;
        public float rotTimeRandomness = 1;
    }

    [System.Serializable]
    public class AnimatorSpeedRandomizor
    {
        public Animator animator;
        public float speedRandomness;
        /// <summary>
        /// A new random value is drawn on every get, so reading it twice gives different results.
        /// </summary>
        public float randomSpeed
        {
            get { return Random.Range(-speedRandomness, speedRandomness); }
        }

    }

    #endregion


}
