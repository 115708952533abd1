/*
 * Runs the game's music and sound effects through one scene object that other code reaches via a
 * static instance. Level music is played as two synced versions, full band and chiptune, and mixer
 * faders pick which one is heard; head music, skydive layers and a distance-driven whistle loop
 * follow the same source-plus-fader pattern. PlayLevel must run before the combo, stab and egg
 * methods, since it selects the current world sound data they read. Update keeps adjusting the
 * whistle's volume and pan while an egg position is set, and snapshot and reverb methods shape the
 * whole mix.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LanteRia;

public class jMusic : MonoBehaviour {
	#region Instance
	/// <summary>
	/// Global access point, assigned in Awake; if several instances wake, the last one wins.
	/// </summary>
	public static jMusic m_instance = null;

	void Awake() {
		m_instance = this;
		// The main level-music source must sit on this same GameObject; every other source is
		// assigned in the inspector.
		mainBGMSource = GetComponent<AudioSource>();
	}
	#endregion


	#region Settings

	[Header("Settings")]
	public SoundSettings sound;
	[SerializeField] AudioMixer mixer;
	AudioSource mainBGMSource;
	[Header("Audio Sources")] [SerializeField] AudioSource headBGMSource;
	[SerializeField] AudioSource chipBGMSource;
	[SerializeField] AudioSource chipHeadBGMSource;
	[SerializeField] AudioSource pauseBGMSource;
	[SerializeField] AudioSource miscOneShotsSource;
	[SerializeField] AudioSource specialBGMSource;
	[SerializeField] AudioSource specialSFXSource;
	[SerializeField] AudioSource comboNotesSource;
	[SerializeField] AudioSource menuAudioSource;
	public AudioSource fabEggBGMSource;
	[SerializeField] AudioSource[] skydiveSources;
	[SerializeField] AudioSource[] dragonGrowlSources;
	[SerializeField] AudioSource powerupSource;
	[Header("Mixer Snapshots")] [SerializeField] AudioMixerSnapshot neutralSnapshot;
	[SerializeField] AudioMixerSnapshot pocketSectionSnapshot;
	[SerializeField] AudioMixerSnapshot blackAndWhiteSnapshot;
	[SerializeField] AudioMixerSnapshot chomboSnapshot;
	[Header("Fab Egg")] [SerializeField] FabEggData fabEggData;

	/// <summary>
	/// Distances for the whistle falloff, in world units measured from the player to the egg.
	/// </summary>
	[System.Serializable]
	public class FabEggData {
		/// <summary>
		/// Vector3.zero means no egg in this stage, and Update skips tracking while it holds that
		/// value.
		/// </summary>
		[HideInInspector] public Vector3 currentStageEggPos;
		public float distToMaxVolume = 200f;
		public float distToMinVolume = 2000f;
		public float distToMinVolumeWithEgg = 2500f;
		public float muffledVol = 0.8f;
	}

	[SerializeField] float caveReverbAmt = -6;
	/// <summary>
	/// Lowest volume multiplier PlaySFXWithDist uses near the outer edge of its falloff ring.
	/// </summary>
	float sfxMinMult = 0.1f;

	[Header("Down Smash Sounds")] [SerializeField] AudioSource downSmashSource;
	[SerializeField] AudioClip downSmashSFXStart;
	[SerializeField] AudioClip downSmashSFXLoop;
	[SerializeField] AudioClip downSmashSFXEnd;
	[SerializeField] AudioClip downSmashSFXBurst;

	[Header("Drill Sounds")] public AudioClip sfxDrillStart;
	public AudioClip sfxDrillLoop;
	public AudioClip sfxDrillEnd;

	WorldSound currentWorldSound;
	bool nextDragonIsFullBand = false;
	bool levelIsChiptune = false;
	/// <summary>
	/// Index into skydiveSources of the layer currently faded in; CrossfadeToNextWorld advances it.
	/// </summary>
	int currentSkydiveSource = 0;
	/// <summary>
	/// Position in the combo-note array for bonus stabs; PlayLevel resets it so each level starts
	/// on the first note.
	/// </summary>
	int bonusStabCounter = 0;

	/// <summary>
	/// Fader levels are mixer decibels: 0 is unity gain and FADER_MIN (-80) is the mixer's silent
	/// floor.
	/// </summary>
	const float faderMaxLevelFullBand = 0f;
	const float faderMaxLevelChiptune = 0f;
	const float faderMaxHeadFullBand = 0f;
	const float faderMaxHeadChiptune = 0f;
	public const float FADER_MIN = -80f;
	/// <summary>
	/// Bottom of the range the player's volume sliders map onto, so the quietest non-zero setting
	/// is still audible.
	/// </summary>
	public const float FADER_LOW = -24f;

	private bool trailerModeOn = false;
	/// <summary>
	/// Cap on how far a single preceding chunk can push the egg position along x in
	/// StartFabEggWhistle.
	/// </summary>
	const float NEXT_SEGMENT_LENGTH = 3000f;

	/// <summary>
	/// These strings must match the exposed parameter names in the mixer asset, or SetFloat has no
	/// effect.
	/// </summary>
	const string LEVEL_FULL_BAND = "Level Full Band";
	const string LEVEL_CHIPTUNE = "Level Chiptune";
	const string HEAD_FULL_BAND = "Head Full Band";
	const string HEAD_CHIPTUNE = "Head Chiptune";
	const string REVERB = "Reverb";
	const string LEVEL_MUSIC = "LEVEL MUSIC";
	const string COMBO_NOTES = "Combo Notes";
	const string MUSIC_MAIN = "MUSIC";
	const string SFX_MAIN = "SFX";

	#endregion


	#region MonoBehaviours

	/// <summary>
	/// Option volumes run from 0 to 1. Zero is sent straight to -80 dB because the lerp bottoms out
	/// at -24 dB, which is not silent. For example, musicVol 0.5 gives Lerp(-24, 0, 0.5) = -12 dB.
	/// </summary>
	public void MatchFadersToSettings() {
		if(OptionsSettings.musicVol == 0) {
			mixer.SetFloat(MUSIC_MAIN, FADER_MIN);
		} else {
			mixer.SetFloat(MUSIC_MAIN, Mathf.Lerp(FADER_LOW, faderMaxLevelChiptune, OptionsSettings.musicVol));
		}
		if(OptionsSettings.sfxVol == 0) {
			mixer.SetFloat(SFX_MAIN, FADER_MIN);
		} else {
			mixer.SetFloat(SFX_MAIN, Mathf.Lerp(FADER_LOW, faderMaxLevelChiptune, OptionsSettings.sfxVol));
		}
	}

	/// <summary>
	/// Resets pitch on the main sources in case a previous scene left them lowered by
	/// LerpMusicPitch, then applies the saved option volumes.
	/// </summary>
	private void Start() {
		mainBGMSource.pitch = 1f;
		headBGMSource.pitch = 1f;
		chipBGMSource.pitch = 1f;
		chipHeadBGMSource.pitch = 1f;
		fabEggBGMSource.pitch = 1f;
		specialBGMSource.pitch = 1f;
		miscOneShotsSource.pitch = 1f;
		MatchFadersToSettings();
	}

	private void Update() {
		// Nothing is tracked during loading, since the player and stage may not exist yet.
		if(LoadingManager.instance && LoadingManager.instance.isLoading) {
			return;
		}

		// Fab Egg
		if(fabEggData.currentStageEggPos != Vector3.zero) {
			UpdateFabEgg();
		}
	}

	/// <summary>
	/// Trailer mode silences the music bus and takes combo-note levels from a chosen world. A world
	/// of 0 is treated as world 1, because the data array is indexed from world 1 as element 0.
	/// </summary>
	public void ToggleTrailerMode(bool on, int world) {
		trailerModeOn = on;
		mixer.SetFloat(MUSIC_MAIN, (trailerModeOn ? FADER_MIN : 0f));
		if(trailerModeOn) {
			if(world == 0) world = 1;
			mixer.SetFloat(COMBO_NOTES, sound.worldSoundData[world-1].comboNotesFaderVol);
		} else {
			if(currentWorldSound != null) {
				mixer.SetFloat(COMBO_NOTES, currentWorldSound.comboNotesFaderVol);
			}
		}
	}

	#endregion


	#region Fab Egg Loop

	/// <summary>
	/// Sets the whistle's volume and stereo pan from the player's distance to the egg, with a
	/// louder ceiling while the egg is held. With the defaults and no egg held, range is 2000 - 200
	/// = 1800, so at a distance of 1100 the volume is Lerp(0.8, 0, 1100/1800), about 0.31, panned
	/// about 61% toward the egg's side.
	/// </summary>
	private void UpdateFabEgg() {

		float range = (jCharInterface.instance.fabEggHeld ? fabEggData.distToMinVolumeWithEgg : fabEggData.distToMinVolume) - fabEggData.distToMaxVolume;
		float dist = Vector3.Distance(jCharInterface.instance._transform.position, fabEggData.currentStageEggPos);

		// Volume
		if(dist < fabEggData.distToMaxVolume) {
			fabEggBGMSource.volume = (jCharInterface.instance.fabEggHeld ? 1f : fabEggData.muffledVol);
			// Within full-volume range the sound is centred; beyond it the pan leans right when
			// the egg is to the player's right.
			fabEggBGMSource.panStereo = 0f;
		}
		else if (dist < fabEggData.distToMinVolume) {
			fabEggBGMSource.volume = Mathf.Lerp((jCharInterface.instance.fabEggHeld ? 1f : fabEggData.muffledVol), 0f, (dist) / range);
			fabEggBGMSource.panStereo = Mathf.Lerp(0f, jCharInterface.instance._transform.position.x < fabEggData.currentStageEggPos.x ? 1f : -1f, (dist) / range);
		}
		else {
			fabEggBGMSource.volume = 0f;
		}
	}

	#endregion

	#region Dragon Sounds

	/// <summary>
	/// Makes the next PlayLevel in Random style use the full band version.
	/// </summary>
	public void InitWorldSounds() {
		nextDragonIsFullBand = true;
	}

	/// <summary>
	/// Picks the world sound data, sets the combo fader and then, unless justSetup is true,
	/// restarts the level music in a chosen style and at a chosen start point.
	/// </summary>
	public void PlayLevel (bool justSetup = false) {
		bonusStabCounter = 0;

		bool foundOverride = false;
		// There is no break, so if several overrides match the current dragon name, the last one
		// in the list wins.
		foreach(var worldSoundOverride in sound.worldSoundOverrides) {
			if(jSpawnMangager.m_instance.currentDragonName == worldSoundOverride.dragonName) {
				currentWorldSound = worldSoundOverride;
				foundOverride = true;
			}
		}
		if(!foundOverride) {
			// The level editor resolves the world from the level name. A name outside World-1 to
			// World-6 leaves currentWorldSound as it was from an earlier call.
			if(LoadingManager.CurrentGameState == GameState.LevelEditor) {
				if(jSpawnMangager.m_instance.LevelName == "World-1") {
					currentWorldSound = sound.worldSoundData[0];
				} else if(jSpawnMangager.m_instance.LevelName == "World-2") {
					currentWorldSound = sound.worldSoundData[1];
				} else if(jSpawnMangager.m_instance.LevelName == "World-3") {
					currentWorldSound = sound.worldSoundData[2];
				} else if(jSpawnMangager.m_instance.LevelName == "World-4") {
					currentWorldSound = sound.worldSoundData[3];
				} else if(jSpawnMangager.m_instance.LevelName == "World-5") {
					currentWorldSound = sound.worldSoundData[4];
				} else if(jSpawnMangager.m_instance.LevelName == "World-6") {
					currentWorldSound = sound.worldSoundData[5];
				}
			} else {
				// currentWorld counts from 1, so world 1 maps to element 0.
				currentWorldSound = sound.worldSoundData[Singleton<LoadingManager>.instance.currentWorld-1];
			}
		}
		mixer.SetFloat(COMBO_NOTES, currentWorldSound.comboNotesFaderVol);

		if(justSetup) {
			return;
		}

		// Stop everything
		specialBGMSource.Stop();
		mainBGMSource.Stop();
		chipBGMSource.Stop();
		headBGMSource.Stop();
		chipHeadBGMSource.Stop();
		pauseBGMSource.Stop();
		fabEggBGMSource.Stop();

		// Load level music
		mainBGMSource.clip = currentWorldSound.levelFullBand;
		chipBGMSource.clip = currentWorldSound.levelChiptune;

		// Determine whether we play the chiptune version
		switch(OptionsSettings.musicStyle) {
			case MusicStyle.Random:
				// The forced full band play clears its flag, so only the first non-override level
				// after InitWorldSounds is guaranteed full band; later levels roll the dice.
				if(nextDragonIsFullBand && !foundOverride) {
					levelIsChiptune = false;
					nextDragonIsFullBand = false;
				} else {
					float chance = sound.chanceOfChiptune;
					if(Singleton<LoadingManager>.instance.currentWorld == 3) chance = sound.chanceOfChiptuneW3;
					else if(Singleton<LoadingManager>.instance.currentWorld == 5) chance = sound.chanceOfChiptuneW5;
					float rand = UnityEngine.Random.value;
					// Random.value is in [0, 1], so a chance of 0.25 picks chiptune about a
					// quarter of the time, and a chance of 1 always does.
					levelIsChiptune = rand <= chance;
				}
			break;
			case MusicStyle.FullBand:
				levelIsChiptune = false;
			break;
			case MusicStyle.Chiptune:
				levelIsChiptune = true;
			break;
		}
		mainBGMSource.pitch = 1f;
		chipBGMSource.pitch = 1f;
		mainBGMSource.volume = 1f;
		chipBGMSource.volume = 1f;
		// The chosen version's level and head faders go to their maximum and the other version's
		// faders go to -80 dB.
		mixer.SetFloat(LEVEL_FULL_BAND, levelIsChiptune ? FADER_MIN : faderMaxLevelFullBand);
		mixer.SetFloat(HEAD_FULL_BAND, levelIsChiptune ? FADER_MIN : faderMaxHeadFullBand);
		mixer.SetFloat(LEVEL_CHIPTUNE, levelIsChiptune ? faderMaxLevelChiptune : FADER_MIN);
		mixer.SetFloat(HEAD_CHIPTUNE, levelIsChiptune ? faderMaxHeadChiptune : FADER_MIN);

		// Start playing from the start?
		int skipStartTo = -1;
		// The first dragon of a world always starts the song from the beginning.
		if(Singleton<LoadingManager>.instance.firstDragonThisWorld) {
			// No!!!
		} else {
			// With one start point there is a 50% chance to jump to it. With two, dice below 0.3
			// picks the first, 0.3 to 0.6 picks the second, and otherwise playback starts at 0.
			// Arrays longer than two always start at 0.
			if(currentWorldSound.startTimeSamples != null && currentWorldSound.startTimeSamples.Length > 0) {
				float dice = UnityEngine.Random.value;
				if(currentWorldSound.startTimeSamples.Length == 1) {
					if(dice < 0.5f) {
						skipStartTo = 0;
					}
				} else if(currentWorldSound.startTimeSamples.Length == 2) {
					if(dice < 0.3f) {
						skipStartTo = 0;
					} else if(dice < 0.6f) {
						skipStartTo = 1;
					}
				}
			}
		}
		int startTime = 0;
    	if(skipStartTo > -1) {
    		startTime = currentWorldSound.startTimeSamples[skipStartTo];
    	}
    	// Both sources get the same sample offset so the two versions stay aligned.
    	mainBGMSource.timeSamples = startTime;
    	chipBGMSource.timeSamples = startTime;

		// Start Music
		mainBGMSource.Play();
		chipBGMSource.Play();

		// Fab Egg
		StartFabEggWhistle();

		// Skydive (dirty fade out)
		if(Singleton<LoadingManager>.instance.currentWorld == 5) {
			foreach(var skydiveSource in skydiveSources) {
				// In world 5, leftover skydive layers fade out as the level starts.
				skydiveSource.DOFade(0f, sound.skydiveFadeOutTime);
			}
		}
	}

	/// <summary>
	/// Clears the egg position first so Update stops tracking. It then plays the world's whistle
	/// only when the spawn manager reports an egg chunk, with the position built from the first
	/// stage segment.
	/// </summary>
	void StartFabEggWhistle() {
		fabEggData.currentStageEggPos = Vector3.zero;
		if(currentWorldSound.fabEggWhistle == null) {
			return;
		}

		fabEggBGMSource.clip = currentWorldSound.fabEggWhistle;
		fabEggBGMSource.loop = currentWorldSound.fabEggLoops;

		Vector3 posOffset;
		// A negative chunk means the active stage has no egg, so the whistle stays stopped.
		int chunk = jSpawnMangager.m_instance.GetActiveSceneFabEggChunk(out posOffset);
		if(chunk >= 0) {
			// The egg position starts at the left edge of the first stage segment and adds each
			// preceding chunk's length, with each x capped at NEXT_SEGMENT_LENGTH. For chunk 2
			// with chunk lengths of 4500 and 1200 in x, the egg sits at left + 3000 + 1200, plus
			// the reported offset.
			Vector3 pos = jSpawnMangager.m_instance.ActiveStage[0].Body.transform.GetChild(0).GetComponent<jBuilderSegement>().Left.position;
			if(chunk > 0) {
				Vector3 len0 = jSpawnMangager.m_instance.GetChunkLength(0);
				if(len0.x > NEXT_SEGMENT_LENGTH) {
					len0.x = NEXT_SEGMENT_LENGTH;
				}
				pos += len0;
				if(chunk > 1) {
					Vector3 len1 = jSpawnMangager.m_instance.GetChunkLength(1);
					if(len1.x > NEXT_SEGMENT_LENGTH) {
						len1.x = NEXT_SEGMENT_LENGTH;
					}
					pos += len1;
				}
			}
			pos += posOffset;
			fabEggData.currentStageEggPos = pos;
			// Starts silent; Update raises the volume on the next frame based on distance.
			fabEggBGMSource.volume = 0f;
			fabEggBGMSource.pitch = 1f;
			fabEggBGMSource.Play();
		}
	}

	public void PlayFalling() {
		// Skydive (dirty fade out)
		foreach(var skydiveSource in skydiveSources) {
			skydiveSource.DOFade(0f, sound.skydiveFadeOutTime);
		}
		// The landing sound goes on the special BGM source, replacing anything already playing
		// there.
		PlaySpecialBGM(sound.sfxLanding);
	}

	/// <summary>
	/// Starts up to three skydive layers at once: the current world and the next two. Only the
	/// first is faded in, and the others play silently so later crossfades meet them in time. In
	/// world 2 the layers are worlds 2, 3 and 4; from world 3 on, the missing layers are left
	/// without a clip.
	/// </summary>
	public void PlaySkydive() {
		currentWorldSound = sound.worldSoundData[Singleton<LoadingManager>.instance.currentWorld-1];
		currentSkydiveSource = 0;

		// Stop head music
		headBGMSource.DOFade(0f, sound.skydiveFadeInTime);
		chipHeadBGMSource.DOFade(0f, sound.skydiveFadeInTime);
		foreach(var skydiveSource in skydiveSources) {
			skydiveSource.Stop();
			skydiveSource.pitch = 1f;
			skydiveSource.volume = 0f;
		}

		skydiveSources[0].clip = currentWorldSound.skydive;
		// currentWorld + 1 - 1 is the data index of the next world; this layer is only set for
		// worlds 1 to 3.
		if(Singleton<LoadingManager>.instance.currentWorld < 4) {
			skydiveSources[1].clip = sound.worldSoundData[(Singleton<LoadingManager>.instance.currentWorld+1)-1].skydive;
		} else {
			skydiveSources[1].clip = null;
		}
		if(Singleton<LoadingManager>.instance.currentWorld < 3) {
			skydiveSources[2].clip = sound.worldSoundData[(Singleton<LoadingManager>.instance.currentWorld+2)-1].skydive;
		} else {
			skydiveSources[2].clip = null;
		}

		foreach(var skydiveSource in skydiveSources) {
			if(skydiveSource.clip != null) {
				skydiveSource.Play();
			}
		}
		skydiveSources[0].DOFade(1f, sound.skydiveFadeInTime);
	}

	/// <summary>
	/// Fades the current skydive layer out and the next one in, wrapping to the first layer after
	/// the last. In worlds 4 and 5 the target layer had no clip from PlaySkydive, so it is loaded
	/// with the following world's skydive clip and started here.
	/// </summary>
	public void CrossfadeToNextWorld(float fadeTime) {
		AudioSource fadeFrom = skydiveSources[currentSkydiveSource];
		int nextIndex = currentSkydiveSource + 1;
		if(nextIndex >= skydiveSources.Length) {
			nextIndex = 0;
		}
		AudioSource fadeTo = skydiveSources[nextIndex];

		fadeFrom.DOFade(0f, fadeTime).SetEase(sound.crossfadeCurve);
		if(Singleton<LoadingManager>.instance.currentWorld == 4) {
			fadeTo.clip = sound.worldSoundData[4].skydive;
			fadeTo.Play();
		}
		else if(Singleton<LoadingManager>.instance.currentWorld == 5) {
			fadeTo.clip = sound.worldSoundData[5].skydive;
			fadeTo.Play();
		}
		fadeTo.DOFade(1f, fadeTime).SetEase(sound.crossfadeCurve);

		currentSkydiveSource = nextIndex;
	}

	/// <summary>
	/// Fades out the level music and whistle and starts both head-music versions from the
	/// beginning, heard through the faders PlayLevel set. Outside the editor it uses whatever world
	/// data the last PlayLevel or PlaySkydive selected.
	/// </summary>
	public void PlayHeadMusic(float _fadeTime = 2f) {
		int world = Singleton<LoadingManager>.instance.currentWorld;
		if(LoadingManager.CurrentGameState == GameState.LevelEditor) {
			if(jSpawnMangager.m_instance.LevelName == "World-1") {
				currentWorldSound = sound.worldSoundData[0];
			} else if(jSpawnMangager.m_instance.LevelName == "World-2") {
				currentWorldSound = sound.worldSoundData[1];
			} else if(jSpawnMangager.m_instance.LevelName == "World-3") {
				currentWorldSound = sound.worldSoundData[2];
			} else if(jSpawnMangager.m_instance.LevelName == "World-4") {
				currentWorldSound = sound.worldSoundData[3];
			} else if(jSpawnMangager.m_instance.LevelName == "World-5") {
				currentWorldSound = sound.worldSoundData[4];
			} else if(jSpawnMangager.m_instance.LevelName == "World-6") {
				currentWorldSound = sound.worldSoundData[5];
			}
		}

		if(world == 6) {
			Singleton<LoadingManager>.instance.endingsAudioSource.DOFade(0f, 1f);
		}

		mainBGMSource.DOFade(0f, _fadeTime);
		chipBGMSource.DOFade(0f, _fadeTime);
		// Dropping the egg and clearing its position stops UpdateFabEgg, so the whistle fade is
		// not overridden every frame.
		jCharInterface.instance.fabEggHeld = false;
		fabEggData.currentStageEggPos = Vector3.zero;
		fabEggBGMSource.DOFade(0f, _fadeTime);
		headBGMSource.Stop();
		chipHeadBGMSource.Stop();
		headBGMSource.clip = currentWorldSound.headFullBand;
		chipHeadBGMSource.clip = currentWorldSound.headChiptune;
		headBGMSource.pitch = 1f;
		chipHeadBGMSource.pitch = 1f;
		headBGMSource.loop = false;
		chipHeadBGMSource.loop = false;
		headBGMSource.volume = 1f;
		chipHeadBGMSource.volume = 1f;
		headBGMSource.Play();
		chipHeadBGMSource.Play();
	}

	/// <summary>
	/// A fade of 0 leaves the level's chosen style audible and a fade of 1 switches fully to the
	/// other style, for both level and head music. With a linear curve and a full band level, a
	/// fade of 0.25 puts full band at Lerp(-80, 0, 0.75) = -20 dB and chiptune at -60 dB.
	/// </summary>
	public void SetChiptuneFade(float fade) {
		float fullBandFader = Mathf.Lerp(FADER_MIN, faderMaxLevelFullBand, sound.crossfadeCurve.Evaluate(1f-fade));
		float chiptuneFader = Mathf.Lerp(FADER_MIN, faderMaxLevelChiptune, sound.crossfadeCurve.Evaluate(fade));
		mixer.SetFloat(LEVEL_FULL_BAND, levelIsChiptune ? chiptuneFader : fullBandFader);
		mixer.SetFloat(LEVEL_CHIPTUNE, levelIsChiptune ? fullBandFader : chiptuneFader);

		float headFullBandFader = Mathf.Lerp(FADER_MIN, faderMaxHeadFullBand, sound.crossfadeCurve.Evaluate(1f-fade));
		float headChiptuneFader = Mathf.Lerp(FADER_MIN, faderMaxHeadChiptune, sound.crossfadeCurve.Evaluate(fade));
		mixer.SetFloat(HEAD_FULL_BAND, levelIsChiptune ? headChiptuneFader : headFullBandFader);
		mixer.SetFloat(HEAD_CHIPTUNE, levelIsChiptune ? headFullBandFader : headChiptuneFader);
	}
		
	/// <summary>
	/// Pausing freezes every music, skydive, growl and smash source, as well as the loader's menu
	/// and ending sources, and can start a separate pause track. Resuming unpauses all of them and
	/// stops that track.
	/// </summary>
	public void PauseMusic(bool _bPause, bool playPauseBGM = false) {
		if(_bPause) {
			mainBGMSource.Pause();
			headBGMSource.Pause();
			chipBGMSource.Pause();
			chipHeadBGMSource.Pause();
			fabEggBGMSource.Pause();
			specialBGMSource.Pause();
			downSmashSource.Pause();
			Singleton<LoadingManager>.instance.mainMenuAudioSource.Pause();
			Singleton<LoadingManager>.instance.endingsAudioSource.Pause();
			foreach(var source in skydiveSources) {
				source.Pause();
			}
			foreach(var source in dragonGrowlSources) {
				source.Pause();
			}
			if(playPauseBGM && sound.bgmPause != null) {
				pauseBGMSource.clip = sound.bgmPause;
				pauseBGMSource.volume = 1f;
				pauseBGMSource.pitch = 1f;
				pauseBGMSource.Play();
			}
		} else {
			mainBGMSource.UnPause();
			headBGMSource.UnPause();
			chipBGMSource.UnPause();
			chipHeadBGMSource.UnPause();
			fabEggBGMSource.UnPause();
			specialBGMSource.UnPause();
			downSmashSource.UnPause();
			Singleton<LoadingManager>.instance.mainMenuAudioSource.UnPause();
			Singleton<LoadingManager>.instance.endingsAudioSource.UnPause();
			foreach(var source in skydiveSources) {
				source.UnPause();
			}
			foreach(var source in dragonGrowlSources) {
				source.UnPause();
			}
			if(pauseBGMSource.isPlaying) {
				pauseBGMSource.Stop();
			}
		}
	}

	public void PauseHeadMusic() {
		headBGMSource.Pause();
		chipHeadBGMSource.Pause();
	}

	public void UnPauseHeadMusic() {
		headBGMSource.UnPause();
		chipHeadBGMSource.UnPause();
	}

	// Fade out level music & play the warp sfx
	public void PlayWarpSFX() {
		mainBGMSource.DOFade(0f, sound.warpFadeTime);
		chipBGMSource.DOFade(0f, sound.warpFadeTime);
		fabEggBGMSource.DOFade(0f, sound.warpFadeTime);
		PlaySpecialSFX(sound.sfxWarp, true);
	}

	public void EndWarpSFX() {
		// The source is stopped once the fade ends, so the looping warp sound does not keep
		// playing at zero volume.
		specialSFXSource.DOFade(0f, sound.warpFadeTime).OnComplete(specialSFXSource.Stop);
	}

	/// <summary>
	/// Uses unscaled time so the pitch keeps moving when the time scale is slowed or zero. Lerp
	/// clamps, so the last pass, where timer exceeds lerpTime, lands exactly on endPitch. Music
	/// sources start from the main source's current pitch, while skydive layers always start from
	/// 1.
	/// </summary>
	private IEnumerator LerpMusicPitch(float lerpTime = 3f, float endPitch = 0.2f) {
		float fromPitch = mainBGMSource.pitch;
		float timer = 0f;
		while(timer <= lerpTime) {
			yield return null;
			timer += Time.unscaledDeltaTime;
			float pitch = Mathf.Lerp(fromPitch, endPitch, timer/lerpTime);
			mainBGMSource.pitch = pitch;
			headBGMSource.pitch = pitch;
			chipBGMSource.pitch = pitch;
			chipHeadBGMSource.pitch = pitch;
			fabEggBGMSource.pitch = pitch;
			Singleton<LoadingManager>.instance.endingsAudioSource.pitch = pitch;
			float skydivePitch = Mathf.Lerp(1f, endPitch, timer/lerpTime);
			foreach(var skydiveSource in skydiveSources) {
				skydiveSource.pitch = skydivePitch;
			}
		}
	}

	public void PlayDead() {
		// Reverb and snapshots are cleared quickly so the pitch drop is heard on a dry, neutral
		// mix.
		ExitChemoCave(0.1f);
		ExitSnapshots(0.1f);
		StartCoroutine(LerpMusicPitch(3f, 0.2f));
	}

	public void PlayRevive() {
		StartCoroutine(LerpMusicPitch(3f, 1f));
	}

	/// <summary>
	/// Both head versions are moved to the same time and restarted, keeping them in step.
	/// </summary>
	public void SetHeadMusicTime(float time) {
		headBGMSource.time = time;
		chipHeadBGMSource.time = time;
		headBGMSource.Play();
		chipHeadBGMSource.Play();
	}

	/// <summary>
	/// The tweens on the game's sources ignore the time scale, so the fade still completes while
	/// paused. The menu and ending sources fade on scaled time.
	/// </summary>
	public void FadeOutAllMusic(float fadeTime = 0.5f, bool includingMainMenu = false, bool includingEnding = false) {
		mainBGMSource.DOFade(0f, fadeTime).SetUpdate(true);
		headBGMSource.DOFade(0f, fadeTime).SetUpdate(true);
		fabEggBGMSource.DOFade(0f, fadeTime).SetUpdate(true);
		chipBGMSource.DOFade(0f, fadeTime).SetUpdate(true);
		chipHeadBGMSource.DOFade(0f, fadeTime).SetUpdate(true);
		foreach(var skydiveSource in skydiveSources) {
			skydiveSource.DOFade(0f, fadeTime).SetUpdate(true);
		}
		if(includingMainMenu) {
			Singleton<LoadingManager>.instance.mainMenuAudioSource.DOFade(0f, fadeTime);
		}
		if(includingEnding) {
			Singleton<LoadingManager>.instance.endingsAudioSource.DOFade(0f, fadeTime);
		}
	}

	/// <summary>
	/// Stops the other music and chooses what the ending source plays. The crash case in world 5
	/// for a non-pacifist driller plays the crash clip on the special source and loads world 6's
	/// level track. A pacifist non-crash ending in world 5 or 6 also gets that track. Every other
	/// case gets the crash clip or the ending song. The ending source always plays once, at pitch
	/// 1.
	/// </summary>
	public void PlayEndingSong(bool justCrashSFX = false) {
		mainBGMSource.Stop();
		specialBGMSource.Stop();
		chipBGMSource.Stop();
		pauseBGMSource.Stop();
		Singleton<LoadingManager>.instance.mainMenuAudioSource.Stop();
		Singleton<LoadingManager>.instance.endingsAudioSource.Stop();
		headBGMSource.DOFade(0f, 2f);
		chipHeadBGMSource.DOFade(0f, 2f);
		if(justCrashSFX && Singleton<LoadingManager>.instance.currentWorld == 5 && jCharInterface.instance.driller && !jCharInterface.instance.pacifist) {
			PlaySpecialBGM(sound.killIjeoma, sound.killIjeomaVol);
			Singleton<LoadingManager>.instance.endingsAudioSource.clip = sound.worldSoundData[5].levelFullBand;
			Singleton<LoadingManager>.instance.endingsAudioSource.volume = 1f;
		} else {
			if(!justCrashSFX && jCharInterface.instance.pacifist && (Singleton<LoadingManager>.instance.currentWorld == 5 ||Singleton<LoadingManager>.instance.currentWorld == 6)) {
				Singleton<LoadingManager>.instance.endingsAudioSource.clip = sound.worldSoundData[5].levelFullBand;
				Singleton<LoadingManager>.instance.endingsAudioSource.volume = 1f;
			} else {
				Singleton<LoadingManager>.instance.endingsAudioSource.clip = justCrashSFX ? sound.killIjeoma : sound.endingSong;
				Singleton<LoadingManager>.instance.endingsAudioSource.volume = justCrashSFX ? sound.killIjeomaVol : sound.endingSongVol;
			}
		}
		LoadingManager.instance.endingsAudioSource.pitch = 1f;
		LoadingManager.instance.endingsAudioSource.loop = false;
		LoadingManager.instance.endingsAudioSource.Play();
	}

	public void SetLevelMusicVolumePercent(float volPercent) {
		if(DebugControlManager.instance!=null && trailerModeOn) return;
		// The percentage maps linearly onto decibels, so 0.5 gives -40 dB.
		float dB = Mathf.Lerp(FADER_MIN, 0f, volPercent);
		mixer.SetFloat(LEVEL_MUSIC, dB);
	}

	#endregion

	#region Environment SFX

	/// <summary>
	/// Returns to the neutral mix and clears every snapshot flag, so the next Enter or Set call
	/// transitions again.
	/// </summary>
	public void ExitSnapshots(float transitionTime = 0.5f) {
		neutralSnapshot.TransitionTo(transitionTime);
		pocketSectionSnapshotOn = false;
		blackAndWhiteSnapshotOn = false;
		chomboSnapshotOn = false;
	}

	public void EnterChemoCave(float transitionTime = 4.0f) {
		// Tweens the exposed reverb parameter over time instead of setting it at once.
		mixer.DOSetFloat(REVERB, caveReverbAmt, transitionTime);
	}

	public void ExitChemoCave(float transitionTime = 3.0f) {
		mixer.DOSetFloat(REVERB, FADER_MIN, transitionTime);
	}

	/// <summary>
	/// The snapshot flags stop repeated calls from restarting the same transition.
	/// </summary>
	bool pocketSectionSnapshotOn = false;
	public void EnterPocketSection(float transitionTime = 0.5f) {
		if(!pocketSectionSnapshotOn) {
			pocketSectionSnapshot.TransitionTo(transitionTime);
		}
		pocketSectionSnapshotOn = true;
	}

	bool blackAndWhiteSnapshotOn = false;
	public void SetBlackAndWhiteSnapshot(float transitionTime = 0.5f) {
		// The pocket-section snapshot takes priority: black-and-white and chombo are ignored while
		// it is on.
		if(!pocketSectionSnapshotOn) {
			if(!blackAndWhiteSnapshotOn) {
				blackAndWhiteSnapshot.TransitionTo(transitionTime);
			}
			blackAndWhiteSnapshotOn = true;
		}
	}

	bool chomboSnapshotOn = false;
	public void SetChomboSnapshot(float transitionTime = 0.5f) {
		if(!pocketSectionSnapshotOn) {
			if(!chomboSnapshotOn) {
				chomboSnapshot.TransitionTo(transitionTime);
			}
			chomboSnapshotOn = true;
		}
	}

	/// <summary>
	/// Ends the black-and-white and chombo effects by returning to the pocket-section snapshot if
	/// it is on, or to neutral otherwise.
	/// </summary>
	public void EndJuiceSnapshots() {
		if(pocketSectionSnapshotOn) {
			pocketSectionSnapshot.TransitionTo(0.5f);
		} else {
			neutralSnapshot.TransitionTo(0.5f);
		}
		blackAndWhiteSnapshotOn = false;
		chomboSnapshotOn = false;
	}

	#endregion

	#region Player SFX
	public void PlayMiscOneShot(AudioClip clip, float vol=1f) {
		miscOneShotsSource.PlayOneShot(clip, vol);
	}

	public void PlayMiscOneShot(SoundSettings.SFX sfx) {
		sfx.Play(miscOneShotsSource);
	}

	public void PlayBlockBreakSFX() {
		sound.sfxBreakBlocks.Play(miscOneShotsSource);		
	}

	public void PlayBigLandingSFX() {
		// Plays the block-break clip twice: once at the sfxBigLanding volume and once with its own
		// SFX settings.
		miscOneShotsSource.PlayOneShot(sound.sfxBreakBlocks.clip, sound.sfxBigLanding);
		sound.sfxBreakBlocks.Play(miscOneShotsSource);
	}

	public void PlayKillDragonSFX() {
		PlaySpecialBGM(sound.sfxKillDragon, false);
	}

	public void PlayGetToothSFX() {
		PlayMiscOneShot(sound.sfxGetTooth);
	}

	/// <summary>
	/// Shared by many callers; each call stops and replaces whatever was on the special BGM source.
	/// </summary>
	public void PlaySpecialBGM(AudioClip clip, float vol=1f, bool loop=false) {
		specialBGMSource.Stop();
		specialBGMSource.loop = loop;
		specialBGMSource.clip = clip;
		specialBGMSource.volume = vol;
		specialBGMSource.pitch = 1f;
		specialBGMSource.Play();
	}
		
	public void PlaySpecialBGM(SoundSettings.SFX sfx, bool loop = false) {
		PlaySpecialBGM(sfx.clip, sfx.volume, loop);
	}

	public void PlaySpecialSFX(AudioClip clip, float vol=1f, bool loop=false) {
		specialSFXSource.Stop();
		specialSFXSource.loop = loop;
		specialSFXSource.clip = clip;
		specialSFXSource.volume = vol;
		specialSFXSource.pitch = 1f;
		specialSFXSource.Play();
	}

	public void PlaySpecialSFX(SoundSettings.SFX sfx, bool loop = false) {
		PlaySpecialSFX(sfx.clip, sfx.volume, loop);
	}

	public void PlayPauseMenuSelectSFX() {
		menuAudioSource.PlayOneShot(sound.sfxPauseSelector.clip, sound.sfxPauseSelector.volume);
	}

	public void PlayPauseMenuConfirmSFX() {
		menuAudioSource.PlayOneShot(sound.sfxPauseConfirm.clip, sound.sfxPauseConfirm.volume);
	}

	public void PlayFabEggCompletedSFX() {
		PlaySpecialSFX(sound.sfxCompleteFabEgg);
	}

	/// <summary>
	/// Full volume inside innerRadius, silence beyond outerRadius, and a scale from sfxMinMult up
	/// to 1 between them. With radii of 100 and 150 at a distance of 125, the multiplier is
	/// Lerp(0.1, 1, 25/50) = 0.55. Nothing plays when the volume works out to 0.
	/// </summary>
	public void PlaySFXWithDist(AudioClip clip, Vector3 fromPos, float baseVol=1f, float outerRadius=150f, float innerRadius=100f) {
		float vol = 0;
		float distMult = 1f;
		float dist = Vector3.Distance(jCharInterface.instance.transform.position, fromPos);
		if(dist < innerRadius) {
			vol = baseVol;
		} else if(dist < outerRadius) {
			float distLeft = outerRadius - dist;
			distMult = Mathf.Lerp(sfxMinMult, 1f, distLeft / (outerRadius-innerRadius));
			vol = baseVol * distMult;
		}
		if(vol > 0) {
			miscOneShotsSource.PlayOneShot(clip, vol);
		}
	}

	public void PlayComboSFX(int comboCounter) {
		// In trailer mode the notes come from a debug-chosen world, and world 0 uses the shadow
		// sequence instead.
		if(DebugControlManager.instance!=null && trailerModeOn) {
			if(DebugControlManager.instance.trailerModeSFXWorld == 0) {
				PlayShadowComboSFX();
			} else {
				comboNotesSource.PlayOneShot(sound.worldSoundData[DebugControlManager.instance.trailerModeSFXWorld-1].comboNotes[(comboCounter-1) % sound.worldSoundData[DebugControlManager.instance.trailerModeSFXWorld-1].comboNotes.Length]);
			}
			return;
		}
		if(currentWorldSound.comboNotes.Length > 0) {
			// The counter starts at 1 and wraps over the notes: with 4 notes, combo 5 plays the
			// first note again.
			comboNotesSource.PlayOneShot(currentWorldSound.comboNotes[(comboCounter-1) % currentWorldSound.comboNotes.Length]);
		}
	}

	public void PlayHealSFX() {
		comboNotesSource.PlayOneShot(sound.sfxHeal.clip, sound.sfxHeal.volume);
	}

	int shadowComboCounter = 0;
	/// <summary>
	/// Steps through the shadow sounds and then repeats the last one until ResetShadowCounter is
	/// called.
	/// </summary>
	public void PlayShadowComboSFX() {
		comboNotesSource.PlayOneShot(sound.shadowComboSounds[shadowComboCounter]);
		shadowComboCounter++;
		if(shadowComboCounter >= sound.shadowComboSounds.Length) {
			shadowComboCounter = sound.shadowComboSounds.Length - 1;
		}
	}
	public void ResetShadowCounter() {
		shadowComboCounter = 0;
	}

	public void PlayStabSFX() {
		if(currentWorldSound.stabSFX != null && currentWorldSound.stabSFX.Length > 0) {
			// The integer Range excludes its upper bound, so every stab clip can be picked.
			int rand = UnityEngine.Random.Range(0, currentWorldSound.stabSFX.Length);
			jCharInterface.instance._audioSource.PlayOneShot(currentWorldSound.stabSFX[rand], 1f);
		}
	}

	public void PlayBonusStabSFX() {
		AudioClip[] stabs = currentWorldSound.comboNotes;
		if(stabs.Length > 0) {
			// Bonus stabs walk the combo notes in order at half volume and wrap back to the first.
			comboNotesSource.PlayOneShot(stabs[bonusStabCounter], 0.5f);
			bonusStabCounter++;
			if(bonusStabCounter >= stabs.Length) {
				bonusStabCounter = 0;
			}
		}
	}

	/// <summary>
	/// Growls rotate through a pool of sources so overlapping growls do not cut each other off.
	/// With three sources, the fourth growl reuses the first.
	/// </summary>
	int nextGrowlIndex = 0;
	public void PlayDragonGrowlSFX(SoundSettings.SFX sfx, float volScale = 1f) {
		dragonGrowlSources[nextGrowlIndex].loop = false;
		dragonGrowlSources[nextGrowlIndex].Stop();
		dragonGrowlSources[nextGrowlIndex].clip = sfx.clip;
		dragonGrowlSources[nextGrowlIndex].volume = sfx.volume * volScale;
		dragonGrowlSources[nextGrowlIndex].Play();
		nextGrowlIndex++;
		if(nextGrowlIndex >= dragonGrowlSources.Length) {
			nextGrowlIndex = 0;
		}
	}

	public void StopAllGrowlSFX(float fadeTime = 2f) {
		foreach(var growlSource in dragonGrowlSources) {
			growlSource.DOFade(0, fadeTime);
		}
	}

	int powerupCount = 0;

	/// <summary>
	/// An optional extra effect plays first. Egg pickups use their own sound without advancing the
	/// cycle, and other powerups step through the powerup sounds, wrapping at the end.
	/// </summary>
	public void PlayPowerupSFX(bool egg = false, SoundSettings.SFX specialFX = null) {
		if(specialFX != null) {
			specialFX.Play(powerupSource);
		}
		if(egg) {
			sound.sfxEgg.Play(powerupSource);
		} else {
			sound.sfxPowerups[powerupCount].Play(powerupSource);
			powerupCount++;
			if(powerupCount >= sound.sfxPowerups.Length) {
				powerupCount = 0;
			}
		}
	}

	Coroutine downSmashSFXRoutine;
	bool doingDownSmashSFX = false;
	/// <summary>
	/// Restarts the sequence from the burst if it is already running. The flag lets
	/// StopDownSmashSFX ignore calls when nothing was started.
	/// </summary>
	public void StartDownSmashSFX() {
		doingDownSmashSFX = true;
		if(downSmashSFXRoutine != null) {
			StopCoroutine(downSmashSFXRoutine);
		}
		downSmashSFXRoutine = StartCoroutine(DownSmashSFX());
	}
	/// <summary>
	/// Plays the burst and the start clip, waits frame by frame until the start clip ends, and then
	/// switches to the looping clip.
	/// </summary>
	private IEnumerator DownSmashSFX() {
		PlayMiscOneShot(downSmashSFXBurst);
		downSmashSource.clip = downSmashSFXStart;
		downSmashSource.loop = false;
		downSmashSource.volume = 1f;
		downSmashSource.Play();
		do {
			yield return null;
		} while(downSmashSource.isPlaying);
		downSmashSource.clip = downSmashSFXLoop;
		downSmashSource.loop = true;
		downSmashSource.Play();
	}
	/// <summary>
	/// Cancels the sequence wherever it is and plays the end clip once.
	/// </summary>
	public void StopDownSmashSFX() {
		if(!doingDownSmashSFX) return;
		if(downSmashSFXRoutine != null) {
			StopCoroutine(downSmashSFXRoutine);
		}
		downSmashSource.Stop();
		downSmashSource.clip = downSmashSFXEnd;
		downSmashSource.loop = false;
		downSmashSource.Play();
		doingDownSmashSFX = false;
	}
	public void PlayDownSmashHitSFX() {
		downSmashSource.PlayOneShot(sound.sfxBreakBlocks.clip, sound.sfxDownsmashVol);
	}

	Coroutine drillSFXRoutine;
	bool doingDrillSFX = false;
	/// <summary>
	/// The drill shares downSmashSource with down smash, so starting either one interrupts the
	/// other.
	/// </summary>
	public void StartDrillSFX() {
		doingDrillSFX = true;
		if(drillSFXRoutine != null) {
			StopCoroutine(drillSFXRoutine);
		}
		drillSFXRoutine = StartCoroutine(DrillSFX());
	}
	float savedDownsmashVol = 1f;
	/// <summary>
	/// Saves the source's volume before dropping it to 0.15 for the drill; StopDrillSFXCo restores
	/// it.
	/// </summary>
	private IEnumerator DrillSFX() {
		savedDownsmashVol = downSmashSource.volume;
		downSmashSource.clip = sfxDrillStart;
		downSmashSource.loop = false;
		downSmashSource.volume = 0.15f;
		downSmashSource.Play();
		do {
			yield return null;
		} while(downSmashSource.isPlaying);
		downSmashSource.clip = sfxDrillLoop;
		downSmashSource.loop = true;
		downSmashSource.Play();
	}
	public void StopDrillSFX() {
		if(!doingDrillSFX) return;
		StartCoroutine(StopDrillSFXCo());
	}
	/// <summary>
	/// Plays the drill end clip, then waits one frame and for the clip to finish before restoring
	/// the saved volume. The flag is cleared right away, so a second stop call during the end clip
	/// does nothing.
	/// </summary>
	private IEnumerator StopDrillSFXCo() {
		if(drillSFXRoutine != null) {
			StopCoroutine(drillSFXRoutine);
		}
		downSmashSource.Stop();
		downSmashSource.clip = sfxDrillEnd;
		downSmashSource.loop = false;
		downSmashSource.Play();
		doingDrillSFX = false;
		yield return null;
		while(downSmashSource.isPlaying) {
			yield return null;
		}
		downSmashSource.volume = savedDownsmashVol;
	}

	#endregion

	#region Settings
	/// <summary>
	/// The slider runs from 0 to 10 and maps linearly from -80 to 0 dB, so 5 gives -40 dB. Lerp
	/// clamps, so values above 10 stay at 0 dB.
	/// </summary>
	public void SetMusicVol(int iVol) {
		float dB = Mathf.Lerp(FADER_MIN, faderMaxLevelChiptune, (float)(iVol/10f));
		mixer.SetFloat(MUSIC_MAIN, dB);
	}

	public void SetSFXVol(int iVol) {
		float dB = Mathf.Lerp(FADER_MIN, faderMaxLevelChiptune, (float)(iVol/10f));
		mixer.SetFloat(SFX_MAIN, dB);
	}
	#endregion

}
