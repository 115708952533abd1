/*
 * On Awake, sets this object's UITexture to the texArray entry indexed by the saved active
 * character.
 */
using UnityEngine;

public class TutLoad : MonoBehaviour
{
    public Texture[] texArray;
    // Use this for initialization
    void Awake()
    {

        GetComponent<UITexture>().mainTexture = texArray[LanteRia.Singleton<SavedGameManager>.instance.GetActiveCharacter()];
    }
}
