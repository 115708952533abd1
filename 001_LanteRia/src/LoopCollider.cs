/*
 * Trigger volume that switches the player into loop sorting modes and can enable a separate
 * collider while the player passes through a loop. The static inALoopCollider flag is shared by
 * every instance: enter and stay set it, and exit clears it. Exit work is delayed 0.1 seconds so
 * that an overlapping loop collider can set the flag again before sorting is reset or
 * deactivateCollider is triggered. colliderSwitchActive controls whether the extra collider is
 * used.
 */
using System;
using UnityEngine;

public class LoopCollider : MonoBehaviour
{
    public static bool inALoopCollider;

    public GameObject MySkinnedCollider;

    [SerializeField]
    private bool triggerItOnExit;

    [SerializeField]
    private LoopCollider.SortingType sortingType;

    [SerializeField]
    private jDeactivateCollider deactivateCollider;

    private bool _colliderSwitchActive;

    /// <summary>
    /// Turning it on while the player is already inside this collider's bounds enables
    /// MySkinnedCollider at once, since no enter event would follow; turning it off does not
    /// disable that collider.
    /// </summary>
    public bool colliderSwitchActive
    {
        get
        {
            return this._colliderSwitchActive;
        }
        set
        {
            this._colliderSwitchActive = value;
            if (value)
            {
                if (base.GetComponent<Collider>().bounds.Contains(jCharInterface.instance._transform.position))
                {
                    this.DoColliderSwitch();
                }
            }
        }
    }

    private void Awake()
    {
        LoopCollider.inALoopCollider = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only colliders whose parent is tagged Player count, so other must have a parent.
        if (other.transform.parent.CompareTag("Player"))
        {
            this.DoColliderSwitch();
            bool m_bOnGround = jCharInterface.instance.movement.m_bOnGround;
            // FollowDragonZ applies on the ground too, passing 0.2 when grounded and 0 in the air.
            // InFront and Behind apply only when airborne, outside any other loop collider, and
            // before deactivateCollider has triggered.
            if (this.sortingType != SortingType.FollowDragonZ)
            {
                if (!LoopCollider.inALoopCollider)
                {
                    if (this.sortingType == SortingType.Behind)
                    {
                        if (!m_bOnGround && !this.deactivateCollider.alreadyTriggered)
                        {
                            jCharInterface.instance.movement.EnterLoopBack(0f);
                            jCharInterface.instance.movement.loopSortMode = jBaseMovement.LoopSortMode.BehindLoopZ;
                        }
                    }
                    else if (this.sortingType == SortingType.InFront && !m_bOnGround && !this.deactivateCollider.alreadyTriggered)
                    {
                        jCharInterface.instance.movement.EnterLoopFront();
                        jCharInterface.instance.movement.loopSortMode = jBaseMovement.LoopSortMode.None;
                    }
                }
            }
            else if (!this.deactivateCollider.alreadyTriggered)
            {
                jCharInterface.instance.movement.EnterLoopBack((!m_bOnGround) ? 0f : 0.2f);
                jCharInterface.instance.movement.loopSortMode = jBaseMovement.LoopSortMode.FollowDragonZEvenInAir;
            }
            LoopCollider.inALoopCollider = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.transform.parent.CompareTag("Player"))
        {
            if (this.colliderSwitchActive && this.MySkinnedCollider)
            {
                this.MySkinnedCollider.SetActive(false);
            }
            // Exit sorting is scheduled only when airborne. Invoke looks these methods up by name,
            // so renaming them breaks it.
            if (!jCharInterface.instance.movement.m_bOnGround)
            {
                base.Invoke("DoExitColliderSorting", 0.1f);
                if (this.triggerItOnExit)
                {
                    base.Invoke("DoExitTriggerIt", 0.1f);
                }
            }
            LoopCollider.inALoopCollider = false;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.transform.parent.CompareTag("Player"))
        {
            // Keeps the shared flag true while the player stays in any loop collider, which
            // overrides a neighbouring collider's exit.
            LoopCollider.inALoopCollider = true;
        }
    }

    private void DoColliderSwitch()
    {
        if (this._colliderSwitchActive && this.MySkinnedCollider != null)
        {
            this.MySkinnedCollider.SetActive(true);
        }
    }

    private void DoExitColliderSorting()
    {
        if (!LoopCollider.inALoopCollider)
        {
            jCharInterface.instance.movement.ReturnToDefaultSorting(0f);
        }
    }

    private void DoExitTriggerIt()
    {
        if (!LoopCollider.inALoopCollider && this.deactivateCollider != null)
        {
            this.deactivateCollider.TriggerIt(true);
        }
    }

    private enum SortingType
    {
        FollowDragonZ,

        InFront,

        Behind
    }
}
