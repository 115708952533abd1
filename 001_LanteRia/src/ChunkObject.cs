/*
 * Data holder linking a chunk's body, stage data text and custom components.
 */
using UnityEngine;

public class ChunkObject : MonoBehaviour
{
    public GameObject Body;

    public TextAsset StageData;

    public ChunkCustomBase[] ChunkCustomComponets;
}
