/*
 * Keeps per-world sky cylinders and ground prefabs around the camera, and moves them forward as
 * the player advances through worlds numbered from 1. LoadWorldSky loads the current world's sky
 * textures and ground sprites and preloads the next world's. An incremental load then promotes
 * that preloaded "next" state to "current", so it depends on an earlier load having filled it.
 * FadeToWorld fades the previous world's sky and ground, then destroys the captured ground and
 * drops its texture references. WarpTo instead hard-cuts by clearing every sky except the current
 * and next one. StartCrossFade blends the run background between textures of the current world.
 */
using DG.Tweening;
using LanteRia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkyManager : Singleton<SkyManager>
{
    private const string SKY_TEXTURES_PATH = "SkyTextures/";
    private const string SKY_GROUNDS_PATH = "SkyGrounds/";

    private const string MESO_GROUND_DAY = "BGF_MesoFloor";
    private const string MESO_GROUND_DAWN = "BGF_MesoFloorDawn";
    private const string MESO_GROUND_DUSK = "BGF_MesoFloorDusk";

    /// <summary>
    /// Cached in Start and used every Update, so Start must run before the first Update.
    /// </summary>
    private Transform _transform;

    [SerializeField] private RunBG runBG;
    /// <summary>
    /// Applied in Update only when it changes; rootPrevious starts at zero, so a zero offset is
    /// never applied.
    /// </summary>
    [SerializeField] private Vector2 rootOffset;
    private Vector2 rootPrevious;

    /// <summary>
    /// Indexed as world - 1: world n reads skyArray[n-1] and preloads skyArray[n], so at least
    /// MAX_WORLD entries are needed.
    /// </summary>
    public Sky[] skyArray; //1 lower than current world (ANR - NSSR - MSR - JTR - SSR)

    public ParticleSystem thermoParticles; //should face up at startup (straight)

    private Transform camTF;

    /// <summary>
    /// Textures of the active world; FadeOutGroundSprites captures this array and later nulls its
    /// entries.
    /// </summary>
    private Texture2D[] currentSkyTextures;
    /// <summary>
    /// Preloaded textures for the following world, promoted to currentSkyTextures by an incremental
    /// LoadSkyTextures.
    /// </summary>
    private Texture2D[] nextSkyTextures;
    [HideInInspector] public bool andrettiKilled;
    [HideInInspector] public bool andrettiJumped;

    private const int MAX_WORLD = 5;

    List<tk2dSprite> currentGroundSprites;
    List<tk2dSprite> nextGroundSprites;

    /// <summary>
    /// Seconds for sky and ground fades; the ground unload waits this plus 0.5 seconds.
    /// </summary>
    private const float SKY_FADE_TIME = 5;

    private Coroutine crossfadeRoutine;
    /// <summary>
    /// Lets StartCrossFade stop a running crossfade before starting another.
    /// </summary>
    private bool crossfading;

    //=========================METHODS=========================

    private void Start()
    {
        _transform = transform;

        camTF = CameraManager.instance.transform;

        foreach (var sk in skyArray)
        {
            // Renderer.material gives each cylinder its own material instance, so fades and
            // texture swaps on one sky leave the others untouched.
            sk.skyMat = sk.cylinderTF.GetComponent<Renderer>().material;
        }

        //disable this until we jump
        skyArray[3].LoadNextObj.SetActive(false);
    }

    private void Update()
    {
        if (rootPrevious != rootOffset)
        {
            // SetRootPos sets y from the offset, but the next line overwrites x and z, so only the
            // y part of rootOffset lasts.
            SetRootPos(rootOffset);
            rootPrevious = rootOffset;
        }

        // Follows the camera on x and z every frame while keeping the current height.
        _transform.position = new Vector3(camTF.position.x, _transform.position.y, camTF.position.z);
    }

    /// <summary>
    /// For world n, sets skyArray[n-1] to either the promoted next textures (incremental) or
    /// freshly loaded ones. World 1 shows texture 1 and other worlds texture 0. Below MAX_WORLD it
    /// also preloads world n+1 into skyArray[n].
    /// </summary>
    public void LoadSkyTextures(int _worldNum, bool incremental) //actually next world
    {
        Sky sky = skyArray[_worldNum - 1];

        if (incremental)
        {
            // Incremental loads need a previous call to have preloaded nextSkyTextures, otherwise
            // it is still null here.
            currentSkyTextures = new Texture2D[nextSkyTextures.Length];
            for (int i = 0; i < nextSkyTextures.Length; i++)
            {
                currentSkyTextures[i] = nextSkyTextures[i];
            }
        }
        else
        {
            currentSkyTextures = new Texture2D[sky.SkyTexturesStrings.Length];
            for (int i = 0; i < sky.SkyTexturesStrings.Length; i++)
            {
                currentSkyTextures[i] = Resources.Load(SKY_TEXTURES_PATH + sky.SkyTexturesStrings[i], typeof(Texture2D)) as Texture2D;
            }

            //enable world cylinder
            sky.cylinderTF.gameObject.SetActive(true);
            sky.cylinderTF.gameObject.SetActive(true);
        }

        // set the current sky texture
        sky.skyMat.SetTexture("_MainTex", currentSkyTextures[_worldNum == 1 ? 1 : 0]);
        // A zero-duration DOFade sets alpha to 1 at once, undoing an earlier FadeOutSky on this
        // material.
        sky.skyMat.DOFade(1, 0);

        // World 5 preloads nothing, since skyArray[5] would be beyond the last world.
        if (_worldNum < MAX_WORLD)
        {
            Sky nsky = skyArray[_worldNum];

            //preload NEXT WORLD SKY
            nextSkyTextures = new Texture2D[nsky.SkyTexturesStrings.Length];
            for (int i = 0; i < nsky.SkyTexturesStrings.Length; i++)
            {
                nextSkyTextures[i] = Resources.Load(SKY_TEXTURES_PATH + nsky.SkyTexturesStrings[i], typeof(Texture2D)) as Texture2D;
            }

            nsky.skyMat.SetTexture("_MainTex", nextSkyTextures[0]);
            nsky.skyMat.DOFade(1, 0);

            nsky.cylinderTF.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns early for world 6 and for incremental world 5. Otherwise it promotes or instantiates
    /// the current ground, then preloads the next ground unless the world is 4 or the next prefab
    /// name is empty. For example, world 1 loads its own ground and world 2's ground, with the
    /// first sprite of world 2's ground hidden.
    /// </summary>
    public void LoadGroundTextures(int _worldNum, bool incremental)
    {
        if ((incremental && _worldNum == 5) || _worldNum == 6)
        {
            return;
        }

        if (incremental) //if we warp to a world before it, prev world ground will be overwritten
        {
            // An empty or null next list leaves currentGroundSprites as it was.
            if (nextGroundSprites != null && nextGroundSprites.Count > 0)
            {
                currentGroundSprites = new List<tk2dSprite>(nextGroundSprites);
            }
        }
        else
        {
            var sky = skyArray[_worldNum - 1];
            var groundGO = Instantiate(Resources.Load<GameObject>(SKY_GROUNDS_PATH + sky.GroundPrefabName), sky.groundParent);
            currentGroundSprites = new List<tk2dSprite>(groundGO.GetComponentsInChildren<tk2dSprite>());
            foreach (var s in currentGroundSprites)
            {
                // White resets alpha to 1, so sprites reused after a DOFade to 0 are visible
                // again.
                s.color = Color.white;
            }

            //don't draw at start of run
            if (_worldNum == 2) //meso prefab - turn 'CircleMesh' off and activate spheremask
            {
                // Hides the first sprite GetComponentsInChildren returns, so this depends on the
                // prefab's child order.
                currentGroundSprites[0].gameObject.SetActive(false);
            }  
        }

        if (_worldNum == 4) //no ground in next world, will probably never happen
        {
            return;
        }

        if (_worldNum < MAX_WORLD)
        {
            var nsky = skyArray[_worldNum];

            // An empty prefab name means the next world has no ground to preload.
            if (nsky.GroundPrefabName == string.Empty)
            {
                return;
            }

            var nGroundGO = Instantiate(Resources.Load<GameObject>(SKY_GROUNDS_PATH + nsky.GroundPrefabName), nsky.groundParent);
            nextGroundSprites = new List<tk2dSprite>(nGroundGO.GetComponentsInChildren<tk2dSprite>()); //all sprites will never change, but what we want to fade out will
            foreach (var s in nextGroundSprites)
            {
                s.color = Color.white;
            }

            if (_worldNum == 1)
            {
                // Preloaded world-2 ground starts with its first sprite hidden, matching the
                // non-incremental world-2 path above.
                nextGroundSprites[0].gameObject.SetActive(false);
            }
        }

        if (_worldNum == 2)
        {
            ToggleFakeW2Ground(true);
        }
    }

    /// <summary>
    /// Works on the first child of world 2's ground parent, which is the instantiated prefab. "on"
    /// shows its second child and hides its first, and "off" does the reverse. With no ground
    /// loaded, it does nothing.
    /// </summary>
    public void ToggleFakeW2Ground(bool on)
    {
        if (skyArray[1].groundParent.childCount == 0)
        {
            return;
        }

        skyArray[1].groundParent.GetChild(0).GetChild(1).gameObject.SetActive(on);
        skyArray[1].groundParent.GetChild(0).GetChild(0).gameObject.SetActive(!on);
    }

    /// <summary>
    /// _worldNum is the world being entered: the sky faded is skyArray[_worldNum - 2], so it must
    /// be at least 2. A positive delay starts the ground fade that many seconds after the sky fade.
    /// </summary>
    public void FadeToWorld(int _worldNum, float cylToGroundDelay = 0)
    {
        if (cylToGroundDelay > 0)
        {
            StartCoroutine(FadeToWorldWithDelay(_worldNum, cylToGroundDelay));
            return;
        }

        StartCoroutine(skyArray[_worldNum - 2].FadeOutSky(SKY_FADE_TIME));

        if (_worldNum < MAX_WORLD)
        {
            StartCoroutine(FadeOutGroundSprites(_worldNum));
        }

        if (_worldNum > 1 && thermoParticles.gameObject.activeInHierarchy)
        {
            // Emission is stopped before the object is deactivated.
            thermoParticles.enableEmission = false;
            thermoParticles.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts the sky fade at once, then counts frame deltaTime until the delay passes before
    /// fading the ground.
    /// </summary>
    private IEnumerator FadeToWorldWithDelay(int _worldNum, float cylToGroundDelay)
    {
        StartCoroutine(skyArray[_worldNum - 2].FadeOutSky(SKY_FADE_TIME));

        float t = 0;
        while (t < cylToGroundDelay)
        {
            yield return null;
            t += Time.deltaTime;
        }

        if (_worldNum != MAX_WORLD)
        {
            StartCoroutine(FadeOutGroundSprites(_worldNum));
        }
    }

    /// <summary>
    /// Hides world 4's LoadNextObj. If the killed flag is set, or the debug option is on, it clears
    /// the jumped flag and shows the object again. Otherwise it asks the spawn manager to spawn.
    /// The &amp;&amp; binds tighter than ||, so the debug check is only reached when the flag is
    /// false.
    /// </summary>
    public void SpawnAndretti()
    {
        skyArray[3].LoadNextObj.SetActive(false);

        if (andrettiKilled || DebugControlManager.instance != null && DebugControlManager.instance.ignoreSkydiveDragons)
        {
            andrettiJumped = false;
            skyArray[3].LoadNextObj.SetActive(true);
        }
        else
        {
            //Andretti intro animation
            jSpawnMangager.m_instance.SpawnAndretti(); //spawn game object BEFORE TweenRun
        }
    }

    /// <summary>
    /// Clears the jumped flag and hides skyArray[3].LoadNextObj again.
    /// </summary>
    public void LoadedWorld3() //After the tweenrun
    {
        skyArray[3].LoadNextObj.SetActive(false);
        andrettiJumped = false;
    }

    /// <summary>
    /// Sets the jumped flag and shows skyArray[3].LoadNextObj.
    /// </summary>
    public void JumpedOffAndretti()
    {
        andrettiJumped = true;
        skyArray[3].LoadNextObj.SetActive(true);
    }

    /// <summary>
    /// Captures the current ground list and sky texture array before a later load can replace them.
    /// It fades each sprite to alpha 0, waits an extra 0.5 seconds so the tweens finish, then
    /// passes the captured objects to UnloadWorldSky.
    /// </summary>
    IEnumerator FadeOutGroundSprites(int worldNum)
    {
        // The faded ground and textures are the ones unloaded, though the next world's are current
        // by then.
        List<tk2dSprite> fadedGroundSprites = currentGroundSprites;
        Texture2D[] fadedSkyTextures = currentSkyTextures;
        foreach (var g in currentGroundSprites)
        {
            g.DOFade(0, SKY_FADE_TIME);
        }

        float t = 0;
        while (t < SKY_FADE_TIME + 0.5f)
        {
            yield return null;
            t += Time.deltaTime;
        }

        UnloadWorldSky(worldNum, fadedGroundSprites, fadedSkyTextures);
    }

    /// <summary>
    /// skyIndex indexes skyArray directly from 0, and bgIndex indexes currentSkyTextures.
    /// </summary>
    public void StartCrossFade(int skyIndex, int bgIndex, float fadeTime = 30)
    {
        if (crossfading)
        {
            // A stopped routine skips its final texture assignment, so the new routine's first
            // SetTexture calls replace the half-blended state.
            StopCoroutine(crossfadeRoutine);
            crossfading = false;
        }

        crossfadeRoutine = StartCoroutine(CrossFadeTo(skyArray[skyIndex], bgIndex, fadeTime));
    }

    private IEnumerator CrossFadeTo(Sky sky, int bgIndex, float fadeTime)
    {
        crossfading = true;

        int currentWorld = LoadingManager.instance.currentWorld;

        // World 6 switches both background textures to the target with no blend and ends after one
        // frame.
        if (currentWorld == 6)
        {
            runBG.SetTexture("_MainTex", currentSkyTextures[bgIndex]);
            runBG.SetTexture("_FadeTo", currentSkyTextures[bgIndex]);
            yield return null;
            yield break;
        }

        // set start and next textures
        runBG.SetTexture("_MainTex", sky.skyMat.GetTexture("_MainTex"));
        // The blend runs from the sky's current texture to the target one.
        runBG.SetTexture("_FadeTo", currentSkyTextures[bgIndex]);

        // crossfade
        var startTime = Time.time;
        while (Time.time < startTime + fadeTime)
        {
            // _Blend rises linearly, e.g. fadeTime 30 and 15 seconds elapsed gives 0.5. A fadeTime
            // of 0 skips the loop, so it never divides by zero.
            runBG.renderer.material.SetFloat("_Blend", (Time.time - startTime) / fadeTime);
            yield return null;
        }

        // set new background to final texture
        if (bgIndex < currentSkyTextures.Length)
        {
            // This final assignment is skipped when bgIndex is past the end of currentSkyTextures.
            runBG.SetTexture("_MainTex", currentSkyTextures[bgIndex]);
            sky.skyMat.SetTexture("_MainTex", currentSkyTextures[bgIndex]);
        }

        // Change meso ground
        if (currentWorld == 2 && currentGroundSprites[0] != null)
        {
            // For world 2, index 0 maps to dusk, 1 to day and 2 to dawn ground; other indexes keep
            // the sprite.
            if (bgIndex == 0)
            {
                currentGroundSprites[0].SetSprite(MESO_GROUND_DUSK);
            }
            else if (bgIndex == 1)
            {
                currentGroundSprites[0].SetSprite(MESO_GROUND_DAY);
            }
            else if (bgIndex == 2)
            {
                currentGroundSprites[0].SetSprite(MESO_GROUND_DAWN);
            }
        }

        crossfading = false;
    }

    /// <summary>
    /// The Vector2 offset converts to a Vector3 with z 0.
    /// </summary>
    private void SetRootPos(Vector3 _posRelativeToCam)
    {
        _transform.position = camTF.position + _posRelativeToCam;
    }

    /// <summary>
    /// Clears every sky except the target world's and the next one's. Emission stays on only for
    /// world 1. LoadNextObj flags are set per target world, and worlds 1 and 6 change none of them.
    /// </summary>
    public void WarpTo(int _nWorld) //called directly after IncrementalLoadSceneCO coroutine, so FadeToWorld IS called after
    {
        UnloadWorldSkyWarp(_nWorld);
        thermoParticles.enableEmission = _nWorld == 1;

        switch (_nWorld)
        {
            case 1:
                break;
            case 2:
                skyArray[2].LoadNextObj.SetActive(true);
                break;
            case 3:
                //world 3
                skyArray[1].LoadNextObj.SetActive(false);
                skyArray[2].LoadNextObj.SetActive(false);
                break;
            case 4:
                //world 4
                skyArray[1].LoadNextObj.SetActive(false);
                skyArray[2].LoadNextObj.SetActive(false);
                skyArray[3].LoadNextObj.SetActive(false);
                skyArray[4].LoadNextObj.SetActive(true);
                break;
            case 5:
                //world 5
                skyArray[1].LoadNextObj.SetActive(false);
                skyArray[2].LoadNextObj.SetActive(false);
                skyArray[3].LoadNextObj.SetActive(false);
                skyArray[4].LoadNextObj.SetActive(false);
                break;
            case 6:
                break;
            default:
                break;
        }
    }

    public void LoadWorldSky(int world, bool incremental)
    {
        LoadSkyTextures(world, incremental);
        // Sky textures load first, because ground loading reads no texture state but FadeToWorld
        // later expects both to be current.
        LoadGroundTextures(world, incremental);

        if (world == 3)
        {
            // World 4's LoadNextObj stays hidden in world 3 until JumpedOffAndretti shows it.
            skyArray[3].LoadNextObj.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the whole instantiated ground prefab and clears the list. The captured list may be
    /// the same object as currentGroundSprites, which then empties too. Array entries are only
    /// nulled, not unloaded as assets. For worldNum above 1 it also clears the previous world's sky
    /// texture.
    /// </summary>
    void UnloadWorldSky(int worldNum, List<tk2dSprite> groundSprites, Texture2D[] skyTextures)
    {
        // An empty list throws here, because index 0 is read.
        Destroy(groundSprites[0].transform.parent.gameObject); //parent will remove ground parent dependency
        groundSprites.Clear();
        for (int i = 0; i < skyTextures.Length; i++)
        {
            skyTextures[i] = null;
        }

        if (worldNum > 1)
        {
            skyArray[worldNum - 2].skyMat.mainTexture = null;
        }
    }

    //warping is a hard cut to the new sky, so don't fade out second to last sky (fades when used to)
    private void UnloadWorldSkyWarp(int worldNum)
    {
        //disable remaining cyl skies and destroy blurred bg and ground sprites possibly
        for (int i = 0; i < skyArray.Length; i++)
        {
            // Keeps indexes worldNum - 1 and worldNum, e.g. a warp to world 3 keeps skies 2 and 3.
            if (i != worldNum - 1 && i != worldNum)
            {
                var s = skyArray[i];
                s.skyMat.mainTexture = null;
                s.cylinderTF.gameObject.SetActive(false);
                if (s.groundParent.childCount > 0)
                {
                    // Destroys only the first child of the ground parent.
                    Destroy(s.groundParent.GetChild(0).gameObject);
                }
            }
        }
    }

    /// <summary>
    /// "on" activates just the current and next world cylinders and leaves others as they are;
    /// "off" deactivates every cylinder.
    /// </summary>
    public void ToggleCylinder(bool on)
    {
        int currentWorld = LoadingManager.instance.currentWorld;
        for (int i = 0; i < skyArray.Length; i++)
        {
            if (on)
            {
                if (i == currentWorld - 1 || i == currentWorld)
                {
                    skyArray[i].cylinderTF.gameObject.SetActive(true);
                }
            }
            else
            {
                skyArray[i].cylinderTF.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Unlike UnloadWorldSky, this unloads the texture assets through Resources.UnloadAsset, then
    /// clears the material textures of worlds 4 and 5.
    /// </summary>
    public void TurnOffSkyForWorld5()
    {
        Destroy(currentGroundSprites[0].transform.parent.gameObject); //parent will remove ground parent dependency
        currentGroundSprites.Clear();
        for (int i = 0; i < currentSkyTextures.Length; i++)
        {
            Resources.UnloadAsset(currentSkyTextures[i]);
            currentSkyTextures[i] = null;
        }

        skyArray[3].skyMat.mainTexture = null;
        skyArray[4].skyMat.mainTexture = null;
    }

    /// <summary>
    /// Inspector data for one world's sky; skyMat is filled in Start.
    /// </summary>
    [System.Serializable]
    public class Sky
    {
        public string[] SkyTexturesStrings;
        public string GroundPrefabName;
        public Transform cylinderTF;
        public Transform groundParent;
        public GameObject LoadNextObj; //forest enemies on w3
        [HideInInspector] public Material skyMat;

        /// <summary>
        /// Tweens the material alpha to 0 and yields until the tween completes.
        /// </summary>
        public IEnumerator FadeOutSky(float _fadeTime)
        {
            var startTime = Time.time;

            yield return skyMat.DOFade(0, _fadeTime).WaitForCompletion();
        }
    }
}
