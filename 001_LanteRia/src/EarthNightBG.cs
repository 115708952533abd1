/*
 * Scrolls a multi-layer night background behind the run and sets the sprites of each level
 * segment's ground as the stage moves through phases. Each frame, once started, the player's
 * horizontal rigidbody velocity goes to every ParallaxLayer. Each layer moves its tiles, drops the
 * one that has left on the left and adds one on the right. The background's height follows the
 * camera's height. NextPhase queues sprite transitions in the layers and in the ground, and
 * SetGroundSprite applies the shared static groundPhase, which also drives magma and lightning.
 * Update does nothing until StartEarthNightBG has run, and the head-sequence methods take over
 * both Y movement and layer speed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EarthNightBG : LanteRia.Singleton<EarthNightBG>
{
    /// <summary>
    /// Caps both ground and layer transitions, and is also the count of segment-driven NextPhase
    /// calls on which layers are not advanced.
    /// </summary>
    private const int MAX_PHASE = 3;
    /// <summary>
    /// Layer phase at which newly spawned tiles get a topPiece child.
    /// </summary>
    private const int TOP_PIECE_PHASE = 3;

    [Header("Parallax Settings")]
    [SerializeField]
    private float zPos = 450f;
    [SerializeField] private ParallaxLayer[] layers;

    [Header("Y Movement")]
    [SerializeField]
    private float minY = -275f;
    [SerializeField]
    private float maxY = 275f;

    [Header("Ground")]
    [SerializeField]
    private Sprite[] groundSprites;
    [SerializeField]
    private Sprite[] transGroundSprites;
    [SerializeField]
    private float groundSpriteScale = 0.85f;
    /// <summary>
    /// Added to each ground sprite's local position on every SetGroundSprite call for its segment.
    /// </summary>
    public float groundOffsetY;
    /// <summary>
    /// Indexed by groundPhase; MagmaHit does nothing for phases past the end of this array.
    /// </summary>
    public float[] magmaCooldowns;

    [Header("Lightning")]
    [SerializeField]
    private int startLightningOnPhase = 2;
    [SerializeField]
    private float timeBetweenLightningMin = 3f;
    [SerializeField]
    private float timeBetweenLightningMax = 6f;
    [SerializeField]
    private float lightningTimeMin = 0.2f;
    [SerializeField]
    private float lightningTimeMax = 0.7f;
    [SerializeField]
    private Color lightningColor;
    [SerializeField]
    private GameObject lightningPrefab;
    [SerializeField]
    private AudioSource lightningAudio;
    [SerializeField]
    private AudioSource thunderAudio;
    [SerializeField]
    private Vector3 lightningLocalPos = new Vector3(0, 32, 0);

    [Header("HEAD SEQ")]
    public Vector3 headSeqFlyVel = new Vector3(-75, -50, 0);
    public float flyTime = 5f;

    [HideInInspector]
    public bool magmaActive;
    /// <summary>
    /// Seconds left before magma turns back on; counted down in Update.
    /// </summary>
    private float magmaCooldown;

    private bool started;
    /// <summary>
    /// Static, so ParallaxLayer reads it directly for auto move-off; it is reset in Start and again
    /// when the background starts.
    /// </summary>
    public static int groundPhase = 0;
    /// <summary>
    /// Set by NextPhase and consumed by the next SetGroundSprite call, so exactly one segment gets
    /// the transition sprite.
    /// </summary>
    private bool queueFloorTransition;


    private float lightningTimer;
    [HideInInspector]
    public bool doLightning;

    private Vector3 lastPos;
    /// <summary>
    /// World displacement since the previous frame; lastPos is reset at start and at the end of the
    /// head sequence, so the next difference is measured from there.
    /// </summary>
    private Vector3 posDiff;

    /// <summary>
    /// Set 800 below the starting camera height, which makes maxCamDistY 800.
    /// </summary>
    private float camFloorY;
    private float maxCamDistY;

    private int phaseFromNextSegCount;

    const float LIGHTNING_MAX_X = 80f;
    const float LIGHTNING_MAX_X_HEAD = 90f;
    const float LIGHTNING_MIN_X = -46f;
    private bool doingHeadSeq;
    /// <summary>
    /// Once a head sequence sets this, camera-driven Y easing stops; nothing in this class clears
    /// it.
    /// </summary>
    private bool doingManualYMovement;

    private void Start()
    {
        LoadingManager.instance.OnPreWorldLoaded += OnPreWorldLoaded;

        //check for play pause
        jUIControl.OnPause += OnPause;
        jUIControl.OnUnpause += OnUnPause;

        groundPhase = 0;

        // Each layer spawns its initial tiles here.
        foreach (ParallaxLayer l in layers)
        {
            l.Init();
        }
    }

    protected override void OnDestroy()
    {
        if (LoadingManager.instance != null)
        { 
            LoadingManager.instance.OnPreWorldLoaded -= OnPreWorldLoaded;
        }

        jUIControl.OnPause -= OnPause;
        jUIControl.OnUnpause -= OnUnPause;

        base.OnDestroy();
    }

    void OnPause()
    {
        lightningAudio.Pause();
        thunderAudio.Pause();
    }

    void OnUnPause()
    {
        lightningAudio.UnPause();
        thunderAudio.UnPause();
    }

    /// <summary>
    /// Kill on editor reset
    /// </summary>
    private void OnPreWorldLoaded()
    {
        
        // Destroying the object runs OnDestroy, which removes the event handlers.
        Destroy(gameObject);
    }

    private void Update()
    {
        if (!started || jCharInterface.instance == null || jCharInterface.instance._rigidbody == null)
            return;

        posDiff = transform.position - lastPos;
        lastPos = transform.position;

        foreach (ParallaxLayer l in layers)
        {
            // Velocity in units per second; the layer multiplies it by deltaTime.
            l.Update(jCharInterface.instance._rigidbody.velocity.x);
        }

        if (!doingManualYMovement)
        {
            float distPlayerY = CameraManager.instance.transform.position.y - camFloorY;
            Vector3 p = transform.localPosition;
            // Lerp clamps its factor to 0–1, so with the camera 400 below its start, 400/800 = 0.5
            // gives a Y halfway between maxY and minY, and any higher camera stays at minY.
            p.y = Mathf.Lerp(maxY, minY, distPlayerY / maxCamDistY);
            transform.localPosition = p;
        }
 
        if (magmaCooldown > 0f)
        {
            magmaCooldown -= Time.deltaTime;
            if (magmaCooldown <= 0f)
            {
                magmaActive = true;
            }
        }

        //lightning
        if (doLightning && !jCharInterface.instance.movement.inPocketSection)
        {
            lightningTimer -= Time.deltaTime;
            if (lightningTimer <= 0f)
            {
                StartCoroutine(DoLightning());
                lightningTimer = Random.Range(timeBetweenLightningMin, timeBetweenLightningMax);
            }
        }
    }
    
    public void StartEarthNightBG()
    {
        StartCoroutine(StartEarthNightBGCo());
    }
    IEnumerator StartEarthNightBGCo()
    {
        groundPhase = 0;

        // false keeps the local transform, so the z set next is relative to runBG's parent.
        transform.SetParent(jBGManager.m_instance.runBG.transform.parent, false);
        transform.localPosition = Vector3.forward * zPos;

        // Position and camera height are read one frame after reparenting.
        yield return null;

        lastPos = posDiff = transform.position;

        started = true;
        camFloorY = CameraManager.instance.transform.position.y - 800f;
        maxCamDistY = CameraManager.instance.transform.position.y - camFloorY;

    }

    /// <summary>
    /// The floor transition is queued even on the early return. With fromNextSegment, the first two
    /// calls advance the layers, the third (count equals 3) does not, and later calls advance them
    /// again.
    /// </summary>
    public void NextPhase(bool noGround = false, bool fromNextSegment = false)
    {
        if (fromNextSegment)
        {
            phaseFromNextSegCount++;
        }

        if (!noGround && groundPhase < MAX_PHASE)
        {
            queueFloorTransition = true;
        }

        //row backs call this 6 times and mess things up
        if (fromNextSegment && phaseFromNextSegCount == MAX_PHASE)
            return;

        foreach (ParallaxLayer l in layers)
        {
            l.NextPhase();
        }
    }

    /// <summary>
    /// The segment's ground sprites are offset and scaled, then given either the one queued
    /// transition sprite (for example, at groundPhase 0 they get transGroundSprites[0] and
    /// groundPhase becomes 1) or groundSprites[groundPhase].
    /// </summary>
    public void SetGroundSprite(jBuilderSegement segment)
    {
        if (segment.groundSprites.Length == 0)
            return;

        foreach (SpriteRenderer sr in segment.groundSprites)
        {
            sr.transform.localPosition += Vector3.up * groundOffsetY;
            sr.transform.localScale = Vector3.one * groundSpriteScale;
        }
       
        // Reset for every segment, so a segment without a magma collider leaves magma off.
        magmaActive = false;

        if (segment.magmaCollider)
        {
            // Magma only exists from groundPhase 1 on, and is only active if no cooldown is
            // running.
            segment.magmaCollider.enabled = groundPhase > 0;
            if (segment.magmaCollider.enabled && magmaCooldown <= 0f)
            {
                magmaActive = true;
            }
        }        

        if (queueFloorTransition)
        {
            queueFloorTransition = false;

            // With no transition sprite left for this phase, the queued flag is still consumed and
            // the segment keeps its prefab sprites.
            if (groundPhase < transGroundSprites.Length)
            {
                foreach (SpriteRenderer sr in segment.groundSprites)
                {
                    sr.sprite = transGroundSprites[groundPhase];
                }

                segment.earthNightTransPiece = true;

                // The phase-2 transition piece's first sprite is drawn 100 sorting orders higher.
                if (groundPhase == 2)
                {
                    SpriteRenderer sr = segment.groundSprites[0];
                    sr.sortingOrder += 100;
                }

                groundPhase++;
            }           
        }
        else
        {
            foreach (SpriteRenderer sr in segment.groundSprites)
            {
                sr.sprite = groundSprites[groundPhase];
            }      
        }
        
        // Checked on every segment, so lightning turned off by the head-sequence methods comes
        // back with the next segment while groundPhase is still at or past the threshold.
        if (!doLightning && groundPhase >= startLightningOnPhase)
        {
            doLightning = true;
            lightningTimer = Random.Range(timeBetweenLightningMin, timeBetweenLightningMax);
        }
    }

    /// <summary>
    /// Starts the cooldown for the current phase; Update turns magma back on when it runs out.
    /// </summary>
    public void MagmaHit()
    {
        if(groundPhase < magmaCooldowns.Length)
        {
            magmaActive = false;
            magmaCooldown = magmaCooldowns[groundPhase];
        }
    }
    
    IEnumerator DoLightning()
    {
        //start far on the right
        //first tile may not be far enough right so check second tile

        int rootTile = layers[0].currentTiles.Count - 1;
        // If the last tile of layer 0 is too far right, the one before it is tried. For example, a
        // last tile at x = 120 (above 80) falls back to the previous tile, and if that one is at
        // -60 (below -46) no strike happens.
        if (layers[0].currentTiles[rootTile].transform.localPosition.x > (doingHeadSeq ? LIGHTNING_MAX_X_HEAD : LIGHTNING_MAX_X))
        {
            rootTile--;
            if(rootTile < 0 || layers[0].currentTiles[rootTile].transform.localPosition.x < LIGHTNING_MIN_X)
            {
                yield break;
            }
        }

        // Parented to the tile, so the bolt scrolls with it.
        GameObject go = Instantiate(lightningPrefab, layers[0].currentTiles[rootTile].transform);
        go.transform.localPosition = lightningLocalPos;
        go.transform.localScale = Vector3.one;

        //flash the screen
        if (jCharInterface.instance != null)
        {
            // Only the screen flash needs a live, active player; sound still plays.
            if (jCharInterface.instance.gameObject.activeInHierarchy && jCharInterface.instance.myHP > 0)
            {

                float durationA = 0.05f;
                float durationB = 0.02f;
                float durationC = 0.15f;
                Color lightColor = lightningColor;
                jCharInterface.instance.FlashWhiteWorld(durationA, durationB, durationC, false, false, false, null, 0f, null,
                    lightColor);
            }
        }

        // Started as its own coroutine, so the sound does not delay removing the bolt.
        StartCoroutine(LightningThunder());

        // The bolt stays for a random time between lightningTimeMin and lightningTimeMax seconds,
        // measured in scaled deltaTime.
        float destroyTime = Random.Range(lightningTimeMin, lightningTimeMax);
        float t = 0f;
        while(t < destroyTime)
        {
            yield return null;
            t += Time.deltaTime;
        }

        Destroy(go);
    }

    /// <summary>
    /// Thunder starts once the lightning clip's length in seconds has passed.
    /// </summary>
    IEnumerator LightningThunder()
    {
        lightningAudio.Play();

        float t = 0;
        while(t < lightningAudio.clip.length)
        {
            yield return null;
            t += Time.deltaTime;
        }

        thunderAudio.Play();
    }
    
    /// <summary>
    /// doingHeadSeq widens the right limit for lightning placement to LIGHTNING_MAX_X_HEAD.
    /// </summary>
    public void HeadSeqFlyUp()
    {
        doingHeadSeq = true;
        StartCoroutine(HeadSeqFlySequence());
    }
    IEnumerator HeadSeqFlySequence()
    {
        foreach (ParallaxLayer l in layers)
        {
            // Only x is used. With -75, Translate(left * -75) moves tiles right at 75 units per
            // second, scaled by scrollFactorX.
            l.StartHeadSeq(headSeqFlyVel.x);
        }

        doingManualYMovement = true;
        float startY = transform.localPosition.y;
        float t = 0f;
        while(t < flyTime)
        {
            yield return null;
            t += Time.deltaTime;

            Vector3 pos = transform.localPosition;
            // The last frame can push t/flyTime past 1, but Lerp clamps, so Y ends exactly at
            // minY.
            pos.y = Mathf.Lerp(startY, minY, (t / flyTime));
            transform.localPosition = pos;
        }

        yield return null;
    }

    public void HeadSeqCrashDown()
    {
        StartCoroutine(HeadSeqCrashDownSeq());
    }
    IEnumerator HeadSeqCrashDownSeq()
    {
       
        // noGround = true advances the layers without queueing a ground transition.
        NextPhase(true);

        doLightning = false;

        doingManualYMovement = true;
        float startY = transform.localPosition.y;
        float t = 0f;
        while (t < flyTime)
        {
            yield return null;
            t += Time.deltaTime;

            Vector3 pos = transform.localPosition;
            pos.y = Mathf.Lerp(startY, maxY, (t / flyTime));
            transform.localPosition = pos;
        }
    }

    /// <summary>
    /// Layers stop flying and scrolling, and groundPhase rises by one without any transition
    /// sprite; manual Y movement stays on.
    /// </summary>
    public void EndHeadSequence()
    {
        foreach (ParallaxLayer l in layers)
        {
            l.EndHeadSeq();
        }
        lastPos = posDiff = transform.position;
        doingManualYMovement = true;
        doingHeadSeq = false;
        doLightning = false;
        groundPhase++;
    }

    /// <summary>
    /// Restores the factors saved by StopScrolling; before any StopScrolling call the saved value
    /// is 0, so calling this first halts scrolling.
    /// </summary>
    public void StartEndingRun()
    {
        foreach (ParallaxLayer l in layers)
        {
            l.ResumeScrolling();
        }
    }

    public void EndingStopScrolling()
    {
        // Detaching keeps the world position, so the background no longer follows runBG's parent.
        transform.SetParent(null, true);

        foreach (ParallaxLayer l in layers)
        {
            l.StopScrolling();
        }
    }
    

    #region ParallaxLayer

    /// <summary>
    /// One row of tiles under root that scrolls with the player, recycles tiles off the left and
    /// switches sprite sets by phase.
    /// </summary>
    [System.Serializable]
    public class ParallaxLayer
    {
        [Header("REFS")]
        [SerializeField]
        private GameObject tilePrefab;
        public Transform root;
        [SerializeField]
        private Sprite[] sprites;
        [SerializeField]
        private Sprite[] transSprites;
        [SerializeField]
        private Sprite topPiece;
        [SerializeField]
        private Vector3 firstTileLocalPos;
        [SerializeField]
        private int sortingOrder;
        /// <summary>
        /// Layers with this set never queue or take transitions and keep sprites[0].
        /// </summary>
        [SerializeField]
        private bool ignorePhases;

        [Header("AUTO MOVE-OFF")]
        [SerializeField]
        private bool autoMoveOffY;
        [SerializeField]
        private int startMoveOffOnPhase = 1;
        [SerializeField]
        private float moveOffSpeed = 1f;
        [SerializeField]
        private bool stopAt0;

        [Header("SCROLLING")]
        public float scrollFactorX = 1f;
        [SerializeField]
        private float tileBuffer = .5f;
        /// <summary>
        /// Both limits are in root-local x: a tile spawns when the last one is left of newSpawnX,
        /// and the first is destroyed once past offScreenX.
        /// </summary>
        [SerializeField]
        private float newSpawnX = 245f;
        [SerializeField]
        private float offScreenX = -345f;
          
        [Header("SET UP")]
        [SerializeField]
        private int initialTileNum = 3;

        [HideInInspector]
        public List<SpriteRenderer> currentTiles;
        [HideInInspector]
        public float currentMovementX;

        private int currentPhase;
        private bool queueTransition;
        /// <summary>
        /// Turned off once the final transition uses up the layer's sprite sets; no tiles spawn
        /// after that.
        /// </summary>
        private bool on;

        [HideInInspector]
        public bool headSeqFlying;
        [HideInInspector]
        public float headSeqFlyVel;
        private float savedScrollFactorX;

        /// <summary>
        /// Tiles after the first keep the first tile's world y and z, and are placed tileBuffer
        /// right of the previous tile's bounds (previous max x 100 puts the next tile's position at
        /// 100.5).
        /// </summary>
        public void Init()
        {
            on = true;
            currentPhase = 0;
            currentTiles = new List<SpriteRenderer>();
            //spawn the initial floor pieces
            for (int i = 0; i < initialTileNum; i++)
            {
                GameObject sp = Instantiate(tilePrefab, root);
                SpriteRenderer sr = sp.GetComponent<SpriteRenderer>();
                sr.sprite = sprites[currentPhase];
                sr.sortingOrder = sortingOrder;

                if (i == 0)
                {
                    sp.transform.localPosition = firstTileLocalPos;
                }
                else
                {
                    Vector3 pos = new Vector3(currentTiles[0].transform.position.x, currentTiles[0].transform.position.y, currentTiles[0].transform.position.z);
                    pos.x = currentTiles[i - 1].bounds.max.x + tileBuffer;
                    sp.transform.position = pos;
                }

                currentTiles.Add(sr);
            }
        }

        /// <summary>
        /// The parameter is a speed, not a displacement. For example, 200 units per second at
        /// scrollFactorX 0.5 moves tiles 100 units per second left. At most one tile is removed and
        /// one added per frame.
        /// </summary>
        public void Update(float posDiff)
        {
            if (jCharInterface.instance == null)
                return;
            if (currentTiles.Count > 0)
            {
                if (currentTiles[0].transform.localPosition.x < offScreenX)
                {
                    Destroy(currentTiles[0].transform.gameObject);
                    currentTiles.RemoveAt(0);
                }
            }

            currentMovementX = headSeqFlying ? headSeqFlyVel : posDiff;
            currentMovementX *= scrollFactorX;

            for (int i = currentTiles.Count - 1; i >= 0; i--)
            {
                currentTiles[i].transform.Translate(Vector3.left * currentMovementX * Time.deltaTime);
            }
            

            if (autoMoveOffY && groundPhase >= startMoveOffOnPhase)
            {
                //do not move if we are stopped or going backwards
                if(jCharInterface.instance._rigidbody.velocity.x > 0f || headSeqFlying)
                {
                    if (!stopAt0 || root.localPosition.y < 0f)
                    {
                        // With stopAt0 the last step can overshoot slightly below 0, and then no
                        // further steps are taken.
                        root.Translate(Vector3.down * moveOffSpeed * Time.deltaTime);
                    }
                }
                
            }

            //moves when the player moves
            if (on)
            {
                // The last tile is read without a count check, so the list must not be empty here.
                if (currentTiles[currentTiles.Count - 1].transform.localPosition.x < newSpawnX)
                {
                    SpawnNewTile();
                }
            }
        }

        private void SpawnNewTile()
        {          
            Vector3 pos = new Vector3(currentTiles[currentTiles.Count - 1].transform.position.x, currentTiles[currentTiles.Count - 1].transform.position.y, currentTiles[currentTiles.Count - 1].transform.position.z);
            pos.x = currentTiles[currentTiles.Count - 1].bounds.max.x + tileBuffer;
            GameObject sp = Instantiate(tilePrefab, root);
            SpriteRenderer newTile = sp.GetComponent<SpriteRenderer>();

            //transition
            if (queueTransition && !ignorePhases && currentPhase < transSprites.Length)
            {
                newTile.sprite = transSprites[currentPhase];
                queueTransition = false;
                currentPhase++;

                if (currentPhase >= sprites.Length)
                {
                    on = false;
                }
            }
            else if (currentPhase < sprites.Length)
            {
                newTile.sprite = sprites[currentPhase];
            }

            sp.transform.position = pos;
            newTile.sortingOrder = sortingOrder;
            currentTiles.Add(newTile);

            // Every tile spawned while the phase is 3 gets a copy of the prefab placed tileBuffer
            // above its top as a child, including the transition tile that reached phase 3.
            if (currentPhase == TOP_PIECE_PHASE && topPiece != null)
            {
                GameObject topGo = Instantiate(tilePrefab, sp.transform);
                SpriteRenderer topPieceRend = topGo.GetComponent<SpriteRenderer>();
                topPieceRend.sprite = topPiece;
                topPieceRend.sortingOrder = sortingOrder;
                Vector3 posTop = new Vector3(sp.transform.position.x, sp.transform.position.y, sp.transform.position.z);
                posTop.y = newTile.bounds.max.y + tileBuffer;
                topGo.transform.position = posTop;
            }
        }

        /// <summary>
        /// Only queues; the next spawned tile applies it, so repeated calls before a spawn count as
        /// one.
        /// </summary>
        public void NextPhase()
        {
            if (!ignorePhases && currentPhase < MAX_PHASE)
            {
                queueTransition = true;
            }
        }

        public void StartHeadSeq(float flyVel)
        {
            headSeqFlyVel = flyVel;
            headSeqFlying = true;
        }

        public void EndHeadSeq()
        {
            headSeqFlying = false;
            StopScrolling();
        }

        /// <summary>
        /// Calling this twice without a resume in between overwrites the saved factor with 0.
        /// </summary>
        public void StopScrolling()
        {
            savedScrollFactorX = scrollFactorX;
            scrollFactorX = 0f;
        }

        public void ResumeScrolling()
        {
            scrollFactorX = savedScrollFactorX;
        }
    }
    #endregion
}
