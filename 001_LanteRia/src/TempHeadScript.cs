/*
 * Holds a private Animator field and defines no behaviour of its own.
 */
using UnityEngine;

public class TempHeadScript : MonoBehaviour
{
    Animator anim;
}
