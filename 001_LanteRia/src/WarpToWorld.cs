using System;
using UnityEngine;

/// <summary>
/// A pocket section that returns to its start leaves world at 0.
/// </summary>
public class WarpToWorld : MonoBehaviour
{
    public event Action onWarp;

    [SerializeField]
    private int world;

    private bool warped;

    void OnEnable()
    {
        warped = false;
    }

    void OnTriggerEnter(Collider other)
    {
        if (warped || !other.CompareTag("Player"))
        {
            return;
        }
        warped = true;

        if (onWarp != null)
        {
            onWarp();
        }
        if (world > 0)
        {
            jLevelManager.m_Instance.WarpToWorld(world);
        }
    }
}
