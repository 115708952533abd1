using System;
using UnityEngine;
using LanteRia;

// DESCRIPTION: This script is used when trigger types are not none, causing the gameobjects to be toggled off or on depending on the current location of the player. this helps to keep the frame
// rate up as segments that are not within eyesight of the player remain off until the player gets close. Additionally, this script has different behaviours depending on the scenario


// CLASS: jBuilderSegment - main class
public class jBuilderSegement : MonoBehaviour {
    [SerializeField]
    private MyTriggerType m_TriggerType; // enum inside the inspector
    public Transform Left; // left position
    public Transform Right; // right position
    public Transform Collision; // for accurate collisions

    public bool bLeftFacing = false; // this is used when textures are different on both sides.
    public bool bWasActive { get; set; } // was the current segement active.

    [SerializeField]
    private int pattern = 4; // *Can be hidden*
    public bool bRandomTex = true; // picks a random texture offset on start
    public int nChanceForScar = 16; // controls rarity of scar appearing

    // Enumeration to be displayed inside the widget
    public enum MyTriggerType {
        NONE,
        LOOP,
        HEAD,
        TILED
    };

    [SerializeField]
    private GameObject scale, arm, body; // the segement for scaling and original textures *Can be hidden*

    public bool bWorld_42 = false; // boolean for scar spawning, chance is one in nChanceForScar

    public float[] TexUVs; // uv textures which hold the different level patterns

    [Header("Tiled Ground")] // only for tiled trigger types
    public SpriteRenderer[] groundSprites;
    public BoxCollider magmaCollider;
    private bool activated;

    public bool earthNightTransPiece { get; set; }

    /// <summary>
    /// If Left or Right is not set in the inspector, the spine bones are used instead. Find returns
    /// null if the path is absent.
    /// </summary>
    public void Init() {
        if (Left == null) {
            Left = transform.Find("MASTER/Spine_12");
        }

        if (Right == null) {
            Right = transform.Find("MASTER/Spine_0");
        }
    }

    // DESCRIPTION: Turn on and off the segment depending on the player's location
    // OPTIONS: 
    // 1. ignore trigger types when earthNightTransPiece is true
    // 2. Set tiled trigger segement
    private void ActivateSegement(bool _bActivate) {

        // Trans pieces leave their children as they are, but the tiled ground check below still
        // runs.
        if (!earthNightTransPiece) {
            foreach (Transform child in transform)
                child.gameObject.SetActive(_bActivate);
        }

        // The tiled ground is handed over only once, on the first activation outside the level
        // editor. activated is never reset.
        if (m_TriggerType == MyTriggerType.TILED && LoadingManager.CurrentGameState != GameState.LevelEditor && _bActivate && !activated) {
            activated = true;
            LanteRia.Singleton<EarthNightBG>.instance.SetGroundSprite(this);
        }

    }

    private bool bTripped = false;

    // Use this for initialization
    public void Start() {

        // In the level editor no texture offset is picked.
        if (LoadingManager.CurrentGameState == GameState.LevelEditor) {
            return;
        }

        switch (m_TriggerType) {

            case MyTriggerType.LOOP:
            case MyTriggerType.NONE:
                // bRandomTex wins, so the scar roll only happens when it is false.
                if (bRandomTex) {
                    // The integer Range excludes its upper bound, so n is a valid index. If TexUVs
                    // is empty, n is 0 and the lookup throws.
                    int n = UnityEngine.Random.Range(0, TexUVs.Length);
                    body.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, TexUVs[n]));
                } else if (bWorld_42) {
                    // One roll in nChanceForScar gives the scar offset, e.g. 16 gives 1 in 16. A
                    // value of 0 or 1 always gives the scar.
                    int n = UnityEngine.Random.Range(0, nChanceForScar);
                    if (n == 0)
                        body.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, 0.461f));
                    else
                        body.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, TexUVs[UnityEngine.Random.Range(0, TexUVs.Length)]));
                }

                break;
        }
    }

    private void DoTrigger() {
        switch (m_TriggerType) {
            case MyTriggerType.HEAD:
                // bTripped makes the spawn stop and head sequence run once per segment, however
                // often it is entered.
                if (!bTripped) {
                    jSpawnMangager.m_instance.StopSpawns();
                    GetComponentInChildren<DragonHeadSequence>().StartHeadSequence(false);
                    bTripped = true;
                }
                break;
        }
    }

    // DESCRIPTION: activates the segment and fires its trigger when something enters it.
    private void OnTriggerEnter() {
        // Children are switched on before DoTrigger, because GetComponentInChildren skips inactive
        // objects by default.
        ActivateSegement(true);
        DoTrigger();
    }

    // DESCRIPTION: deactivates the segment when something leaves it.
    private void OnTriggerExit() {
        // Any collider leaving switches the children off, even if another collider is still
        // inside.
        ActivateSegement(false);
    }
}
