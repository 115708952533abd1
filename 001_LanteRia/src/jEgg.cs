using UnityEngine;
using PathologicalGames;

public class jEgg : MonoBehaviour
{
    private const string SPRITE_PREFIX = "PU_Egg-";

    public int eggNum; // its HUD slot, 0 to 2
    public string eggType; // the dragon string the saved egg counts and the market use, e.g. "red-fire"

    public static string EggTypeToSpriteName(string eggType)
    {
        string[] words = (eggType ?? string.Empty).Split('-');
        for (int i = 0; i < words.Length; i++)
        {
            if (words[i].Length > 0)
            {
                words[i] = char.ToUpper(words[i][0]) + words[i].Substring(1);
            }
        }
        return SPRITE_PREFIX + string.Join("-", words);
    }

    /// <summary>
    /// Only scraps get through BlockAllButScraps, so any blocking keeps eggs from being taken.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (jCharInterface.instance.blockCollisionsType != BlockCollisionsType.None || !other.CompareTag("Player"))
        {
            return;
        }

        jCharInterface.instance.PickUpEgg(eggNum, eggType);
        PoolManager.Pools[jSpawnMangager.m_instance.GetPoolName(transform)].Despawn(transform);
    }
}
