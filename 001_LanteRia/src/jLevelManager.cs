/////////////////////
// jLevelManager.cs
// Sets checkpoints and next level stuff
/////////////////////

using UnityEngine;
using System.Collections;
using LanteRia;


/// <summary>
/// Tracks the current world number, decides from altitude when to move on, and runs the coroutines
/// that load the next world or warp to a chosen one. Awake publishes the instance through
/// m_Instance and OnDestroy clears it.
/// </summary>
public class jLevelManager : MonoBehaviour
{
#region Variables
    private jSpawnMangager m_pSM;

    /// <summary>
    /// Altitude boundaries indexed by world: Heights[n-1] is the top of world n and Heights[n] its
    /// bottom. Start overwrites every entry from index 1 up, so the array needs at least
    /// NextWorldObjs.Length + 1 entries.
    /// </summary>
    public float[] Heights;
    [HideInInspector]
    public bool isLoading = false;
    public static jLevelManager m_Instance;
    public int nWorld = 1;
    public Transform[] NextWorldObjs; //0 = space, 1 = LavaTruck, 2 = Warp, 3 = Bank/Roller, 4 = FactoryEC

    /// <summary>
    /// Set by WarpTo for the special warp; the world 6 branch of WarpTo waits until it is false
    /// again, and nothing in this class clears it.
    /// </summary>
    public static bool waitingForEarthsCore = false;
#endregion

#region Main_Init_Functions
    // Use this for initialization
    void Awake()
    {
        m_Instance = this;
    }

    void OnDestroy()
    {
        m_Instance = null;
    }

	void Start ()
	{
	    m_pSM = jSpawnMangager.m_instance;
        for (int i = 0; i < NextWorldObjs.Length; ++i)
        {
            // Each boundary sits 1200 units below its object, e.g. an object at y = -5000 gives
            // Heights[i+1] = -6200.
            Heights[i+1] = NextWorldObjs[i].position.y - 1200f;
        }
	}
#endregion

#region Loader_Functions
    /// <summary>
    /// Returns true only when it starts LoadNext: worlds 1, 2 and 4 advance once the altitude is at
    /// or below their bottom Heights entry, while worlds 0, 3 and any other number never advance
    /// from here. StartCoroutine runs LoadNext up to its first yield at once, so isLoading is
    /// already true and later calls in the same frame return false.
    /// </summary>
    public bool CheckAltitude(float _fAlt)
    {
        if (isLoading)
            return false;

        switch (nWorld)
        {
            case 0:
                break;
            case 1:
                if (_fAlt <= Heights[1])
                {
                    StartCoroutine(LoadNext());
                    return true;
                }
                break;
            case 2:
                if (_fAlt <= Heights[2])
                {
                    StartCoroutine(LoadNext());
                    return true;
                }
                break;
            case 3:
                break;
            case 4:
                if (_fAlt <= Heights[4])
                {
                    StartCoroutine(LoadNext());
                    return true;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Returns how far the altitude has gone from the top of the current world towards its bottom,
    /// as a fraction. With Heights[0] = 0 and Heights[1] = -1000 in world 1, altitude -250 gives
    /// -250 / -1000 = 0.25; nWorld must be at least 1.
    /// </summary>
    public float GetCurrentHeightPercent(float _fAlt)
    {
        // x / 100 = perc => x = 100 * perc
        float y = Heights[nWorld] - Heights[nWorld - 1];
        float x = _fAlt - Heights[nWorld - 1];
        return x / y;
    }

    /// <summary>
    /// Sets the global loading flag that LoadNext clears at its end.
    /// </summary>
    public void StartLoadNext()
    {
        LoadingManager.LOADING = true;
        StartCoroutine(LoadNext());
    }

    /// <summary>
    /// Moves to world nWorld + 1: stops current layers, shows the loading icon, fades music and
    /// sky, unloads and loads the world, then restores input and, unless forceNoChecklist, shows
    /// the checklist. Waits add scaled Time.deltaTime, so they stretch or shrink with
    /// Time.timeScale.
    /// </summary>
    public IEnumerator LoadNext(bool forceNoChecklist = false)
    {
        jSpawnMangager.m_instance.useTopDownSpecialCase = false;
        isLoading = true;

        jUIControl.m_Instance.HideSkydiveChecklist();
        // World 3 skips stopping top-down layers and fading jTopDown3D objects.
        if (nWorld != 3)
        {
            m_pSM.StopSpawningTDLayers();

            var topDown3DThings = FindObjectsOfType<jTopDown3D>();
            foreach (var thing in topDown3DThings)
            {
                thing.FadeOut();
            }
        }
        // Skydive input stays blocked until the new world has loaded and the icon is closed.
        jCharInterface.instance.movement.preventSkydiveInput = true;

        if(UIFabEggManager.instance != null)
        {
            yield return StartCoroutine(UIFabEggManager.instance.HideFabEggs());
        }

        int nextWorld = nWorld + 1;
        LoadingManager lm = Singleton<LoadingManager>.instance;
        // World 5 gets the loading icon without text and, below, no world name.
        bool noText = (nextWorld == 5 ? true : false);
        yield return StartCoroutine(lm.StartLoadIcon(false, noText));

        float delay = 0.0f;
        // Worlds 3 and 4 get a two-second sky fade delay that is also added to the wait before
        // unloading: 2.52 s normally, 4.52 s for them.
        if (nextWorld == 3 || nextWorld == 4)
        {
            delay = 2.0f;
        }

        jMusic.m_instance.CrossfadeToNextWorld(4.0f);
        Singleton<SkyManager>.instance.FadeToWorld(nextWorld, delay);
        float t = 0;
        while (t < 1.5f)
        {
            t += Time.deltaTime;
            yield return null;
        }
        if(nextWorld != 5)
        {
            jUIControl.m_Instance.ShowWorldName(nextWorld, 0.0f);
        }
        t = 0;
        float waitTime = 2.52f + delay;
        while (t < waitTime)
        {
            t += Time.deltaTime;
            yield return null;
        }

        m_pSM.UnloadWorld();
        LoadingManager nextLm = Singleton<LoadingManager>.instance;
        // nWorld is incremented first and the loader receives one more than the new value, e.g.
        // from world 1 nWorld becomes 2 and LoadToWorld gets 3; WarpTo uses the same nWorld + 1
        // offset.
        yield return StartCoroutine(nextLm.LoadToWorld(++nWorld + 1, false));
        m_pSM.LoadWorld(false);
        

        Singleton<SkyManager>.instance.LoadWorldSky(nWorld, true);
        if (nWorld == 3)
            Singleton<SkyManager>.instance.LoadedWorld3();
        yield return null;

        yield return StartCoroutine(Singleton<LoadingManager>.instance.CloseLoadIcon());

        if (nWorld == 3)
            Singleton<SkyManager>.instance.SpawnAndretti();

        if(UIFabEggManager.instance != null)
        {
            StartCoroutine(UIFabEggManager.instance.ShowFabEggs());
        }

        jCharInterface.instance.movement.preventSkydiveInput = false;
        // isLoading clears before the last three seconds of waits, so CheckAltitude may react
        // again while the checklist and world name are still showing.
        isLoading = false;

        t = 0;
        while (t < 1.5f)
        {
            t += Time.deltaTime;
            yield return null;
        }
        if (!forceNoChecklist)
        {
            jUIControl.m_Instance.ShowSkydiveChecklist(nWorld, nWorld == 3);
        }
        t = 0;
        while (t < 1.5f)
        {
            t += Time.deltaTime;
            yield return null;
        }
        jUIControl.m_Instance.HideWorldName();
        LoadingManager.LOADING = false;
    }

    /// <summary>
    /// Sets the global loading flag and starts WarpTo, which clears the flag when finished.
    /// </summary>
    public void WarpToWorld(int _nWorld, bool specialWarpToEC = false)
    {
        LoadingManager.LOADING = true;
        StartCoroutine(WarpTo(_nWorld, specialWarpToEC));
    }

    /// <summary>
    /// Jumps straight to world _nWorld behind a white screen: pauses the character, places it at
    /// the top of that world, swaps world and sky, then restores control. specialWarpToEC waits 3.1
    /// s instead of 1 s, skips the warp sound, stops the drill and leaves the white screen up,
    /// which for world 6 is lowered only after waitingForEarthsCore becomes false.
    /// </summary>
    private IEnumerator WarpTo(int _nWorld, bool specialWarpToEC = false)
    {
        isLoading = true;

        jUIControl.m_Instance.WhiteScreenToggle(true, specialWarpToEC);
        if (!specialWarpToEC)
            jMusic.m_instance.PlayWarpSFX();
        jUIControl.m_Instance.HUD.ResetForWarp();
        float t = 0;
        float wait = 1f;
        if (specialWarpToEC) wait = 3.1f;
        while (t <= wait)
        {
            yield return null;
            t += Time.deltaTime;
        }
        if (specialWarpToEC)
        {
            waitingForEarthsCore = true;
            jCharInterface.instance.StopDrill();
        }

        // Time scale and physics step go back to defaults, so every wait after this runs at normal
        // speed.
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02f;
        Singleton<BillOfSale>.instance.FadeMult(false, false);

        jBGManager.m_instance.runBG.Toggle(false, 0.0f);

        jCharInterface.instance.movement.preventSkydiveInput = true;

        nWorld = _nWorld;
        Singleton<SkyManager>.instance.WarpTo(_nWorld);
        jCharInterface.instance.ChangeMovementState(jBaseMovement.eMovementMode.PAUSE);
        if(jCharInterface.instance.shieldEffectControl)
        {
            jCharInterface.instance.shieldEffectControl.ShieldTempKill(true);
        }
        // The character starts at Heights[nWorld - 1], the top of the target world, with z set to
        // 0 by the two-argument Vector3; world 3 starts 1000 units higher, and _nWorld must be at
        // least 1.
        jCharInterface.instance._transform.position = new Vector3(jCharInterface.instance._transform.position.x, Heights[nWorld - 1]);
        if (_nWorld == 3)
        {
            jCharInterface.instance._transform.position += Vector3.up * 1000.0f;
        }
        // Kinematic keeps physics from moving the character while the world loads.
        jCharInterface.instance._rigidbody.isKinematic = true;
        m_pSM.UnloadWorld();
        yield return StartCoroutine(Singleton<LoadingManager>.instance.StartLoadIcon(!specialWarpToEC, _nWorld == 5));
        yield return null;
        yield return StartCoroutine(Singleton<LoadingManager>.instance.LoadToWorld(nWorld + 1, specialWarpToEC));
        yield return null;

        Singleton<SkyManager>.instance.LoadWorldSky(_nWorld, false);        
        m_pSM.LoadWorld(true);
        if(!specialWarpToEC)
        jMusic.m_instance.EndWarpSFX();

        jSpawnMangager.m_instance.SetRunDragonCreated(false);

        t = 0;
        while (t <= 2.5f)
        {
            yield return null;
            t += Time.deltaTime;
        }
        yield return StartCoroutine(Singleton<LoadingManager>.instance.CloseLoadIcon());
        if(!specialWarpToEC)
            jUIControl.m_Instance.WhiteScreenToggle(false, false);

        jCharInterface.instance.movement.preventSkydiveInput = false;
        jCharInterface.instance._rigidbody.isKinematic = false;
        isLoading = false;

        // The normal warp resets the diver and shows the world name and checklist; the special
        // warp only makes the body non-kinematic again.
        if(!specialWarpToEC)
        {
            jCharInterface.instance.movement.ResetSkyDiver(true);
            jUIControl.m_Instance.ShowWorldName(_nWorld, 2.0f);
            jUIControl.m_Instance.ShowSkydiveChecklist(nWorld, nWorld == 3);
        }
        else
        {
            jCharInterface.instance._rigidbody.isKinematic = false;
        }
        if (_nWorld == 3)
        {
            t = 0.0f;
            while(t < 1.0f)
            {
                yield return null;
                t += Time.deltaTime;
            }
            Singleton<SkyManager>.instance.SpawnAndretti();
        }
        else if (_nWorld == 6)
        {
            while (waitingForEarthsCore)
            {
                yield return null;
            }
            t = 0.0f;
            while (t < 1.0f)
            {
                yield return null;
                t += Time.deltaTime;
            }
            jUIControl.m_Instance.WhiteScreenToggle(false, true);
        }
        LoadingManager.LOADING = false;
        // Collision blocking is cleared only after every world-specific wait has finished.
        jCharInterface.instance.blockCollisionsType = BlockCollisionsType.None;
    }
#endregion

}
