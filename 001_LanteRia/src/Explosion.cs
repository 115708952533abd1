/*
 * Pooled explosion effect that stays invisible until the pool spawns it, then shows its sprite,
 * plays the animation and sound, hides again when the clip ends, and despawns itself five seconds
 * later.
 */
using UnityEngine;
using PathologicalGames;

public class Explosion : MonoBehaviour
{
    [SerializeField]
    private AudioClip explosionSFX;

    tk2dSpriteAnimator anim;
    AudioSource _audioSource;

    // Use this for initialization
    void Awake()
    {
        anim = this.GetComponent<tk2dSpriteAnimator>();
        // Clearing the color keeps the sprite hidden until Explode runs.
        anim.Sprite.color = Color.clear;

        _audioSource = GetComponent<AudioSource>();
    }

    void OnSpawned()
    {
        Explode();
    }

    void Explode()
    {
        anim.Sprite.color = Color.white;
        anim.Play("Explosion");

        anim.AnimationCompleted = (sprite, clip) =>
        {
            anim.Sprite.color = Color.clear;
        };

        _audioSource.PlayOneShot(explosionSFX, 0.75f);

        PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(this.transform, 5f);
    }
}
