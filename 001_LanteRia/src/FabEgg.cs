/*
 * Collectible egg power-up whose pickup plays a timed slow-motion moment. Time and level music
 * fade to a stop, the world flashes white, and the egg's sprites are lifted above the foreground
 * and stepped by hand on unscaled time before time fades back in. The sequence also checks whether
 * all three FABERGE types are active, shows the completed-egg screen and sets the static
 * allFabEggsCollected flag; eggs spawned after that hide their eggIndex renderer and disable their
 * collider. The pause mode switches between PauseQueue and PauseEnabled across the phases, and
 * achievements unlock at the end.
 */
using System.Collections;
using UnityEngine;
using PathologicalGames;
using LanteRia;

public class FabEgg : jBasePowerUp
{
    /// <summary>
    /// The field is static, so every egg instance shares it and it keeps its value across spawns.
    /// </summary>
    public static bool allFabEggsCollected;

    [Header("Fab Egg Settings")]
    [SerializeField]
    private tk2dSpriteAnimator[] animators;
    [SerializeField]
    private float slowDownTime = 1.0f;
    [SerializeField]
    private float speedUpTime = 1.0f;
    [SerializeField]
    private float momentTime = 3.0f;
    [SerializeField]
    private float flashStayTime = 0.5f;
    [SerializeField]
    private float flashFadeInTime = 1f;
    [SerializeField]
    private float flashFadeOutTime = 3f;
    [SerializeField]
    private int eggIndex = 3;

    private bool manualAnimUpdate;
    private MeshRenderer[] renderers;
    private CameraEventTrigger camEventTrigger;
    private BoxCollider boxCollider;

    protected override void Awake()
    {
        base.Awake();

        // Each renderer sits at the same index as its animator, and eggIndex picks one of them.
        renderers = new MeshRenderer[animators.Length];

        for (int i = 0; i < animators.Length; i++)
        {
            renderers[i] = animators[i].GetComponent<MeshRenderer>();
        }

        boxCollider = GetComponent<BoxCollider>();

        camEventTrigger = GetComponentInChildren<CameraEventTrigger>();
    }

    void OnSpawned()
    {
        foreach(tk2dSpriteAnimator animator in animators)
        {
            // Starting at the egg music's playback time keeps each animator in step with that
            // track.
            animator.PlayFrom(jMusic.m_instance.fabEggBGMSource.time);
        }

        if(allFabEggsCollected)
        {
            boxCollider.enabled = false;
            renderers[eggIndex].enabled = false;
        }
    }

    protected override void OnTriggerEnter(Collider other)
	{		
		_renderer.enabled = false;
		
		if( fxPrefab )
		{
            // The burst runs on unscaled time and is drawn above the foreground, because the
            // sequence below drives timeScale to zero.
            ParticleSystem particle = PoolManager.Pools["Persistent"].Spawn(fxPrefab, transform.position, Quaternion.identity);
            ParticleSystem.MainModule mainParticle = particle.main;
            mainParticle.startColor = fxColorOverride;
            mainParticle.useUnscaledTime = true;
            ParticleSystemRenderer particleRenderer = particle.GetComponent<ParticleSystemRenderer>();
            particleRenderer.sortingLayerName = "Foreground Objects";
            particleRenderer.sortingOrder += 1002;

            foreach (Transform child in transform)
            {
                ParticleSystem childParticle = child.GetComponent<ParticleSystem>();

                if (childParticle != null)
                {
                    ParticleSystem.MainModule mainChildParticle = childParticle.main;
                    mainChildParticle.useUnscaledTime = true;
                    ParticleSystemRenderer childParticleRenderer = childParticle.GetComponent<ParticleSystemRenderer>();
                    childParticleRenderer.sortingLayerName = "Foreground Objects";
                    childParticleRenderer.sortingOrder += 1002;
                }
            }
        }

		jPowerUpManager.instance.PickupPowerup(MyType);	

        // The collider is turned off so the pickup can't trigger again while the sequence runs.
        boxCollider.enabled = false;

        StartCoroutine(FabEggSequence());
	}

    private void Update()
    {
        // During the sequence the animators are disabled and stepped here on unscaled time, so
        // they keep animating at a timeScale of zero but freeze while the game is paused.
        if (manualAnimUpdate && !jUIControl.m_Instance.bPause)
        {
            foreach(tk2dSpriteAnimator animator in animators)
            {
                animator.UpdateAnimation(Time.unscaledDeltaTime);
            }
        }
    }

    IEnumerator FabEggSequence()
    {
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseQueue;
        jCharInterface.instance.fabEggHeld = true;
        // All character collisions stay blocked until this is set back to None near the end.
        jCharInterface.instance.blockCollisionsType = BlockCollisionsType.BlockAll;

        manualAnimUpdate = true;
        foreach (tk2dSpriteAnimator animator in animators)
        {
            animator.enabled = false;
        }

        string[] oldLayers = new string[renderers.Length];
        int[] oldOrders = new int[renderers.Length];
        int count = 0;
        foreach (MeshRenderer renderer in renderers)
        {
            oldLayers[count] = renderer.sortingLayerName;
            oldOrders[count] = renderer.sortingOrder;

            renderer.sortingLayerName = "Foreground Objects";
            renderer.sortingOrder += 1002;
            count++;
        }

        jCharInterface.instance.PauseScrapSoundFX();
        jCharInterface.instance.FlashWhiteWorld(flashStayTime, flashFadeInTime, flashFadeOutTime, true, true, true);

        //Time gets too slow due to skiping a pause freeze frame
        if (slowDownTime < .04f)
            slowDownTime = .04f;

        float timer = 0f;
        // Time fades from full speed to a stop; with slowDownTime 1, after 0.25 s of unscaled time
        // the timeScale and music volume are both 0.75. fixedDeltaTime is scaled along with
        // timeScale so physics steps keep pace with game time.
        while (timer <= slowDownTime)
        {
            yield return null;

            float fadeInValue   = Mathf.Lerp(0.0f, 1.0f, timer / slowDownTime);
            float fadeOutValue  = Mathf.Lerp(1.0f, 0.0f, timer / slowDownTime);

            Time.timeScale          = fadeOutValue;
            Time.fixedDeltaTime     = 0.02f * Time.timeScale;

            jMusic.m_instance.SetLevelMusicVolumePercent(fadeOutValue);

            timer += Time.unscaledDeltaTime;
        }

        // The last loop pass leaves a value just above zero, so time is stopped exactly here.
        Time.timeScale          = 0f;
        Time.fixedDeltaTime     = 0f;

        jMusic.m_instance.SetLevelMusicVolumePercent(0f);

        yield return null;
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseEnabled;

        // This is true only when all three FABERGE power-up types are active.
        bool completedEgg =
            jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.FABERGE1) &&
            jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.FABERGE2) &&
            jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.FABERGE3);

        if(completedEgg)
        {
            UIFabEggManager.instance.CompleteFabEggBG(true);
        }

        timer = 0f;
        // Only unpaused unscaled time counts, so opening the pause menu lengthens the moment.
        while (timer <= momentTime)
        {
            yield return null;

            if (!jUIControl.m_Instance.bPause)
                timer += Time.unscaledDeltaTime;
        }

        if (completedEgg)
        {
            // For a completed egg the UI addition finishes before time restarts; otherwise it
            // starts after time resumes and isn't awaited.
            yield return StartCoroutine(UIFabEggManager.instance.AddFabergeEgg(MyType, true));

            allFabEggsCollected = true;
        }

        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseQueue;

        timer = 0f;

        // This guards against a zero or negative duration, which would divide by zero in the
        // ratio.
        if (speedUpTime <= 0f)
            speedUpTime = .01f;

        while (timer <= speedUpTime)
        {
            yield return null;

            float fadeInValue = Mathf.Lerp(0.0f, 1.0f, timer / speedUpTime);
            float fadeOutValue = Mathf.Lerp(1.0f, 0.0f, timer / speedUpTime);

            Time.timeScale = fadeInValue;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;

            jMusic.m_instance.SetLevelMusicVolumePercent(fadeInValue);

            timer += Time.unscaledDeltaTime;
        }

        Time.timeScale          = 1.0f;
        Time.fixedDeltaTime     = 0.02f;

        jMusic.m_instance.SetLevelMusicVolumePercent(1f);

        CameraManager.instance.RemoveCameraEvent(camEventTrigger.camEventName);

        if (!completedEgg)
        {
            StartCoroutine(UIFabEggManager.instance.AddFabergeEgg(MyType, false));
        }

        jCharInterface.instance.blockCollisionsType = BlockCollisionsType.None;
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseEnabled;

        if (ServicesInterface.Instance != null)
        {
            if (completedEgg)
            {
                ServicesInterface.Instance.UnlockAchievement(Achievement.FAB_EGG, 0f);
            }

            if (MyType == PowerUpType.FABERGE1)
            {
                ServicesInterface.Instance.UnlockAchievement(Achievement.FAB_BOTTOM, 0f);
            }
            else if (MyType == PowerUpType.FABERGE2)
            {
                ServicesInterface.Instance.UnlockAchievement(Achievement.FAB_TOP, 0f);
            }
            else if (MyType == PowerUpType.FABERGE3)
            {
                ServicesInterface.Instance.UnlockAchievement(Achievement.FAB_MIDDLE, 0f);
            }

            // Checked only in world 1 with eggsHeld at three or more.
            if (LoadingManager.instance.currentWorld == 1 && jCharInterface.instance.eggsHeld >= 3)
            {
                ServicesInterface.Instance.UnlockAchievement(Achievement.ALL_4_EGGS, 0f);
            }
        }
    }
}
