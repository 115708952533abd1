/*
 * Scrolls layered, tiled background sprites with this object's horizontal movement, and picks
 * ground sprites for each new track segment by phase. StartTiledBG must run first: it parents the
 * object and seeds lastPos, after which Update hands each frame's x change to every layer. Each
 * layer keeps its tiles ordered left to right, destroying the leftmost once it passes offScreenX
 * and appending a tile after the rightmost once that one passes newSpawnX. NextPhase queues one
 * transition tile per layer and a two-segment ground transition that SetGroundSprite plays out
 * before the ground phase advances.
 */
using System;
using System.Collections.Generic;
using LanteRia;
using UnityEngine;

public class TiledBG : Singleton<TiledBG>
{
    [Header("Tiled BG")]
    [SerializeField]
    GameObject tilePrefab;
    [SerializeField]
    Vector3 tileSpawnPos;
    [SerializeField]
    int initialTileNum = 3;
    [SerializeField]
    float zPos = 450f;
    [SerializeField]
    float newSpawnX = 245f;
    [SerializeField]
    float offScreenX = -345f;
    [SerializeField]
    TiledBGLayer[] layers;

    [Header("Ground")]
    [SerializeField]
    Sprite[] groundSprites;
    [SerializeField]
    Sprite[] transGroundSprites;
    [SerializeField]
    Sprite[] transGroundSpritesB;
    [SerializeField]
    float groundSpriteScale = 0.85f;

    public float groundOffsetY = 0f;

    bool running;
    float currentManualSpeed;
    Vector3 lastPos;
    Vector3 posDiff;

    int groundPhase;
    bool queueFloorTransition;
    int nextSegmentCount;

    bool doingGroundTrans;

    /// <summary>
    /// Each layer gets its initial tiles here; a layer needs at least one entry in sprites or its
    /// Init fails on sprites[0].
    /// </summary>
    void Start()
    {
        foreach(TiledBGLayer layer in layers)
        {
            layer.Init(this);
        }
    }

    void Update()
    {
        if (!running)
            return;

        // Only the x of this difference is used, so vertical or depth movement never scrolls the
        // layers.
        posDiff = transform.position - lastPos;

        foreach(TiledBGLayer layer in layers)
        {
            layer.Update(posDiff.x);
        }
        lastPos = transform.position;
    }

    public void StartTiledBG()
    {
        transform.SetParent(jBGManager.m_instance.runBG.transform.parent, false);
        transform.localPosition = Vector3.forward * zPos;
        // Seeding lastPos with the new position makes the first Update see zero movement instead
        // of the jump caused by reparenting.
        posDiff = lastPos = transform.position;
        running = true;
    }

    public void NextPhase(bool fromNextSegment = false)
    {
        // We aren't doing next phase for every part of the bounce track
        if (fromNextSegment)
        {
            // Only the third call from a segment is skipped: calls one and two proceed, and the
            // count keeps rising past 3, so the fourth and later proceed too.
            nextSegmentCount++;
            if (nextSegmentCount == 3)
                return;
        }

        foreach (TiledBGLayer layer in layers)
        {
            layer.NextPhase();
        }

        // A ground transition is queued only while a later ground sprite exists; with three ground
        // sprites, phases 0 and 1 can advance and phase 2 is final.
        if (groundPhase < (groundSprites.Length - 1))
        {
            queueFloorTransition = true;
        }
    }

    /// <summary>
    /// Called per new segment; the y offset is added to each piece's current local position, not
    /// set, so calling twice on one segment doubles it.
    /// </summary>
    public void SetGroundSprite(jBuilderSegement segment)
    {
        foreach (var groundPiece in segment.groundSprites)
        {
            groundPiece.transform.localPosition += (Vector3.up * groundOffsetY);

            groundPiece.transform.localScale = Vector3.one * groundSpriteScale;
        }
        

        // A ground change spans two segments: at phase 0 the next segment gets
        // transGroundSprites[0] and is flagged, the one after gets transGroundSpritesB[0] and
        // groundPhase becomes 1, and later segments use groundSprites[1].
        if (queueFloorTransition)
        {
            queueFloorTransition = false;
            // Without a transition sprite for this phase the request is still consumed, and this
            // segment's pieces keep whatever sprite they already have.
            if (groundPhase < transGroundSprites.Length)
            {
                foreach (var groundPiece in segment.groundSprites)
                {
                    groundPiece.sprite = transGroundSprites[groundPhase];
                }
                segment.earthNightTransPiece = true;
                doingGroundTrans = true;
            }
        }
        else if (doingGroundTrans)
        {
            foreach (var groundPiece in segment.groundSprites)
            {
                groundPiece.sprite = transGroundSpritesB[groundPhase];
            }

            doingGroundTrans = false;
            groundPhase++;
        }
        else
        {
            foreach (var groundPiece in segment.groundSprites)
            {
                groundPiece.sprite = groundSprites[groundPhase];
            }
        }
    }

    /// <summary>
    /// Serializable so each layer is configured in the inspector inside the TiledBG's layers array.
    /// </summary>
    [System.Serializable]
    public class TiledBGLayer
    {
        [Header("Layer Settings")]
        [SerializeField]
        bool ignorePhases;

        [SerializeField]
        Transform root;
        /// <summary>
        /// World-unit gap between a tile's right bounds edge and the next tile.
        /// </summary>
        [SerializeField]
        float tileBuffer = 0.5f;

        [Header("Sprites")]
        [SerializeField]
        Sprite[] sprites;
        [SerializeField]
        Sprite[] transSprites;
        [SerializeField]
        int sortingOrder;


        [Header("Scrolling")]
        [SerializeField]
        float zPos;
        /// <summary>
        /// Parallax multiplier on the movement; 0.5 makes tiles move half as far as the camera.
        /// </summary>
        [SerializeField]
        float scrollFactorX;

        // Runtime
        TiledBG tiledBG;
        ScrollMode scrollMode;
        int currentPhase;
        bool layerActive;
        bool queueTransition;

        float movementX;

        List<SpriteRenderer> spawnedTiles;

        /// <summary>
        /// Tiles are laid left to right: the first at tileSpawnPos plus the layer's z in root's
        /// local space, each later one at the previous tile's right edge plus tileBuffer, keeping
        /// the first tile's y and z.
        /// </summary>
        public void Init(TiledBG owner)
        {
            tiledBG = owner;
            layerActive = true;
            currentPhase = 0;
            scrollMode = ScrollMode.FollowCam;
            spawnedTiles = new List<SpriteRenderer>();

            // spawn initial tiles
            for(int i = 0; i < tiledBG.initialTileNum; i++)
            {
                var tile = MonoBehaviour.Instantiate(tiledBG.tilePrefab, root) as GameObject;
                var sprite = tile.GetComponent<SpriteRenderer>();
                sprite.sprite = sprites[currentPhase];
                sprite.sortingOrder = sortingOrder;

                if(i == 0)
                {
                    tile.transform.localPosition = tiledBG.tileSpawnPos + Vector3.forward * zPos;
                }
                else
                {
                    Vector3 pos = spawnedTiles[0].transform.position;
                    pos.x = spawnedTiles[i-1].bounds.max.x + tileBuffer;
                    tile.transform.position = pos;
                }

                spawnedTiles.Add(sprite);
            }
        }

        public void Update(float camDiff)
        {
            if (jCharInterface.instance == null)
                return;

            if (spawnedTiles == null || spawnedTiles.Count == 0)
                return;

            // Only the leftmost tile is checked, so at most one tile is destroyed per frame.
            if (spawnedTiles[0].transform.localPosition.x < tiledBG.offScreenX)
            {
                MonoBehaviour.Destroy(spawnedTiles[0].transform.gameObject);
                spawnedTiles.RemoveAt(0);
            }

            // For example, with the camera moving 10 units and scrollFactorX 0.3, every tile
            // shifts 3 units left.
            movementX = scrollMode == ScrollMode.ManualSpeed ? tiledBG.currentManualSpeed * Time.deltaTime : camDiff;
            movementX *= scrollFactorX;

            for(int i = spawnedTiles.Count - 1; i >= 0; i--)
            {
                spawnedTiles[i].transform.Translate(Vector3.left * movementX);
            }

            // An inactive layer stops spawning, so its tiles drift off and are destroyed until the
            // list empties and Update returns early.
            if (layerActive)
            {
                if (spawnedTiles[spawnedTiles.Count - 1].transform.localPosition.x < tiledBG.newSpawnX)
                {
                    SpawnNewTile();
                }
            }
        }

        /// <summary>
        /// The new tile sits after the rightmost tile's right edge plus tileBuffer, matching its y
        /// and z.
        /// </summary>
        void SpawnNewTile()
        {
            var tile = MonoBehaviour.Instantiate(tiledBG.tilePrefab, root) as GameObject;
            Vector3 pos = spawnedTiles[spawnedTiles.Count - 1].transform.position;
            pos.x = spawnedTiles[spawnedTiles.Count - 1].bounds.max.x + tileBuffer;
            tile.transform.position = pos;

            SpriteRenderer sr = tile.GetComponent<SpriteRenderer>();

            // If we are queued to change sprite
            if (queueTransition && currentPhase < transSprites.Length)
            {
                sr.sprite = transSprites[currentPhase];
                queueTransition = false;
                currentPhase++;

                if(currentPhase >= sprites.Length)
                {
                    layerActive = false;
                }
            }
            else if(currentPhase < sprites.Length)
            {
                sr.sprite = sprites[currentPhase];
            }
            sr.sortingOrder = sortingOrder;
            spawnedTiles.Add(sr);
        }

        public void NextPhase()
        {
            // Several calls before the next spawn still queue only one transition.
            if (layerActive && !ignorePhases)
                queueTransition = true;
        }

        public enum ScrollMode { FollowCam, ManualSpeed }
    }
}
