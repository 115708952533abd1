/*
 * Holds inspector references for a dragon base, namely body, stage data, custom chunk components
 * and base pieces, with no behaviour.
 */
using UnityEngine;
using FuseSDK;
using PathologicalGames;
using ChatAppConstants;
using LanteRia;

public class jBaseDragon : MonoBehaviour
{
	public GameObject Body;	

	public TextAsset StageData = null;

	public ChunkCustomBase[] ChunkCustomComponets = null;

	
	public GameObject[] BasePieces;

	jSpawnMangager m_pSM;
}
