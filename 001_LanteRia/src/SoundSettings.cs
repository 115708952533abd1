/*
 * A ScriptableObject asset holding the game's audio clips and volume settings for menus, the
 * appraiser, each world, global effects and dragons. Most effects are SFX entries, which pair a
 * clip with a base volume and play through PlayOneShot. RandomSFX picks one SFX at random per
 * play. Per-world music lives in WorldSound entries, and WorldSoundOverride adds a dragon name so
 * a set can be tied to one dragon.
 */
using UnityEngine;

[System.Serializable]
public class WorldSound
{
    public AudioClip levelFullBand;
    public AudioClip levelChiptune;
    public AudioClip headFullBand;
    public AudioClip headChiptune;

    // if FabEggWhistle is non-null, it will be used instead of the normal level and head songs;
    // if it's non-null, headFullBand and headChiptune will not be consulted at all
    public AudioClip fabEggWhistle;
    /// <summary>
    /// Not read by any code shown with the fields; the pairing with fabEggWhistle comes from its
    /// name only.
    /// </summary>
    public bool fabEggLoops;

    public AudioClip skydive;

    /// <summary>
    /// One clip per combo step, chosen by index.
    /// </summary>
    public AudioClip[] comboNotes;              // the index of the clip to play when the player builds a combo
    [RangeAttribute(-80.0f, 20.0f)]
    public float comboNotesFaderVol = -9.0f;    // the fader initial setting for the ComboNote feature
    public AudioClip[] stabSFX;                 // a list of possible slash sounds effects for use by the main character        

    /// <summary>
    /// An int per entry, kept alongside the world's clips.
    /// </summary>
    public int[] startTimeSamples;
}

/// <summary>
/// Same fields as WorldSound plus dragonName, so the arrays of both kinds serialize the same way in
/// the Inspector.
/// </summary>
[System.Serializable]
public class WorldSoundOverride : WorldSound
{
    public string dragonName;       // To specify what dragon the set of sounds will be played from
}

[CreateAssetMenu(fileName = "Sound Settings", menuName = "EarthNight/Sound Settings")]
public class SoundSettings : ScriptableObject
{
    #region Types
    /// <summary>
    /// Serializable so each field shows in the Inspector as a clip plus a 0–1 volume slider.
    /// </summary>
    [System.Serializable]
    public class SFX
    {
        public SFX(AudioClip clip, float volume = 1.0f)
        {
            this.clip = clip;
            this.volume = volume;
        }

        public AudioClip clip;

        [RangeAttribute(0.0f, 1.0f)]
        public float volume = 1.0f;

        /// <summary>
        /// The final volume is the product of the two scales: a base of 0.8 with an extra 0.5 plays
        /// at 0.4. The caller's AudioSource must be non-null.
        /// </summary>
        public void Play(AudioSource audioSource, float additionalVolumeScale = 1.0f)
        {
            audioSource.PlayOneShot(clip, volume * additionalVolumeScale);
        }
    }

    [System.Serializable]
    public class RandomSFX
    {
        public SFX[] clips;

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so every index from 0 to
        /// Length - 1 can be picked. With an empty clips array there is no valid index and the
        /// lookup throws.
        /// </summary>
        public void Play(AudioSource audioSource, float additionalVolumeScale = 1.0f)
        {
            clips[Random.Range(0, clips.Length)].Play(audioSource, additionalVolumeScale);
        }
    }
    #endregion


    #region Menu BGM
    [Header("Main Menu BGM")]
    public AudioClip bgmComicIntro;
    public AudioClip bgmTitle;
    public AudioClip bgmLobby;
    #endregion

    #region General Menu SFX
    public AudioClip bgmPause;

    [Header("Main Menu SFX")]
    public SFX sfxLobbyHatch;
    public SFX sfxStartGame;
    public SFX sfxSelectSyd;
    public SFX sfxSelectStan;
    public SFX sfxSelectAppraiser;
    public SFX sfxSelectOptions;
    public SFX sfxAppraiserLightOn;
    #endregion


    #region Appraiser SFX
    [Header("Appraiser BGM")]
    public AudioClip bgmAppraiser;
    public AudioClip bgmAppraiserHum;

    [Header("Appraiser SFX")]
    public SFX sfxUpgrade;
    public SFX sfxToothUnlock;
    public SFX sfxShelfSelector;
    public SFX sfxShelfSweep;
    public SFX sfxShelfStop;
    public SFX sfxTankDrain;
    public SFX sfxSelectTank;
    public RandomSFX sfxShelfDude;
    public SFX sfxDaveSing;
    #endregion


    #region World Music
    /// <summary>
    /// worldSoundData holds one WorldSound per world, and worldSoundOverrides holds dragon-specific
    /// sets.
    /// </summary>
    [Header("World Songs")]
    public WorldSound[] worldSoundData;
    public WorldSoundOverride[] worldSoundOverrides;
    #endregion


    #region Global BGM
    [Header("Global BGM Settings")]
    [RangeAttribute(0.0f, 1.0f)]
    public float chanceOfChiptune = 0.5f;
    [RangeAttribute(0.0f, 1.0f)]
    public float chanceOfChiptuneW3 = 0.2f;
    [RangeAttribute(0.0f, 1.0f)]
    public float chanceOfChiptuneW5 = 0.2f;

    public float skydiveFadeInTime = 2.0f;
    public float skydiveFadeOutTime = 4.0f;

    /// <summary>
    /// A curve asset for crossfades, edited in the Inspector.
    /// </summary>
    public AnimationCurve crossfadeCurve;
    #endregion


    #region Independent BGM
    [Header("Ending")]
    public AudioClip endingSong;
    public AudioClip killIjeoma;

    /// <summary>
    /// endingSongVol is range-limited to 0–1, while killIjeomaVol has no Range attribute and can be
    /// set to any float.
    /// </summary>
    [RangeAttribute(0.0f, 1.0f)]
    public float endingSongVol = 1.0f;
    public float killIjeomaVol = 0.75f;
    #endregion


    #region Global SFX
    [Header("Global SFX Settings")]
    public SFX sfxScrap;

    [RangeAttribute(0.0f, 1.0f)]
    public float scrapLoopVolume = 0.75f;

    public SFX sfxEgg;
    
    public SFX[] sfxPowerups;

    public SFX sfxPauseSelector;
    public SFX sfxPauseConfirm;

    public SFX sfxHeal;
    public AudioClip[] shadowComboSounds;    //A list of progressive combo sounds on successive entries of the shadows

    public SFX sfxPowerupCountdown;

    public SFX sfxLanding;
    public float landingSoundDelay = 0.25f;

    /// <summary>
    /// These two are plain float scales, not SFX entries, despite the sfx prefix.
    /// </summary>
    [RangeAttribute(0.0f, 1.0f)]
    public float sfxDownsmashVol = 1.0f;

    [RangeAttribute(0.0f, 1.0f)]
    public float sfxBigLanding = 1.0f;

    public SFX sfxWarp;
    /// <summary>
    /// Seconds, like the other time fields such as landingSoundDelay and the skydive fade times.
    /// </summary>
    public float warpFadeTime = 2.0f;

    public SFX sfxBreakBlocks;

    public SFX sfxCompleteFabEgg;
    #endregion


    #region MC & Dragon SFX
    [Header("Dragon")]
    public SFX sfxKillDragon;
    public SFX sfxGetTooth;

    /// <summary>
    /// One growl per world, with four for world 4 and separate ones for the moon and faberge.
    /// </summary>
    public SFX dragonGrowl_world1;
    public SFX dragonGrowl_world2;
    public SFX dragonGrowl_world3;
    public SFX dragonGrowl_world4_1;
    public SFX dragonGrowl_world4_2;
    public SFX dragonGrowl_world4_3;
    public SFX dragonGrowl_world4_4;
    public SFX dragonGrowl_world5;
    public SFX dragonGrowl_world6;
    public SFX dragonGrowl_moon;
    public SFX dragonGrowl_faberge;
    #endregion
}
