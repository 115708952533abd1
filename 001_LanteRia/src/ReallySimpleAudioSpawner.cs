/*
 * Spawns audio sources from a SpawnPool on the same GameObject: one coroutine spawns the clip
 * prefab forever at spawnInterval with a random pitch, and an optional second coroutine runs once
 * and spawns the music prefab three times.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;

public class ReallySimpleAudioSpawner : MonoBehaviour
{
    public AudioSource prefab;
    public AudioSource musicPrefab;
    public float spawnInterval = 2.0f;
    
    SpawnPool pool;
    
    void Start()
    {
        // A SpawnPool component on this GameObject is required, since both coroutines use it.
        this.pool = this.GetComponent<SpawnPool>();
        this.StartCoroutine(this.Spawner());
        if (this.musicPrefab != null)
        {
            this.StartCoroutine(this.MusicSpawner());
        }
    }
    
    IEnumerator MusicSpawner()
    {
        // The first music instance is despawned through the pool; the next two are only stopped on
        // their AudioSource.
        var music = this.pool.Spawn(this.musicPrefab);
        yield return new WaitForSeconds(2.0f);
        this.pool.Despawn(music.transform);

        yield return new WaitForSeconds(1.0f);        
        music = this.pool.Spawn(this.musicPrefab);
        yield return new WaitForSeconds(2.0f);
        music.Stop();

        yield return new WaitForSeconds(1.0f);        
        music = this.pool.Spawn(this.musicPrefab);
        yield return new WaitForSeconds(2.0f);
        music.Stop();        
    }

    IEnumerator Spawner()
    {
        while (true)
        {
            var clip = this.pool.Spawn(this.prefab, this.transform.position, this.transform.rotation);
            // Random.Range on floats gives a pitch from 0.7 to 1.4 inclusive.
            clip.pitch = Random.Range( 0.7f, 1.4f );
            yield return new WaitForSeconds(this.spawnInterval);
        }
    }
}
