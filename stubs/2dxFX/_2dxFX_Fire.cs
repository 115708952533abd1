// Stand-in for the 2DxFX Fire sprite effect: keeps the effect's alpha; draws nothing.
using UnityEngine;

public class _2dxFX_Fire : MonoBehaviour
{
    public float _Alpha = 1f;
}
