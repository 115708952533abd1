/*
 * Hides this object through NGUI and despawns its transform into the pool named after the current
 * level.
 */
using UnityEngine;
using DG.Tweening;
using LanteRia.Tweening;
using PathologicalGames;
using LanteRia;

public class UiPowerUp : MonoBehaviour
{
    public void TweenCallback()
    {
        NGUITools.SetActive(gameObject, false);
        PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform);
    }
}
