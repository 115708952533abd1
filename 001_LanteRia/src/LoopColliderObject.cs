/*
 * Holds a public jDeactivateCollider reference for other components to read.
 */
using UnityEngine;

public class LoopColliderObject : MonoBehaviour
{
    public jDeactivateCollider LoopColliders;
}
