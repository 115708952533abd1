/*
 * Moves a bone's local position part of the way toward a fixed end point, in step with the current
 * layer-0 animation progress of the Animator on the same object.
 */
using UnityEngine;

public class BGBoneDrag : MonoBehaviour
{
    [SerializeField] private Transform boneDragTransform;
    private Animator _animator;

    private Vector3 boneDragStartPos;
    [SerializeField] private Vector3 boneDragEndPos = new Vector3(-130, 145, 141);
    [SerializeField, Range(0, 1)] private float startBoneDragMoveTime = 0.378f;
    [SerializeField, Range(0, 1)] private float endBoneDragMoveTime = 0.567f;

    // Start is called before the first frame update
    void Start()
    {
        _animator = GetComponent<Animator>();
        boneDragStartPos = boneDragTransform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
        float currTime = stateInfo.loop ? Mathf.Repeat(stateInfo.normalizedTime, 1f) : stateInfo.normalizedTime;

        // Maps progress 0..1 onto the narrower range start..end; with the defaults, progress 0.5
        // gives 0.189 * 0.5 + 0.378 = 0.4725 of the way to the end point.
        float lerpTime = (endBoneDragMoveTime - startBoneDragMoveTime) * currTime + startBoneDragMoveTime;
        boneDragTransform.localPosition = Vector3.Lerp(boneDragStartPos, boneDragEndPos, lerpTime);
    }
}
