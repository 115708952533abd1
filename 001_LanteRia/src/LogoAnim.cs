/*
 * Drives a logo's Animator through one bool parameter, falling back to this object's own Animator
 * when none is assigned in the inspector.
 */
using UnityEngine;

public class LogoAnim : MonoBehaviour
{
    private const string ANIM_ON = "AnimOn";

    [SerializeField]
    private Animator animator;

    void Awake()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
    }

    public void ToggleAnim(bool on = true)
    {
        animator.SetBool(ANIM_ON, on);
    }
}
