/*
 * Drives the game's on-screen interface from a single MonoBehaviour whose static m_Instance is set
 * in Awake and cleared in OnDestroy. Three serializable nested classes hold the inspector
 * references. UI_HUD animates the heart, eggs, mini-map progress marker, dragon health squiggle,
 * hourglass, altimeter and score, UI_Pause lays out the pause menu inventory, and UI_Overlay holds
 * the level transition covers and white screen. Each frame, Update reads Rewired input and routes
 * it either to the pause menu or to the quit confirmation while paused, clips the boss fade
 * squiggle, and fires a queued pause once pausing is enabled again. Pausing stores and zeroes
 * Time.timeScale and pauses all DOTween tweens, then restores both on resume. The nested classes
 * are not MonoBehaviours, so their coroutines are started on jCharInterface.instance, lblScore or
 * the outer component.
 */
using System;
using System.Collections;
using DG.Tweening;
using LanteRia;
using Rewired;
using tk2dRuntime.TileMap;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Global (hence the J- prefix) script that handles most UI related stuff.  Since the
/// UI stuff is a bit unique (when compared to the rest of the game), we use statics and
/// singleton like references here.  'm_Instance' can be accessed from anywhere.
/// </summary>
public class jUIControl : MonoBehaviour
{
    /// <summary>
    /// The enum used for pausing the game
    /// </summary>
    public enum PauseMode
    {
        /// <summary>
        /// PauseEnabled lets PauseGame toggle at once. PauseQueue stores the request so Update can
        /// replay it as a pause when the mode is PauseEnabled again. PauseDisabled drops requests
        /// unless they come from app focus, which queue one and switch the mode to PauseQueue.
        /// </summary>
        PauseEnabled = 0,
        PauseQueue,
        PauseDisabled
    }

    /// <summary>
    /// The different selections that can be made in the pause menu
    /// </summary>
    public enum PauseSelection
    {
        /// <summary>
        /// The values 0 to 2 are also the vertical order of the menu. PauseMenuInputUpdate steps
        /// this number by one and wraps it using the Enum.GetValues length, so adding or reordering
        /// values changes both navigation and wrap-around.
        /// </summary>
        Resume = 0,
        Options,
        Quit
    }

    #region H_U_D

    /// <summary>
    /// Unity serializes it inside jUIControl's inspector. It has no MonoBehaviour of its own, so
    /// coroutines such as StartLevelUI and EndLevel must be started by a component, as
    /// jUIControl.StartLevelUI does.
    /// </summary>
    [Serializable]
    public class UI_HUD
    {
        public GameObject myPanel;
        /// <summary>
        /// ShowSkydiveChecklist compares this with
        /// jCharInterface.instance.movement.distanceToNextWorld. The checklist appears only when
        /// more than this distance remains, unless the caller forces it.
        /// </summary>
        public float checklistDistToNextWorldCutoff = 1000f;

        [Header("HEART")]
        public tk2dSpriteAnimator heartAnimator;
        /// <summary>
        /// Assigned in Awake from the tk2dSprite on heartAnimator's object, so it stays null until
        /// Awake has run.
        /// </summary>
        public tk2dSprite heartSprite { get; set; } // the picture displaying the current amount of HP available
        public tk2dSprite heartStandaloneSprite; // detached heart sprite for special sequences
        /// <summary>
        /// MatchHUDStyleToSettings and ShowWholeUI put both heart sprites on this layer. The Pro
        /// style moves them to proHeartLayer while the UI camera is switched off.
        /// </summary>
        public int normalLayer;
        public int proHeartLayer;

        [Header("EGGS")]
        public tk2dSpriteAnimator[] eggAnims;
        public tk2dSprite[] eggFilledSprites;
        [HideInInspector]
        public UIAnimEvents[] eggAnimEvents;
        [HideInInspector]
        public bool[] eggsFilled;
        public float eggFadeOutTime = 0.5f;
        public float eggIntroStaggerTime = 0.33f;
        public float eggFadeTime = 0.25f;
        /// <summary>
        /// Added once per filled egg in DoEggFeedbackIfFilled. With three filled eggs the feedback
        /// starts at 0, 0.1 and 0.2 seconds.
        /// </summary>
        private float eggFeedbackDelay = 0.1f;

        [Header("MINI-MAP DRAGON")]
        public Animator dragonAnimator;
        public tk2dSpriteAnimator dragon2dAnim;
        /// <summary>
        /// Taken in Awake from the object that holds HurtTween. WaitAndDanger and StopBeatingHeart
        /// tween its color.
        /// </summary>
        public UITexture hurtTex { get; set; }
        public tk2dClippedSprite squiggleSprite;
        public tk2dClippedSprite squiggleFade;
        public GameObject squiggleSil;
        public Color pacifistColor = Color.green;
        public Color deathColor = Color.red;
        [HideInInspector]
        public MeshRenderer playerAnimRenderer;
        /// <summary>
        /// Read every frame by Update during BOSS movement and clipped into squiggleFade with the
        /// same formula SetDragonHP uses. 100 gives a clip x of 0.3 and 0 gives 1.0.
        /// </summary>
        public float FadeHP = 100.0f;

        [Header("HEAD SEQUENCE")]
        public HeadSequenceMeter headSequenceMeter;

        public tk2dSprite hourglassBase;
        public tk2dClippedSprite hourglassTop;
        public tk2dClippedSprite hourglassBottom;

        [Header("MINI-MAP PLAYER")]
        public Animator playerAnimator;
        public tk2dSpriteAnimator player2dAnim;
        public GameObject playerTFAnim;
        public Animation progressAnim;
        /// <summary>
        /// Handle to the "Player-Move 1" clip state. StartProgress sets its speed to zero so the
        /// clip never advances by itself, and only normalizedTime written by ProgressBarUpdate
        /// moves the marker.
        /// </summary>
        private AnimationState ProgressState;
        private bool progressbarUpdating = true;
        /// <summary>
        /// When true, progress is timeProgress over timeLengthOfCurrentDragon in seconds. Otherwise
        /// it is the distance from start over lengthOfCurrentDragon. ProgressReset picks the mode.
        /// </summary>
        private bool timeBasedProgress;
        private float timeProgress;
        private float lengthOfCurrentDragon;
        private float timeLengthOfCurrentDragon;

        [Header("SKYDIVE")]
        public Animator altimeterAnimator;
        public tk2dSpriteAnimator alt2dAnim;
        public Animator altDotAnimator;
        public Animator earthAnimator;
        public tk2dSpriteAnimator earth2dAnim;
        public Transform[] altSegments;
        public SkydiveChecklist skydiveChecklist;
        private const float OFFSCREEN_DIST = 377f;

        [Header("SCORE")]
        public UILabel lblScore; // the label that will display the score.  Changed on every SetScore call.
        public UILabel lblMult;  //
        public Animator ComboAnimator;
        public UISprite comboSprite;
        public UILabel ComboMultLabel;
        private bool comboMultIsFading;

        [Header("TWEENS")]
        public UITweener HurtTween;					// tweens for pulsating the hurt screen texture
        public UITweener WhiteTween;
        public UIPlayTween UIHurtTween;
        public UIPlayTween RegenTween;			    // tween for coming back up in the UI from regen
        public TweenAlpha ComboAlpha;

        /// <summary>
        /// Shared by FlashHurt, StartBeatingHeart and StopBeatingHeart. FlashHurt only builds a
        /// one-off punch when nothing is playing, so it never replaces a looping low-health beat.
        /// </summary>
        private Sequence heartbeatSequence;
        /// <summary>
        /// A looping yoyo tween on hurtTex's alpha. StopBeatingHeart kills it and fades hurtTex to
        /// CLEAR.
        /// </summary>
        private Tween dangerSequence;

        #region Hourglass

        /// <summary>
        /// Set true only when the FlipHourGlass rotation completes. Until then UpdateHourGlass just
        /// adds frame time to timeBeforeFlip.
        /// </summary>
        private bool hourglassTimerStarted;
        private bool hourglassCountdownStarted;
        private const float hourglassFlipTime = 1f;
        private float timeBeforeFlip;
        /// <summary>
        /// ClipRect heights for the two sand sprites. As time runs out, UpdateHourGlass lerps the
        /// top from 0.35 down to 0.05 and the bottom from 0.15 up to 0.45.
        /// </summary>
        private float hourglassTopFull = 0.35f;
        private float hourglassTopEmpty = 0.05f;
        private float hourglassBottomFull = 0.45f;
        private float hourglassBottomEmpty = 0.15f;
        /// <summary>
        /// Taken off totalTime so the sand finishes draining one second before the timer the caller
        /// passes in.
        /// </summary>
        private float hourglassTimeBuffer = 1.0f;

        #endregion // Hourglass

        private bool waitingForDragonStart;
        /// <summary>
        /// Seconds StartLevelUI waits after the dragon hatches before the player marker jumps on.
        /// </summary>
        private const float playerJumpToDragonWaitTime = 2.66f;
        private const float DELAY_FOR_CLEAVER = 2f;

        #region Update Functions

        /// <summary>
        /// Called during the initial setup of the dragon (or new game).  Sets up
        /// the length of the squigly line on the mini-map so it can be keeping track
        /// of the player's progress (instead of randomly guessing).
        /// </summary>
        public void StartProgress()
        {
            progressbarUpdating = true;
            // ProgressState is captured here and frozen before Play. ProgressBarUpdate,
            // ProgressBarEndOfLevel and ProgressReset all depend on it, so StartProgress (called
            // from Start) must run first.
            ProgressState = progressAnim["Player-Move 1"];
            ProgressState.speed = 0f;
            progressAnim.Play("Player-Move 1");
        }

        /// <summary>
        /// Called for a few different reasons.  Will make sure the player progress
        /// bar is back at the beginning and sets some defaults on the progress of the
        /// largest dragon so the progress may be followed on the mini-map.
        /// </summary>
        public void ProgressReset()
        {
            // Stop followed by Play rewinds the clip to its first frame. It stays there because
            // the state's speed was zeroed in StartProgress.
            progressAnim.Stop();
            progressAnim.Play("Player-Move 1");

            lengthOfCurrentDragon = 0;
            timeLengthOfCurrentDragon = 0;
            timeBasedProgress = false;
            timeProgress = 0;

            // World 3 measures progress by time. A full bar is 140 seconds, so after 70 seconds
            // the marker sits at normalizedTime 0.5.
            if (LoadingManager.instance.currentWorld == 3)
            {
                timeLengthOfCurrentDragon = 140f;
                timeBasedProgress = true;
            }
            else
            {
                // The length is the sum of jSpawnMangager's next-segment start distances for
                // segments 0, 1 and 2. Then it subtracts how far the player's start x lies past
                // the first active stage body. Example: 1000 + 1200 + 800 = 3000, and a start
                // offset of 200 leaves 2800. A _DistFromStart of 1400 then puts the marker at 0.5.
                lengthOfCurrentDragon = jSpawnMangager.m_instance.GetStartNextSegmentDistance(0, true) + jSpawnMangager.m_instance.GetStartNextSegmentDistance(1, true) + jSpawnMangager.m_instance.GetStartNextSegmentDistance(2, true);
                float startezzz = jCharInterface.instance.startPosition.x - jSpawnMangager.m_instance.ActiveStage[0].Body.transform.position.x;
                lengthOfCurrentDragon -= startezzz;
            }
        }

        /// <summary>
        /// Called every frame to move the mini-map representation of the player.
        /// The mini-map is just a flat % of completion bar.
        /// </summary>
        /// <param name="_DistFromStart"></param>
        public void ProgressBarUpdate(float _DistFromStart)
        {
            // ProgressBarEndOfLevel clears this so its tween to the end isn't overwritten every
            // frame. StartProgress and StartLevelUI set it again.
            if (!progressbarUpdating) return;

            if (timeBasedProgress)
            {
                timeProgress += Time.deltaTime;
                // timeProgress only grows from zero after a reset. The else branch therefore only
                // covers frames where no time has passed yet.
                if (timeProgress > 0)
                {
                    ProgressState.normalizedTime = timeProgress / timeLengthOfCurrentDragon;
                }
                else
                {
                    ProgressState.normalizedTime = 0f;
                }
            }
            else if (lengthOfCurrentDragon > 0f)
            {
                ProgressState.normalizedTime = _DistFromStart / lengthOfCurrentDragon;
            }
            else
            {
                ProgressState.normalizedTime = 0f;
            }
        }

        /// <summary>
        /// Call to fling the graphic indiate the player's current spot to be at the end of the meet
        /// </summary>
        public void ProgressBarEndOfLevel()
        {
            progressbarUpdating = false;
            // Only tweens forward. A marker already at or beyond the end is left alone; otherwise
            // it slides to 1 over one second.
            if (ProgressState.normalizedTime < 1)
            {
                DOTween.To(() => ProgressState.normalizedTime, x => ProgressState.normalizedTime = x, 1f, 1f);
            }
        }

        /// <summary>
        /// Shows or hides the combo meter depending on the current combo.
        /// </summary>
        /// <param name="_nCombo">the playe's current combo</param>
        public void SetComboDisplay(int _nCombo)
        {
            // Combo 0 hides the meter and 1 triggers the Intro animation. Values 2 to 4 pick
            // frames comboMeterF.0002 to 0004, and 5 or more cycle through eight comboMeterR
            // frames.
            if (_nCombo != 0)
            {
                ComboMultLabel.text = _nCombo.ToString();
                if (_nCombo == 1)
                {
                    ComboAnimator.SetTrigger(Intro);
                }
                else
                {
                    ComboAlpha.Play(false);

                    if (_nCombo < 5)
                    {
                        comboSprite.spriteName = string.Format("comboMeterF.{0}", _nCombo.ToString("0000"));
                    }
                    else
                    {
                        // 0 means off, 1-8 & 8 is rainbow
                        int _addon = (_nCombo - 4) % 8;
                        if (_addon == 0) _addon = 8;
                        comboSprite.spriteName = string.Format("comboMeterR.{0}", _addon.ToString("0000"));
                    }
                }
            }
            else
            {
                ComboAnimator.SetTrigger(Exit);
                ComboAlpha.Play(true);
            }
        }

        /// <summary>
        /// Changes the score displayed in the UI.
        /// </summary>
        /// <param name="_nScore">The new score to display.</param>
        /// <param name="_nMaxCombo">Max combo</param>
        public void SetScore(int _nScore, int _nMaxCombo)
        {
            // BillOfSale always receives a multiplier of at least 1, even when the max combo is
            // zero or negative.
            if (_nMaxCombo < 1)
                _nMaxCombo = 1;

            BillOfSale.instance.SetMultiplier(_nMaxCombo);
            // The score is scaled down by 100000 before formatting, so 250000 is passed to
            // WaterTextFormater as 2.5.
            lblScore.text = BillOfSale.WaterTextFormater((float)_nScore / 100000F, false, false, false);
        }

        /// <summary>
        /// Displays a color pic representing the player's current health.
        /// </summary>
        /// <param name="_hp"></param>
        public void SetHP(int _hp)
        {
            // Hard mode doubles the value and assist mode halves it, rounding up, before a frame
            // is chosen. Example: 3 HP in hard mode becomes 6, giving frame 11 - 6 = 5,
            // "HeartFillBlackC0005". In assist mode it becomes 2, giving "heartFillNC0009".
            if (OptionsSettings.gameMode == GameMode.HardMode)
            {
                _hp = (_hp * 2);
            }
            else if (OptionsSettings.gameMode == GameMode.AssistMode)
            {
                _hp = Mathf.CeilToInt(_hp / 2f);
            }

            // Frame numbers count down as hp rises, so an adjusted hp of 10 selects frame 0001 and
            // an hp of 1 selects 0010.
            if (_hp > 0)
            {
                if (OptionsSettings.gameMode == GameMode.HardMode)
                {
                    heartStandaloneSprite.SetSprite("HeartFillBlackC" + (11 - _hp).ToString("0000"));
                }
                else
                {
                    heartStandaloneSprite.SetSprite("heartFillNC" + (11 - _hp).ToString("0000"));
                }
            }
            else
            {
                // 0 HP (so use our special one)
                if (OptionsSettings.gameMode == GameMode.HardMode)
                {
                    heartStandaloneSprite.SetSprite("HeartFillBlackC0011");
                }
                else
                {
                    heartStandaloneSprite.SetSprite("heartFillNC0011");
                }
                // Only the zero-HP branch touches the color. StopBeatingHeart and PreStartLevelUI
                // are the places that set it back to white.
                heartStandaloneSprite.color = Color.red;
            }
        }

        /// <summary>
        /// Just calls the two screen pulses in anticipation of the player
        /// taking damage.
        /// </summary>
        public void FlashHurt()
        {
            // Resetting before PlayForward restarts the pulse from its first frame even if an
            // earlier pulse is halfway through.
            HurtTween.ResetToBeginning();
            HurtTween.PlayForward();
            UIHurtTween.Play(true);
            
            // A single elastic punch is added only when no heartbeat sequence is playing. A
            // looping beat started by StartBeatingHeart therefore keeps running untouched.
            if (heartbeatSequence == null || !heartbeatSequence.IsPlaying())
            {
                heartbeatSequence = DOTween.Sequence().Append(
                    heartStandaloneSprite.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1f)
                        .SetEase(Ease.OutElastic));
            }
        }

        public void FlashWhite()
        {
            WhiteTween.ResetToBeginning();
            WhiteTween.PlayForward();
        }
        
        /// <summary>
        /// Called when the player is in the regen zone.
        /// </summary>
        public void GainHP(bool hideCombo = false)
        {
            // hideCombo hides the combo sprite while the regen tween plays. A coroutine hosted on
            // jCharInterface.instance shows it again later.
            if (hideCombo) comboSprite.gameObject.SetActive(false);

            RegenTween.Play(true);

            if (hideCombo) jCharInterface.instance.StartCoroutine(WaitAndUnhideComboMeter());
        }

        private IEnumerator WaitAndUnhideComboMeter()
        {
            // Counts scaled deltaTime, so while the game is paused at timeScale 0 the three-second
            // wait does not advance.
            float t = 0f;
            while (t < 3f)
            {
                yield return null;
                t += Time.deltaTime;
            }
            comboSprite.gameObject.SetActive(true);
        }

        /// <summary>
        /// Called when the screen flashing is desireable to denote the player dropped
        /// below the lowest amount of health permitted.  It is known as the "heart
        /// beat effect" in the design meeting.
        /// </summary>
        public void StartBeatingHeart()
        {
            // Completing a running sequence first snaps any one-off punch to its end state before
            // the looping beat takes over.
            if (heartbeatSequence != null && heartbeatSequence.IsPlaying())
            {
                heartbeatSequence.Complete();
            }
            
            // Loops forever. Each beat is a 0.5 s elastic punch, with a red tint inserted at time
            // 0 for 0.25 s. A white tint is appended after the punch, then a 0.5 s rest, so one
            // beat lasts about 1.25 seconds.
            heartbeatSequence = DOTween.Sequence().SetLoops(-1)
                .Append(heartStandaloneSprite.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1f)
                    .SetEase(Ease.OutElastic))
                .Insert(0, heartStandaloneSprite.DOColor(Color.red, 0.25f))
                .Append(heartStandaloneSprite.DOColor(Color.white, 0.25f))
                .AppendInterval(0.5f);
        }

        private IEnumerator WaitAndDanger()
        {
            if (dangerSequence != null && dangerSequence.IsPlaying())
            {
                dangerSequence.Complete();
            }
            
            hurtTex.color = Color.white;
            yield return null;

            yield return DOTween.To(() => hurtTex.color, x => hurtTex.color = x, new Color(1.0f, 1.0f, 1.0f, 0.2f), 2f).WaitForCompletion();
            
            dangerSequence = DOTween.To(() => hurtTex.color, x => hurtTex.color = x, new Color(1.0f, 1.0f, 1.0f, 0.33f), 2f).SetLoops(-1, LoopType.Yoyo);
        }

        /// <summary>
        /// Just plays the two little animations that are expected when the player
        /// fully recovers from being below the lowest amount of health allowed.
        /// </summary>
        public void StopBeatingHeart()
        {
            // Kill leaves the sprite wherever the tween stopped, so scale and color are reset by
            // hand right after.
            if (heartbeatSequence != null && heartbeatSequence.IsPlaying())
            {
                heartbeatSequence.Kill();
            }
            
            heartStandaloneSprite.transform.localScale = Vector3.one;
            heartStandaloneSprite.color = Color.white;

            if (dangerSequence != null && dangerSequence.IsPlaying())
            {
                dangerSequence.Kill();
                // hurtTex is only faded out when the danger loop was actually playing; otherwise
                // its color is left as is.
                DOTween.To(() => hurtTex.color, x => hurtTex.color = x, jUIControl.CLEAR, 0.25f);
            }
        }

        #endregion // Update Functions

        #region Hourglass

        public void FadeHourGlass(bool fadeIn, float fadeTime = 0.33f)
        {
            // Fading in always resets first, so the hourglass reappears upside down with its top
            // chamber full.
            if (fadeIn) ResetHourGlass();
            
            hourglassBase.DOFade(fadeIn ? 1f : 0f, fadeTime);
            hourglassTop.DOFade(fadeIn ? 1f : 0f, fadeTime);
            hourglassBottom.DOFade(fadeIn ? 1f : 0f, fadeTime);
        }

        public void FlipHourGlass()
        {
            // Rotates from the 180 degrees set by ResetHourGlass back to upright over one second.
            // Only when that finishes does UpdateHourGlass start draining sand.
            hourglassBase.transform.DOLocalRotate(Vector3.zero, hourglassFlipTime).OnComplete(() => hourglassTimerStarted = true);
        }

        public void ResetHourGlass()
        {
            hourglassTimerStarted = false;
            hourglassCountdownStarted = false;
            timeBeforeFlip = 0f;
            
            // Upside down until FlipHourGlass rotates it back to zero.
            hourglassBase.transform.localEulerAngles = Vector3.forward * 180f;
            hourglassTop.ClipRect = new Rect(0f, 0.5f, 1f, hourglassTopFull);
            hourglassBottom.ClipRect = new Rect(0f, 0f, 1f, hourglassBottomEmpty);
        }

        public void UpdateHourGlass(float currentTime, float totalTime)
        {
            // Before the flip completes, frame time piles up in timeBeforeFlip. Later that amount
            // is taken off both the current and total time, so the drain covers only the time
            // after the flip.
            if (!hourglassTimerStarted)
            {
                timeBeforeFlip += Time.deltaTime;
                return;
            }
            
            // Example: totalTime 10 with a one-second flip becomes 10 - 1 - 1 = 8. At currentTime
            // 5 the progress is (5 - 1) / 8 = 0.5, giving a top height of 0.2 and a bottom of 0.3.
            // Mathf.Lerp clamps, so past the end the sprites stay at empty and full.
            totalTime -= hourglassTimeBuffer;

            currentTime -= timeBeforeFlip;
            totalTime -= timeBeforeFlip;
            
            float t = Mathf.Lerp(hourglassTopFull, hourglassTopEmpty, currentTime / totalTime);
            float k = Mathf.Lerp(hourglassBottomEmpty, hourglassBottomFull, currentTime / totalTime);
            
            hourglassTop.ClipRect = new Rect(0f, 0.5f, 1f, t);
            hourglassBottom.ClipRect = new Rect(0f, 0f, 1f, k);

            // Fires once per reset, when three seconds or less remain of the adjusted total. In
            // the example above that happens once currentTime reaches 6.
            if (!hourglassCountdownStarted && totalTime - currentTime <= 3f)
            {
                hourglassCountdownStarted = true;
                HourGlassCountdownFeedback();
            }
        }

        public void HourGlassCountdownFeedback(float scaleSize = 0.25f, float scaleTime = 0.33f)
        {
            // Three punches one second apart. Each punch lasts scaleTime and is followed by an
            // interval of 1 - scaleTime, so with the defaults it is a 0.33 s punch plus a 0.67 s
            // rest per beat.
            Sequence countdownSequence = DOTween.Sequence().Append(hourglassBase.transform.DOPunchScale(Vector3.one * scaleSize, scaleTime, 10, 1f)).AppendInterval(1f - scaleTime).Append(hourglassBase.transform.DOPunchScale(Vector3.one * scaleSize, scaleTime, 10, 1f)).AppendInterval(1f - scaleTime).Append(hourglassBase.transform.DOPunchScale(Vector3.one * scaleSize, scaleTime, 10, 1f)).AppendInterval(1f - scaleTime);
        }

        #endregion // Hourglass

        #region Dragon Bits

        public void ResetForWarp()
        {
            // Clears the mini-map for a warp. It hides the transform animation and closes the
            // eggs, then fades the dragon and player sprites and the combo meter.
            playerTFAnim.SetActive(false);

            CloseAllEggs();

            dragon2dAnim.Sprite.DOFade(0, eggFadeOutTime);
            player2dAnim.Sprite.DOFade(0, eggFadeOutTime);
            ComboAlpha.Play(true);
        }

        public IEnumerator StartLevelUI()
        {
            // Runs as a coroutine started by jUIControl.StartLevelUI. It hides the progress bar,
            // plays the egg intros one by one, and waits for egg 2's hatch to release the dragon.
            // After playerJumpToDragonWaitTime it plays the player's jump-on animation.
            progressbarUpdating = true;
            progressAnim.gameObject.SetActive(false);
            waitingForDragonStart = true;

            for(int i = 0; i < eggAnims.Length; i++)
            {
                eggsFilled[i] = false;
                eggAnims[i].Sprite.color = Color.white;
                eggAnims[i].Play(string.Format("Egg {0} - Intro", ((i + 1).ToString())));
                // Only egg index 1 chains its clips. Its intro completion plays the hatch clip and
                // swaps the callback to EggHatchedAnimCompleted, which is the only code that ends
                // the wait below. eggAnims therefore needs at least two entries.
                if (i == 1)
                {
                    eggAnims[1].AnimationCompleted = delegate (tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
                    {
                        eggAnims[1].Play("Egg 2 - Hatch");
                        eggAnims[1].AnimationCompleted = EggHatchedAnimCompleted;
                    };
                }

                // The stagger uses scaled time, one eggIntroStaggerTime per egg. Three eggs
                // therefore start at 0, 0.33 and 0.66 seconds.
                float t = 0f;
                while (t < eggIntroStaggerTime)
                {
                    yield return null;
                    t += Time.deltaTime;
                }
            }

            // Cleared only in EggHatchedAnimCompleted.
            while(waitingForDragonStart)
            {
                yield return null;
            }

            float alt = 0f;
            while(alt < playerJumpToDragonWaitTime)
            {
                yield return null;
                alt += Time.deltaTime;
            }

            playerAnimator.SetTrigger(Intro);

            playerAnimRenderer.enabled = true;
            player2dAnim.Sprite.color = Color.white;
            player2dAnim.Play("Player - JumpOnCombined");
            player2dAnim.AnimationCompleted = PlayerJumpedOnDragonAnimComplete;
            // Egg 2 closes as the player marker starts jumping on.
            eggAnims[1].Play("Egg 2 - Close");
        }

        private void EggHatchedAnimCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
        {
            // The callback is cleared first so a later clip on egg 2 does not restart the dragon
            // intro.
            eggAnims[1].AnimationCompleted = null;

            dragonAnimator.SetTrigger("Intro");
            dragon2dAnim.Sprite.color = Color.white;
            dragon2dAnim.Play("Dragon - Intro");
            dragon2dAnim.AnimationCompleted = null;
            waitingForDragonStart = false;
        }

        private void PlayerJumpedOnDragonAnimComplete(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
        {
            // Once the jump finishes, the 2D marker's renderer is hidden and playerTFAnim takes
            // over. EndLevel and ResetForWarp switch that object off again.
            player2dAnim.AnimationCompleted = null;
            playerAnimRenderer.enabled = false;
            playerTFAnim.SetActive(true);
        }

        public void PickupEgg(int eggNum, string spriteName)
        {
            // eggNum indexes eggsFilled, eggAnimEvents and eggFilledSprites directly, so it must
            // be between 0 and eggAnims.Length - 1.
            eggsFilled[eggNum] = true;

            eggAnimEvents[eggNum].DoUsedFeedback(0f, 1.2f, 0.33f, 160f, -90f);
            eggFilledSprites[eggNum].SetSprite(spriteName);
            eggFilledSprites[eggNum].DOFade(1, eggFadeTime);
        }

        public void DoEggFeedbackIfFilled()
        {
            // the last will be first so do the feedback in reverse order
            // this way you can keep track of the order of got form the ui
            // so if player missed the first and gets 2nd then 3rd you
            // can see that
            int xx = 0;
            // Example: with eggs 0 and 2 filled, egg 2 gets a delay of 0 and egg 0 gets 0.1. xx
            // only counts filled eggs, so a missing egg adds no gap.
            for (int i = eggAnimEvents.Length - 1; i >= 0; i--)
            {
                float actualWaitTime = eggFeedbackDelay * xx;
                if (eggsFilled[i])
                {
                    eggAnimEvents[i].DoUsedFeedback(actualWaitTime, 1.2f, 0.33f, 160f, -90f);
                    xx++;
                }
            }
        }

        private void CloseAllEggs()
        {
            // Walks eggAnims' length, so eggFilledSprites and eggsFilled need at least as many
            // entries.
            for (int i = 0; i < eggAnims.Length; i++)
            {
                eggAnims[i].Sprite.DOFade(0, eggFadeOutTime);
                eggFilledSprites[i].DOFade(0, eggFadeOutTime);
                eggsFilled[i] = false;
            }
        }

        /// <summary>
        /// Sets the heads up display: blurry dragon picture of what's left of the dragon.  Generally 
        /// called when someone hits the dragon (so it becomes more clear).
        /// </summary>
        /// <param name="_fHP">0-1. The clarity that the dragon picture will be changed to</param>
        public void SetDragonHP(float _fHP)
        {
            // Negatives clamp to 0; larger values are not clamped. EndDragonFight passes values on
            // a 0 to 100 scale. Example: 100 gives a clip x of 0.3, 50 gives 0.65, and 0 gives
            // 1.0.
            if (_fHP < 0)
                _fHP = 0;

            squiggleSprite.ClipRect = new Rect(0.7f * (1.0f - _fHP * 0.01f) + 0.3f, 0, 1, 1);
        }

        /// <summary>
        /// Given a raw altitude, translates it to a percentage filled version (so the sprites 
        /// on screen can be positioned correctly, and then overall element moved).
        /// </summary>
        /// <param name="_RawAlt"></param>
        public void SetAltimeter(float _RawAlt)
        {
            // World 6 never moves the altimeter dot.
            if (LoadingManager.instance.currentWorld == 6) return;

            // nWorld is 1-based, and world 8 reuses segment index 5. Within a segment, child 0
            // marks the y at 0 percent and child 1 the y at 100 percent; Lerp clamps anything
            // outside that range.
            int _Index = jLevelManager.m_Instance.nWorld - 1;
            if (_Index == 7) _Index = 5;
            float _fYPos;
            _fYPos = Mathf.Lerp(
                altSegments[_Index].GetChild(0).position.y,
                altSegments[_Index].GetChild(1).position.y,
                jLevelManager.m_Instance.GetCurrentHeightPercent(_RawAlt));

            Transform _tr = altDotAnimator.transform.parent;
            // The dot's parent is moved, keeping its x and putting z at 0.
            _tr.position = new Vector3(_tr.position.x, _fYPos, 0);
        }

        /// <summary>
        /// On Dragon Ride levels, this will play the animation of the player 
        /// jumping off the dragon's head.
        /// </summary>
        /// <returns></returns>
        public IEnumerator EndLevel(System.Action onComplete)
        {
            // Shows the first frame of the jump-on-head sprite and hides playerTFAnim. After 1.5 s
            // it fades out the unfilled eggs and the combo meter, then after 2 s more it calls
            // onComplete.
            playerAnimator.SetTrigger(PreJumpOnHead);
            playerAnimRenderer.enabled = true;
            player2dAnim.Sprite.SetSprite("dotJumpOnDragonHead0001");
            player2dAnim.Sprite.color = Color.white;
            playerTFAnim.SetActive(false);

            float t = 0f;
            while (t <= 1.5f)
            {
                yield return null;
                t += Time.deltaTime;
            }

            // Only unfilled eggs fade here. Filled eggs stay on screen until CloseAllEggs runs.
            for (int i = 0; i < eggAnims.Length; i++)
            {
                if (!eggsFilled[i])
                {
                    eggAnims[i].Sprite.DOFade(0, eggFadeOutTime);
                    eggFilledSprites[i].DOFade(0, eggFadeOutTime);
                }
            }
            ComboAlpha.Play(true);

            t = 0f;
            while (t < 2f)
            {
                yield return null;
                t += Time.deltaTime;
            }

            // Set up the next level, which means pretty anything active should be killed.
            if (onComplete != null) onComplete();
        }

        /// <summary>
        /// When a dragon is killed and the player finishes its rushes, this kicks
        /// of the player head to head transition.
        /// </summary>
        public IEnumerator EndDragonFight(float dragonHealth)
        {
            // Health at or below zero counts as a kill. A dragon left with health between 0 and 1
            // first has its squiggle refilled to 100 over two seconds. Example: 0.4 starts at 40,
            // so the clip x climbs from 0.72 to 0.3.
            bool dragonKilled = dragonHealth <= 0f;

            if (!dragonKilled && dragonHealth < 1f)
            {
                float hp = dragonHealth * 100f;
                yield return DOTween.To(() => hp, x => hp = x, 100f, 2f).OnUpdate(() => SetDragonHP(hp)).WaitForCompletion();
            }

            DragonHPOff();

            playerAnimator.SetTrigger(JumpOffHead);

            CloseAllEggs();

            // After the fight the whole squiggle is shown, whatever the dragon's health.
            squiggleSprite.ClipRect = new Rect(0, 0, 1, 1);
            dragonAnimator.SetBool(Dead, dragonKilled);
            dragonAnimator.SetTrigger(LevelFinished);

            if (dragonKilled)
            {
                squiggleSprite.color = deathColor;
                dragon2dAnim.Play("Dragon - Death");
                yield return null;
                // The animator is disabled so it stops updating itself, and the loop steps the
                // death clip with unscaled time. The clip therefore plays even at timeScale 0, and
                // the animator is enabled again a frame after it ends.
                dragon2dAnim.enabled = false;
                while (dragon2dAnim.IsPlaying("Dragon - Death"))
                {
                    dragon2dAnim.UpdateAnimation(Time.unscaledDeltaTime);
                    yield return null;
                }
                yield return null;
                dragon2dAnim.enabled = true;
            }
            else
            {
                // A surviving dragon is tinted pacifistColor only when the player is flagged
                // pacifist and the world is past 1. Otherwise it is white.
                squiggleSprite.color = (jCharInterface.instance.pacifist && LoadingManager.instance.currentWorld > 1) ? pacifistColor : Color.white;
                dragon2dAnim.Play("Dragon - Leave");
            }

            yield return null;
        }

        /// <summary>
        /// Will fade the " x XXXXX" out and in during the time the player is
        /// going fast.
        /// </summary>
        /// <param name="fadeIn"></param>
        /// <param name="fadeTime"></param>
        public void FadeScore(bool fadeIn, float fadeTime)
        {
            // The fade runs on lblScore's component. Each call starts its own coroutine, and
            // overlapping fades all write the label alpha.
            lblScore.StartCoroutine(DoFadeScore(fadeIn, fadeTime));
        }

        private IEnumerator DoFadeScore(bool fadeIn, float fadeTime)
        {
            float _FinalAlpha = fadeIn ? 1 : 0;
            Color _Color = lblScore.color;

            // A zero or negative fadeTime sets the final alpha at once, which also avoids dividing
            // by zero.
            if (fadeTime <= 0)
            {
                _Color.a = _FinalAlpha;
                lblScore.color = _Color;
                yield break;
            }

            // Starts from the label's current alpha. Example: fading in from 0.5 over one second
            // gives 0.75 after half a second.
            float _StartingAlpha = lblScore.color.a;
            float _Time = 0;
            while (_Time < fadeTime)
            {
                _Color.a = Mathf.Lerp(_StartingAlpha, _FinalAlpha, _Time / fadeTime);
                lblScore.color = _Color;
                _Time += Time.deltaTime;
                yield return null;
            }

            _Color.a = _FinalAlpha;
            lblScore.color = _Color;
        }

        private IEnumerator WaitForComboMultFade()
        {
            float t = 0;
            while (t < 2.0f)
            {
                yield return null;
                t += Time.deltaTime;
            }

            comboMultIsFading = false;
        }

        /// <summary>
        /// Triggers the intro animation of the altimeter during a regular tick
        /// the main game loop.
        /// </summary>
        public void StartSkydiveUI()
        {
            // Starts the altimeter intro. Its completion callback moves on to the idle clip and
            // the earth intro.
            altimeterAnimator.SetTrigger(Intro);
            alt2dAnim.Play("ALT - Intro");
            alt2dAnim.AnimationCompleted = AltIntroAnimComplete;
            alt2dAnim.Sprite.color = Color.white;
        }

        /// <summary>
        /// Called from an animation on the altimeter intro animator, which plays the idle
        /// animation, then starts the earth intro.
        /// </summary>
        /// <param name="animator"></param>
        /// <param name="clip"></param>
        private void AltIntroAnimComplete(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
        {
            alt2dAnim.Play("ALT - Idle");
            // The callback is cleared so the idle clip finishing does not restart the earth intro.
            alt2dAnim.AnimationCompleted = null;
            earthAnimator.SetTrigger(Intro);
            earth2dAnim.Sprite.color = Color.white;
        }


        /// <summary>
        /// Happens everytime someone notifies an event.  Is different from the regular
        /// AnimEvent because of really specific enums denoting who's calling, and a list
        /// kept of the animators (rather than child directory searching).
        /// </summary>
        /// <param name="_Event"></param>
        public void Events(UIAnimEvents.EventEnum _Event)
        {
            // respond with the correct stuff
            switch (_Event)
            {
                case UIAnimEvents.EventEnum.JUMP_ON_HEAD:
                    // Clears the Dead bool that EndDragonFight may have set true for the previous
                    // dragon.
                    dragonAnimator.SetTrigger(JumpedOn);
                    dragonAnimator.SetBool(Dead, false);
                    break;

                case UIAnimEvents.EventEnum.PULSE:
                    playerAnimator.SetTrigger(Pulse);
                    break;

                case UIAnimEvents.EventEnum.EARTH_OFF:
                    earthAnimator.SetTrigger(Off);
                    // The earth sprite is stopped and made fully transparent so no frame stays on
                    // screen.
                    earth2dAnim.Stop();
                    earth2dAnim.Sprite.color = Color.clear;
                    break;

                case UIAnimEvents.EventEnum.ALT_EXIT:
                    altimeterAnimator.SetTrigger(Exit);
                    break;

                case UIAnimEvents.EventEnum.ALT_DOT_ON:
                    altDotAnimator.SetTrigger(Intro);
                    break;

                case UIAnimEvents.EventEnum.ALT_DOT_OFF:
                    altDotAnimator.SetTrigger(Exit);
                    break;

                case UIAnimEvents.EventEnum.COMBO_ON:
                    // Forces the first combo frame so the meter fades in on frame 0001.
                    comboSprite.spriteName = "comboMeterF.0001";
                    ComboAlpha.Play(false);
                    break;

                case UIAnimEvents.EventEnum.DRAGON_HP_ON:
                    DragonHPOn();
                    break;

                case UIAnimEvents.EventEnum.DRAGON_HP_OFF:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the squiggle in white with its silhouette and fade overlay. DragonHPOff hides only
        /// the silhouette and overlay and leaves squiggleSprite active.
        /// </summary>
        public void DragonHPOn()
        {
            squiggleSprite.color = Color.white;
            squiggleSil.SetActive(true);
            squiggleFade.gameObject.SetActive(true);
        }

        public void DragonHPOff()
        {
            squiggleSil.SetActive(false);
            squiggleFade.gameObject.SetActive(false);
        }

        #endregion // Dragon Bits
    }

    #endregion // H.U.D.

    #region Pause Menu

    [Serializable]
    public class UI_Pause
    {
        /// <summary>
        /// PauseSelect and ConfirmSelection apply these to the highlighted label.
        /// selectedColorResume is also used for the "nevermind" label in the confirm bubble.
        /// </summary>
        public Color selectedColorResume;
        public Color selectedColorControls;
        public Color selectedColorQuit;
        public UISprite pauseBG;
        public OptionsScreen optionsScreen; // the new options screen

        [Header("Main Bubble")]
        public GameObject myPanel;
        public GameObject resumeSprite;
        public UILabel resumeLabel;
        public GameObject optionsSprite;
        public UILabel optionsLabel;
        public GameObject quitSprite;
        public UILabel quitLabel;
        public Text timeText;
        public Text uiModeText;
        public Text gameModeText;

        [Header("Confirm Bubble")]
        public GameObject confirmPanel;
        public GameObject nevermindSprite;
        public UILabel nevermindLabel;
        public GameObject confirmQuitSprite;
        public UILabel confirmQuitLabel;

        [Header("Inventory - Global")]
        public GameObject inventoryPanel;
        public InventoryGrid scrapsGrid;
        [Header("Inventory - 2 items")]
        public GameObject dualPanel;
        public InventoryGrid dualGridA;
        public InventoryGrid dualGridB;
        public GameObject dualSeparator;
        [Header("Inventory - 3 items")]
        public GameObject triPanel;
        public RectTransform triGridTransform;
        public InventoryGrid triGridA;
        public InventoryGrid triGridB;
        public InventoryGrid triGridC;
        [HideInInspector]
        public PauseSelection curretSelection;
        [HideInInspector]
        public bool confirmPanelOn;
        [HideInInspector]
        public bool quitSelected;
        [HideInInspector]
        public bool optionsOpen;

        /// <summary>
        /// Makes the forced layout rebuild of the three-grid panel happen only once per UI_Pause,
        /// the first time all three areas are shown.
        /// </summary>
        private bool hax;

        public void PopulateInventory()
        {
            // Without an Inventory instance nothing is laid out, and the panels keep whatever
            // state they last had.
            if (Inventory.instance == null) return;

            // The scraps grid is shown when either the scraps list or the rare scraps list holds
            // anything. A null list counts as empty.
            bool hasScraps = (Inventory.instance.scraps != null && Inventory.instance.scraps.Count > 0) ||
                             (Inventory.instance.rareScraps != null && Inventory.instance.rareScraps.Count > 0);
            scrapsGrid.gameObject.SetActive(hasScraps);
            if (hasScraps)
            {
                scrapsGrid.StartCoroutine(scrapsGrid.AnimatedPopulate(1f / 100f, null, null, true, true, 1f / 200f, 0.75f, false, -1));
            }

            int numEggs = 0;
            if (Inventory.instance.eggs != null)
            {
                numEggs = Inventory.instance.eggs.Count;
            }
            int numTeeth = 0;
            if (Inventory.instance.teeth != null)
            {
                numTeeth = Inventory.instance.teeth.Count;
            }
            int numSpecial = 0;
            if (Inventory.instance.special != null)
            {
                numSpecial = Inventory.instance.special.Count;
            }

            bool hasEggs, hasTeeth, hasSpecial;
            hasEggs = numEggs > 0;
            hasTeeth = numTeeth > 0;
            hasSpecial = numSpecial > 0;
            // numTotal is the largest of the three counts and is passed to every grid populate
            // call. Example: 2 eggs, 5 teeth and 0 special give numTotal 5 and two display areas.
            int numTotal = numTeeth;
            if (numEggs > numTotal) numTotal = numEggs;
            if (numSpecial > numTotal) numTotal = numSpecial;

            int numDisplayAreas = 0;
            if (hasEggs) numDisplayAreas++;
            if (hasTeeth) numDisplayAreas++;
            if (hasSpecial) numDisplayAreas++;

            // Zero areas also takes this branch. Grid A stays active and keeps its previous
            // itemType, while grid B and the separator are hidden.
            if (numDisplayAreas <= 2)
            {
                dualPanel.SetActive(true);
                triPanel.SetActive(false);
                dualGridA.gameObject.SetActive(true);
                dualSeparator.SetActive(numDisplayAreas == 2);
                dualGridB.gameObject.SetActive(numDisplayAreas == 2);
                // Grid A prefers eggs, then teeth, then special, and only eggs set showOne. Grid A
                // is told whether it is the only area shown.
                if (hasEggs)
                {
                    dualGridA.showOne = true;
                    dualGridA.itemType = InventoryItemType.Egg;
                }
                else if (hasTeeth)
                {
                    dualGridA.showOne = false;
                    dualGridA.itemType = InventoryItemType.Tooth;
                }
                else if (hasSpecial)
                {
                    dualGridA.showOne = false;
                    dualGridA.itemType = InventoryItemType.Special;
                }
                dualGridA.StartCoroutine(dualGridA.AnimatedPopulate(1f / 100f, null, null, true, true, 1f / 100f, 0.75f, numDisplayAreas == 1, numTotal));

                if (numDisplayAreas == 2)
                {
                    // For eggs and teeth, grid B shows teeth. Any other pair includes special,
                    // which grid B takes, so eggs+special gives A eggs and B special, and
                    // teeth+special gives A teeth and B special.
                    if (hasEggs && hasTeeth)
                    {
                        dualGridB.itemType = InventoryItemType.Tooth;
                    }
                    else if (hasSpecial)
                    {
                        dualGridB.itemType = InventoryItemType.Special;
                    }
                    dualGridB.StartCoroutine(dualGridB.AnimatedPopulate(1f / 100f, null, null, true, true, 1f / 100f, 0.75f, false, numTotal));
                }
            }
            else if (numDisplayAreas == 3)
            {
                dualPanel.SetActive(false);
                triPanel.SetActive(true);
                // All three grids are populated with their inspector-set item types; none are
                // assigned here.
                triGridA.StartCoroutine(triGridA.AnimatedPopulate(1f / 100f, null, null, true, true, 1f / 100f, 0.75f, false, numTotal));
                triGridB.StartCoroutine(triGridB.AnimatedPopulate(1f / 100f, null, null, true, true, 1f / 100f, 0.75f, false, numTotal));
                triGridB.StartCoroutine(triGridC.AnimatedPopulate(1f / 100f, null, null, true, true, 1f / 100f, 0.75f, false, numTotal));

                if (!hax)
                {
                    // i believe ngui should handle this issue,
                    // but we'll need to get to the bottom of it later
                    LayoutRebuilder.ForceRebuildLayoutImmediate(triGridTransform);
                    hax = true;
                }
            }
        }
    }

    #endregion

    #region Overlay

    [Serializable]
    public class UI_Overlay
    {
        public GameObject myPannel;
        [HideInInspector]
        public Animator CoverAnim;

        /// <summary>
        /// Played forward or in reverse by WhiteScreenToggle, which sets its duration each time.
        /// </summary>
        public UITweener WhiteScreen;
        public UITexture whiteScreenPanel;
    }

    #endregion

    public UI_HUD HUD; // the HUD
    public DeathScreen deathScreen; // game over screen
    public UI_Pause Pause; // pause screen
    public UI_Overlay Overlay; // covers, white screen

    public static jUIControl m_Instance = null;

    /// <summary>
    /// Rewired player 0, fetched in Start. DoInput uses it every frame, so input handling depends
    /// on Start having run.
    /// </summary>
    private Player rewiredPlayer;
    
    #region UI Mode

    /// <summary>
    /// Shown in the pause screen's uiModeText for the Pro and Photo HUD styles.
    /// </summary>
    private const string UI_MODE_PRO = "HUD: Pro Mode";
    private const string UI_MODE_PHOTO = "HUD: Photo Mode";
    public Camera uiCam;

    #endregion

    #region Input Action Names

    private const string PAUSE = "Pause";
    private const string CONFIRM = "Confirm";
    private const string CANCEL = "Cancel";
    private const string MOVE_HOR = "Move Horizontal";
    private const string MOVE_VERT = "Move Vertical";

    #endregion

    /// <summary>
    /// Update writes the boss fade clip into this each frame. Its x of 0.3 is the value the 0.7 *
    /// (1 - hp / 100) + 0.3 formula gives at full health.
    /// </summary>
    private Rect squiggleFadeRect = new Rect(0.30000004f, 0f, 1f, 1f);

    void Awake()
    {
        // Set in Awake so other components can reach the UI from their Start. The altimeter,
        // standalone heart and dragon sprites begin as CLEAR, fully transparent white.
        m_Instance = this;

        HUD.alt2dAnim.Sprite.color = CLEAR;
        HUD.heartStandaloneSprite.color = CLEAR;
        HUD.heartSprite = HUD.heartAnimator.GetComponent<tk2dSprite>();
        HUD.dragon2dAnim.Sprite.color = CLEAR;
        HUD.hurtTex = HUD.HurtTween.GetComponent<UITexture>();

        // The cover trigger names are hashed once here and reused by PlayCover.
        hash_playCover = Animator.StringToHash("PlayCover");
        hash_playCoverRev = Animator.StringToHash("PlayCoverRev");
    }

    void OnDestroy()
    {
        // Cleared so callers checking m_Instance for null see that the UI is gone.
        m_Instance = null;
    }

    void Start()
    {
        // The egg arrays are sized from eggAnims. eggFilledSprites must have at least that many
        // entries, and each filled sprite starts transparent.
        HUD.eggsFilled = new bool[HUD.eggAnims.Length];
        HUD.eggAnimEvents = new UIAnimEvents[HUD.eggAnims.Length];
        for (int i = 0; i < HUD.eggAnims.Length; i++)
        {
            HUD.eggAnimEvents[i] = HUD.eggAnims[i].GetComponent<UIAnimEvents>();
            HUD.eggsFilled[i] = false;
            HUD.eggFilledSprites[i].color = CLEAR;
        }
        HUD.playerAnimRenderer = HUD.player2dAnim.GetComponent<MeshRenderer>();

        // Must run before any ProgressBarUpdate, because it captures the progress clip state.
        HUD.StartProgress();
        HUD.playerTFAnim.SetActive(false);

        rewiredPlayer = ReInput.players.GetPlayer(0);
        
        InitWorldName();

        NGUITools.SetActive(Pause.myPanel, false);
        Pause.dualPanel.SetActive(false);
        Pause.triPanel.SetActive(false);
        Pause.inventoryPanel.SetActive(false);
        // Outside the level editor the mode labels start empty and hidden. PauseGameCo fills and
        // shows them when the game is paused.
        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
        {
            Pause.uiModeText.text = string.Empty;
            Pause.uiModeText.gameObject.SetActive(false);

            Pause.gameModeText.text = string.Empty;
            Pause.gameModeText.gameObject.SetActive(false);
        }

        HUD.FadeHourGlass(false, 0.33f);

        MatchHUDStyleToSettings();

        Overlay.whiteScreenPanel.gameObject.SetActive(false);
    }

    public void FadeOffHeart()
    {
        // Both heart sprites fade to zero alpha over one second.
        HUD.heartSprite.DOFade(0, 1);
        HUD.heartStandaloneSprite.DOFade(0, 1);
    }

    /// <summary>
    /// Turn on/off UI elements depending on current user settings
    /// </summary>
    private void MatchHUDStyleToSettings()
    {
        // isDev marks the Pro and Photo styles. Regular turns the UI camera on, Pro and Photo turn
        // it off, and Photo leaves the heart layers as they were.
        bool isDev = false;
        switch (OptionsSettings.hudStyle)
        {
            case HUDStyle.Regular:
                uiCam.enabled = true;
                HUD.heartSprite.gameObject.layer = HUD.normalLayer;
                HUD.heartStandaloneSprite.gameObject.layer = HUD.normalLayer;
                break;
            case HUDStyle.Pro:
                HUD.heartSprite.gameObject.layer = HUD.proHeartLayer;
                HUD.heartStandaloneSprite.gameObject.layer = HUD.proHeartLayer;
                uiCam.enabled = false;
                isDev = true;
                break;
            case HUDStyle.Photo:
                uiCam.enabled = false;
                isDev = true;
                break;
            default:
                break;
        }

        // The pause screen's mode label is only shown or hidden here while the game state is
        // Running.
        if (LoadingManager.CurrentGameState == GameState.Running)
        {
            Pause.uiModeText.gameObject.SetActive(isDev);
        }
    }

    public void MatchHUDStyleTextToSetting()
    {
        // Called after the options screen closes, since the HUD style may have changed while it
        // was open.
        if (OptionsSettings.hudStyle == HUDStyle.Regular)
        {
            Pause.uiModeText.gameObject.SetActive(false);
        }
        else
        {
            Pause.uiModeText.gameObject.SetActive(true);
            if (OptionsSettings.hudStyle == HUDStyle.Pro)
            {
                Pause.uiModeText.text = UI_MODE_PRO;
            }
            else if (OptionsSettings.hudStyle == HUDStyle.Photo)
            {
                Pause.uiModeText.text = UI_MODE_PHOTO;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Input runs first, so a pause pressed this frame takes effect before the rest of Update.
        DoInput();

        if (jCharInterface.instance.movement.movementMode == jBaseMovement.eMovementMode.BOSS)
        {
            // Example: FadeHP 40 gives 0.7 * 0.6 + 0.3 = 0.72, clipping away the left 72 percent
            // of the overlay.
            squiggleFadeRect.x = 0.7f * (1.0f - (HUD.FadeHP * 0.01f)) + 0.3f;
            HUD.squiggleFade.ClipRect = squiggleFadeRect;
        }

        // A queued request always pauses, never resumes. It fires on the first frame pauseMode is
        // PauseEnabled again.
        if (pauseQueued && pauseMode == PauseMode.PauseEnabled)
        {
            pauseQueued = false;
            StartCoroutine(PauseGameCo(true));
        }
    }

    private void DoInput()
    {
        // Because && binds tighter than ||, input is skipped when jLevelManager exists and is
        // loading, or when LoadingManager exists and is loading in general or loading to a world.
        if (jLevelManager.m_Instance != null && jLevelManager.m_Instance.isLoading || LanteRia.Singleton<LoadingManager>.instance != null && (LanteRia.Singleton<LoadingManager>.instance.isLoading ||
            LanteRia.Singleton<LoadingManager>.instance.isLoadingToWorld))
        {
            return;
        }

        if (rewiredPlayer.GetButtonDown(PAUSE))
        {
            // The pause button toggles only when neither the death screen nor an options sub-menu
            // is open. In the level editor it always toggles.
            if (!deathScreen.deathScreenOn && !Pause.optionsScreen.isSubMenuOpen || LoadingManager.CurrentGameState == GameState.LevelEditor)
            {
                PauseGame();
                return;
            }
        }

        // Menu navigation below only runs while paused.
        if (!bPause) return;

        // If we're paused
        if (Pause.confirmPanelOn)
        {
            ConfirmPanelInputUpdate();
        }
        else
        {
            PauseMenuInputUpdate();
        }
    }

    private void PauseMenuInputUpdate()
    {
        if (Pause.optionsOpen)
        {
            // While options are open only Cancel is handled, and only when no sub-menu is open.
            // Closing refreshes the mode label because the HUD style may have changed.
            if (rewiredPlayer.GetButtonDown(CANCEL) && !Pause.optionsScreen.isSubMenuOpen)
            {
                Pause.optionsScreen.Close();
                Pause.optionsOpen = false;

                MatchHUDStyleTextToSetting();
            }

            return;
        }

        if (rewiredPlayer.GetButtonDown(CONFIRM))
        {
            if (Pause.curretSelection == PauseSelection.Quit)
            {
                Pause.confirmPanelOn = true;
                NGUITools.SetActive(Pause.confirmPanel, true);

                ConfirmSelection(false);

                // Raising the background depth to 5 while the confirm bubble is up; the nevermind
                // path and PauseGameCo set it back to -1.
                Pause.pauseBG.depth = 5;
            }
            else if (Pause.curretSelection == PauseSelection.Options)
            {
                Pause.optionsScreen.Open();
                Pause.optionsOpen = true;
            }
            else if (Pause.curretSelection == PauseSelection.Resume)
            {
                // When the same press also counts as Jump, resuming sets jumpBlockedFromPause and
                // blocks DragonHeadSequence attack input. The press then doesn't carry into
                // gameplay.
                PauseGame(rewiredPlayer.GetButtonDown("Jump"));
            }

            return;
        }

        float moveAmount = rewiredPlayer.GetAxisRaw(MOVE_VERT);
        // Moves only when the axis leaves zero, so holding the stick steps once. A positive value
        // moves to the previous entry: from Resume, a positive value wraps to Quit and a negative
        // one goes to Options.
        if (moveAmount != 0 && Mathf.Abs(lastMoveVert) == 0f)
        {
            int currentSelect = (int)Pause.curretSelection;

            currentSelect += (int)(-Mathf.Sign(moveAmount));

            if (currentSelect >= Enum.GetValues(typeof(PauseSelection)).Length)
            {
                currentSelect = 0;
            }
            else if (currentSelect < 0)
            {
                currentSelect = Enum.GetValues(typeof(PauseSelection)).Length - 1;
            }

            PauseSelect((PauseSelection)currentSelect);
        }
        // lastMoveVert is shared by both input methods, so edge detection carries over when
        // switching between the menu and the confirm bubble.
        lastMoveVert = moveAmount;
    }

    private void ConfirmPanelInputUpdate()
    {
        if (rewiredPlayer.GetButtonDown(CONFIRM))
        {
            if (Pause.quitSelected)
            {
                // playerQuit is set before unpausing so PauseGameCo skips MatchHUDStyleToSettings
                // and its trailing frame wait. The death coroutine then runs with its quit flag
                // set.
                playerQuit = true;
                PauseGame(rewiredPlayer.GetButtonDown("Jump"));
                StartCoroutine(jCharInterface.instance.PlayerDeath(jBaseMovement.eMovementMode.OFF, true));
            }
            else
            {
                Pause.confirmPanelOn = false;
                NGUITools.SetActive(Pause.confirmPanel, false);
                // Returning from the bubble keeps Quit highlighted and plays the select sound.
                PauseSelect(PauseSelection.Quit);

                Pause.pauseBG.depth = -1;
            }
        }
        else
        {
            float moveAmount = rewiredPlayer.GetAxisRaw(MOVE_VERT);
            if (moveAmount != 0 && lastMoveVert == 0f)
            {
                // Any fresh vertical movement toggles between the two choices.
                ConfirmSelection(!Pause.quitSelected);
            }
            lastMoveVert = moveAmount;
        }
    }

    private float lastMoveVert;
    private bool playerQuit;

    /// <summary>
    /// Plays the heart intro and, once done, shows the player's starting health.
    /// </summary>
    public void PreStartLevelUI()
    {
        HUD.heartAnimator.Play("Heart - Intro");
        HUD.heartSprite.color = Color.white;
        // When the heart intro clip finishes, the starting HP is drawn. Hard mode crossfades from
        // the animated heart to the standalone one over HEART_FADE_TIME; other modes swap them
        // instantly.
        HUD.heartAnimator.AnimationCompleted = delegate (tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
        {
            HUD.SetHP(jCharInterface.instance.maxHP);
            if (OptionsSettings.gameMode == GameMode.HardMode)
            {
                HUD.heartStandaloneSprite.DOFade(1, HEART_FADE_TIME);
                HUD.heartSprite.DOFade(0, HEART_FADE_TIME);
            }
            else
            {
                HUD.heartStandaloneSprite.color = Color.white;
                HUD.heartSprite.color = Color.clear;
            }
        };
    }

    public void StartLevelUI()
    {
        StartCoroutine(HUD.StartLevelUI());
    }

    public void StartDeathScreen(bool playerQuit = false, bool ijeoma = false)
    {
        SetHudPanel(false);
        // Only a voluntary quit cancels the bill of sale before the death screen starts.
        if (playerQuit)
        {
            BillOfSale.instance.CancelBillOfSale();
        }
        deathScreen.StartDeathScreen(playerQuit, ijeoma);
    }

    #region Pause Game

    private const float HEART_FADE_TIME = 2f;
    public PauseMode pauseMode;
    /// <summary>
    /// Both events are raised at the end of their PauseGameCo branch, after timeScale and DOTween
    /// have been changed.
    /// </summary>
    public static event Action OnPause;
    public static event Action OnUnpause;
    private bool pauseQueued;

    /// <summary>
    /// Set at the start of PauseGameCo. Read by DoInput to route menu input and by DoShowWorldName
    /// to hide the world name while paused.
    /// </summary>
    public bool bPause { get; private set; } // Whether the game is paused or not

    public void PauseGame(bool usedJump = false, bool fromAppFocus = false)
    {
        if (pauseMode == PauseMode.PauseDisabled)
        {
            if (fromAppFocus)
            {
                pauseQueued = true;
                pauseMode = PauseMode.PauseQueue;
            }
        }
        else if (pauseMode == PauseMode.PauseQueue)
        {
            pauseQueued = true;
        }
        else
        {
            // Toggles: pauses when running and resumes when paused.
            StartCoroutine(PauseGameCo(!bPause, usedJump));
        }
    }

    /// <summary>
    /// Called appropriately by the standard input method for 'PAUSE'
    /// so the pause panel will be opened.
    /// 
    /// Think of it like an entry point of the code, written in a more
    /// simply generic terms e.g. PauseGame(true) or PauseGame(false)
    /// to turn the function on or off.
    /// 
    /// Yes, even if it literally takes two lines.
    /// </summary>
    private IEnumerator PauseGameCo(bool toPause, bool usedJump = false)
    {
        // Everything up to the final yield runs synchronously inside StartCoroutine. The only wait
        // is one frame at the end, skipped once the player has quit.
        bPause = toPause;

        jMusic.m_instance.PauseMusic(toPause);

        NGUITools.SetActive(Pause.myPanel, toPause);
        NGUITools.SetActive(Pause.confirmPanel, false);
        Pause.inventoryPanel.SetActive(toPause);

        if (toPause)
        {
            if (LoadingManager.CurrentGameState != GameState.LevelEditor)
            {
                // The stopwatch is cut to whole milliseconds, then to whole seconds, before
                // formatting. Example: 83.47 s becomes 83470, then 83.
                float timeMS = (int)(jCharInterface.instance.runStopwatch * 1000f);
                Pause.timeText.text = "TIME: " + DeathScreen.ConvertToTime((long)(timeMS / 1000f));

                if (OptionsSettings.hudStyle == HUDStyle.Pro)
                {
                    Pause.uiModeText.text = UI_MODE_PRO;
                }
                else if (OptionsSettings.hudStyle == HUDStyle.Photo)
                {
                    Pause.uiModeText.text = UI_MODE_PHOTO;
                }

                // Normal mode leaves the game mode label as it was, hidden since Start.
                if (OptionsSettings.gameMode != GameMode.Normal)
                {
                    Pause.gameModeText.gameObject.SetActive(true);
                }

                if (OptionsSettings.gameMode == GameMode.AssistMode)
                {
                    Pause.gameModeText.text = "Assist Mode";
                }
                else if (OptionsSettings.gameMode == GameMode.HardMode)
                {
                    Pause.gameModeText.text = "Hard Mode";
                }
                else if (OptionsSettings.gameMode == GameMode.PowerupsLocked)
                {
                    Pause.gameModeText.text = "Locked Powerups Mode";
                }
            }

            jCharInterface.instance.PauseScrapSoundFX();
            // Forces the UI camera and normal heart layers on, so the pause menu shows even in Pro
            // or Photo style.
            ShowWholeUI();
            Pause.confirmPanelOn = false;
            Pause.pauseBG.depth = -1;
            // The selection always resets to Resume without playing the select sound.
            PauseSelect(PauseSelection.Resume, true);

            // The current scale is stored and restored on resume, so a scale other than 1 survives
            // the pause.
            savedTimescale = Time.timeScale;
            Time.timeScale = 0;
            // Pauses every DOTween tween, including HUD ones. The DOTween.PlayAll on resume plays
            // all paused tweens again.
            DOTween.PauseAll();
            jCharInterface.instance.stopwatchRunning = false;
            HUD.skydiveChecklist.gameObject.SetActive(false);

            Pause.PopulateInventory();

            if (OnPause != null)
            {
                OnPause();
            }
        }
        else
        {
            // Resuming while options are open closes them first.
            if (Pause.optionsOpen)
            {
                Pause.optionsScreen.Close();
                Pause.optionsOpen = false;
            }

            if (!playerQuit)
            {
                // Restores the HUD style that ShowWholeUI overrode while paused.
                MatchHUDStyleToSettings();
            }

            DOTween.PlayAll();
            Time.timeScale = savedTimescale;
            jCharInterface.instance.stopwatchRunning = true;
            HUD.skydiveChecklist.gameObject.SetActive(true);

            if (usedJump)
            {
                jCharInterface.instance.movement.jumpBlockedFromPause = true;
                DragonHeadSequence dhs = FindObjectOfType<DragonHeadSequence>();
                if (dhs != null) dhs.blockAttackInput = true;
            }

            if (OnUnpause != null)
            {
                OnUnpause();
            }
        }

        if (!playerQuit)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Called when a player changes their current selection
    /// in the pause menu.
    /// </summary>
    private void PauseSelect(PauseSelection selection, bool firstSelection = false)
    {
        // firstSelection suppresses the select sound when the menu opens.
        if (!firstSelection)
            jMusic.m_instance.PlayPauseMenuSelectSFX();

        Pause.curretSelection = selection;

        // Exactly one of the three highlight sprites is active at a time.
        Pause.resumeSprite.SetActive(selection == PauseSelection.Resume);
        Pause.optionsSprite.SetActive(selection == PauseSelection.Options);
        Pause.quitSprite.SetActive(selection == PauseSelection.Quit);

        Pause.resumeLabel.color = selection == PauseSelection.Resume ? Pause.selectedColorResume : Color.white;
        Pause.optionsLabel.color = selection == PauseSelection.Options ? Pause.selectedColorControls : Color.white;
        Pause.quitLabel.color = selection == PauseSelection.Quit ? Pause.selectedColorQuit : Color.white;
    }

    /// <summary>
    /// Changes everything visually so the player knows
    /// what will happen with their choice.
    /// </summary>
    /// <param name="quitSelected"></param>
    private void ConfirmSelection(bool quitSelected)
    {
        // The confirm sound plays on every toggle, including when the bubble first opens.
        jMusic.m_instance.PlayPauseMenuConfirmSFX();

        Pause.nevermindSprite.SetActive(!quitSelected);
        Pause.confirmQuitSprite.SetActive(quitSelected);

        Pause.nevermindLabel.color = quitSelected ? Color.white : Pause.selectedColorResume;
        Pause.confirmQuitLabel.color = quitSelected ? Pause.selectedColorQuit : Color.white;

        Pause.quitSelected = quitSelected;
    }

    private void SetHudPanel(bool bActive)
    {
        NGUITools.SetActive(HUD.myPanel, bActive);
    }

    #endregion // Pause Game

    #region Overlays

    /// <summary>
    /// Called when the highest level controller of the game sets up the new level
    /// transition covers.
    /// 
    /// This currently includes covers and the pass over.
    /// </summary>
    /// <param name="_Passover"></param>
    /// <param name="_BGPassover"></param>
    /// <param name="_landingCover"></param>
    public void SetUpNewLevel(Transform _Passover, Transform _BGPassover, Transform _landingCover)
    {
        // Each new level destroys the previous pass-over cover. The new one is reparented under
        // the overlay panel, and its Animator becomes the one PlayCover triggers.
        if (prevCover != null) Destroy(prevCover.gameObject);
        prevCover = _Passover;
        if (_Passover != null)
        {
            _Passover.parent = Overlay.myPannel.transform;
            Overlay.CoverAnim = _Passover.GetComponent<Animator>();
        }

        // The ternary uses Unity's object-to-bool check, so a destroyed Transform is stored as
        // null. Both covers start inactive until their play method runs.
        BGPassover = (_BGPassover) ? _BGPassover : null;
        if (BGPassover != null) BGPassover.gameObject.SetActive(false);

        landingCover = (_landingCover) ? _landingCover : null;
        if (landingCover != null) landingCover.gameObject.SetActive(false);
    }

    private int hash_playCover, hash_playCoverRev;

    /// <summary>
    /// Called when the game decides to play a pass over animation.
    /// Currently used for:
    ///     Starting levels - reverse
    ///     Warping - forward
    ///     Fast exit level - reverse
    /// </summary>
    /// <param name="speed">How fast the pass over is playing</param>
    /// <param name="reverse"></param>
    public void PlayCover(float speed = 1f, bool reverse = false)
    {
        // Skipped in the level editor, in world 6, and when no cover Animator has been set.
        if (LoadingManager.CurrentGameState == GameState.LevelEditor) return;

        if (LoadingManager.instance.currentWorld == 6) return;
        if (Overlay.CoverAnim == null)
        {
            return;
        }
        Overlay.CoverAnim.speed = speed;
        // Reparented again on every call so the cover stays under the overlay panel.
        Overlay.CoverAnim.transform.parent = Overlay.myPannel.transform;
        Overlay.CoverAnim.SetTrigger(reverse ? hash_playCoverRev : hash_playCover);
    }

    public void PlayBGCover()
    {
        if (BGPassover == null) return;

        BGPassover.gameObject.SetActive(true);
        Vector3 curPos = jCharInterface.instance.transform.position;
        // Starts the cover 2250 ahead of the player and 500 deeper in z. It then moves linearly in
        // x over 2 seconds to the mirror point 2250 behind, and deactivates itself there. Example:
        // a player at x 10000 gives a sweep from 12250 to 7750.
        BGPassover.transform.position = curPos + bgPassoverStartOffset;

        float endPos = curPos.x - bgPassoverStartOffset.x;
        BGPassover.transform.DOMoveX(endPos, BG_PASSOVER_TIME)
                            .SetEase(Ease.Linear)
                            .OnComplete(() => BGPassover.gameObject.SetActive(false));

        // The background fades for the head sequence, and foreground objects and the run
        // background are switched off alongside the sweep.
        jBGManager.m_instance.FadeForHeadSeq(1f);
        jBGManager.m_instance.SetFGObjs(false);
        jBGManager.m_instance.runBG.Toggle(false, 1f);
    }

    public void PlayLandingPassover()
    {
        if (landingCover == null) return;

        landingCover.gameObject.SetActive(true);
        Vector3 curPos = jCharInterface.instance.transform.position;
        // Same sweep as the background cover: it starts 1500 ahead, 200 lower and 600 deeper and
        // ends 1500 behind, taking 0.8 seconds. Example: from x 10000 it runs 11500 to 8500.
        landingCover.position = curPos + landingCoverStartOffset;

        float endPos = curPos.x - landingCoverStartOffset.x;
        landingCover.DOMoveX(endPos, LANDING_COVER_TIME)
                    .SetEase(Ease.Linear)
                    .OnComplete(LandingCoverComplete);
    }

    private void LandingCoverComplete()
    {
        landingCover.gameObject.SetActive(false);
    }
    #region Special White Screen Stuff

    /// <summary>
    /// Changes the white screen alpha to the correct value.  Since there's
    /// always a brighter flash first, we can always use the first tween
    /// in the proper playforward/backward manner.
    /// </summary>
    /// <param name="bOnOff">Whether the panel should go back to transparent or not.</param>
    public void WhiteScreenToggle(bool bOnOff, bool blackFade = false)
    {
        // The panel is activated before the tween runs. The color switches between black and white
        // but keeps its current alpha, so changing color does not jump the opacity.
        Overlay.whiteScreenPanel.gameObject.SetActive(true);
        float alpha = Overlay.whiteScreenPanel.color.a;
        Color newColor = blackFade ? Color.black : Color.white;
        newColor.a = alpha;
        Overlay.whiteScreenPanel.color = newColor;

        if (bOnOff)
        {
            // Fading to black takes 3 seconds, any other fade in 1 second, and fading out always 1
            // second.
            Overlay.WhiteScreen.duration = blackFade ? 3f : 1f;
            Overlay.WhiteScreen.PlayForward();
        }
        else
        {
            Overlay.WhiteScreen.duration = 1f;
            Overlay.WhiteScreen.PlayReverse();
        }
    }

    /// <summary>
    /// Called by the trigger of the fade callback in order for the UI
    /// so the white screen may behave when removing the panel when it
    /// is finished.
    /// 
    /// Will explicitely deactivate the panel if it isn't at 0 alpha.
    /// </summary>
    public void WhiteScreenEnd()
    {
        // The panel is only switched off once its alpha is below 0.05.
        if (Math.Abs(Overlay.whiteScreenPanel.color.a) < 0.05f)
        {
            Overlay.whiteScreenPanel.gameObject.SetActive(false);
        }
    }
    #endregion

    #endregion // Overlays

    #region World Names

    /// <summary>
    /// CLEAR is white with zero alpha, so tweening only its alpha up reveals white, unlike
    /// Color.clear, which is transparent black.
    /// </summary>
    private static readonly Color CLEAR = new Color(1, 1, 1, 0);

    [Header("WORLD NAMES")]
    [SerializeField]
    private UILabel worldNamesLabel;
    [SerializeField]
    private UILabel worldNamesLabelThe;
    [SerializeField]
    private TweenAlpha worldNamesTween;
    
    /// <summary>
    /// Used for both the fade-in and the fade-out of the world name, three seconds each.
    /// </summary>
    private const float WORLD_NAME_FADE_TIME = 3f;

    private bool hideWorldNames;
    void InitWorldName()
    {
        worldNamesTween.ResetToBeginning();

        // The tween is reset and disabled; DoShowWorldName sets the label colors directly instead.
        worldNamesTween.enabled = false;

        worldNamesLabel.color = CLEAR;
    }

    /// <summary>
    /// Show the skydive checklist on the mini map. Args are used to determined
    /// whether it'll be shown, such as how when we aren't switching worlds. 
    /// </summary>
    public void ShowSkydiveChecklist(int worldNum, bool forceShowChecklist = false)
    {
        // Worlds 5 and above never show the checklist.
        if (worldNum >= 5) return;
        if (forceShowChecklist || jCharInterface.instance.movement.distanceToNextWorld > HUD.checklistDistToNextWorldCutoff)
        {
            HUD.skydiveChecklist.ShowChecklistForWorld(worldNum);
        }
    }

    /// <summary>
    /// Hide the skydive checlist. Nothing fancy to see here.
    /// </summary>
    public void HideSkydiveChecklist()
    {
        HUD.skydiveChecklist.ExitChecklist();
    }

    /// <summary>
    /// Up to the coroutine to do the timing, our requirement is to
    /// basically just start the name fade.
    /// </summary>
    public void ShowWorldName(int worldNum, float autoHideTime = 0)
    {
        // Each call starts a new coroutine, and calls do not cancel one another. All running
        // copies share hideWorldNames and write both labels until they end.
        StartCoroutine(DoShowWorldName(worldNum, autoHideTime));
    }

    private IEnumerator DoShowWorldName(int worldNum, float autoHideTime = 0)
    {
        hideWorldNames = false;

        // Numbers that match no branch, including 1, fall back to Thermosphere. Worlds 5 and 6
        // drop the "The" prefix.
        string worldName = "Thermosphere";
        if (worldNum == 2)
        {
            worldName = "Mesosphere";
        }
        else if (worldNum == 3)
        {
            worldName = "Chemosphere";
        }
        else if (worldNum == 4)
        {
            worldName = "Stratosphere";
        }
        else if (worldNum == 5)
        {
            worldName = "EarthNight";
        }
        else if (worldNum == 6)
        {
            worldName = "Earth's Core";
        }

        worldNamesLabel.text = worldName;
        worldNamesLabelThe.text = worldNum == 5 || worldNum == 6 ? string.Empty : "The";

        worldNamesLabel.color = CLEAR;
        worldNamesLabelThe.color = CLEAR;

        Color myColor = CLEAR;

        float t = 0;
        // Fades in over three seconds of scaled time. While paused the labels are forced
        // invisible, and since timeScale is 0 then, the fade does not advance.
        while (t < WORLD_NAME_FADE_TIME)
        {
            yield return null;
            t += Time.deltaTime;
            if (bPause)
            {
                worldNamesLabel.color = CLEAR;
                worldNamesLabelThe.color = CLEAR;
            }
            else
            {
                // Example: 1.5 seconds in, the alpha is 0.5.
                myColor.a = Mathf.Lerp(0, 1, t / WORLD_NAME_FADE_TIME);
                worldNamesLabel.color = myColor;
                worldNamesLabelThe.color = myColor;
            }
        }

        myColor.a = 1f;
        worldNamesLabel.color = myColor;
        worldNamesLabelThe.color = myColor;

        t = 0;
        // Holds at full alpha until HideWorldName is called or autoHideTime runs out. autoHideTime
        // counts only from the end of the fade-in, and 0 or less waits for HideWorldName alone.
        while (!hideWorldNames)
        {
            if (bPause)
            {
                worldNamesLabel.color = CLEAR;
                worldNamesLabelThe.color = CLEAR;
            }
            else
            {
                worldNamesLabel.color = myColor;
                worldNamesLabelThe.color = myColor;
            }

            if (autoHideTime > 0)
            {
                t += Time.deltaTime;
                if (t > autoHideTime)
                {
                    hideWorldNames = true;
                }
            }
            yield return null;
        }

        worldNamesLabel.color = myColor;
        worldNamesLabelThe.color = myColor;

        t = 0;
        // Fades out over three seconds the same way, still hiding the labels while paused, then
        // leaves both at CLEAR.
        while (t < WORLD_NAME_FADE_TIME)
        {
            yield return null;
            t += Time.deltaTime;
            if (bPause)
            {
                worldNamesLabel.color = CLEAR;
                worldNamesLabelThe.color = CLEAR;
            }
            else
            {
                myColor.a = Mathf.Lerp(1, 0, t / WORLD_NAME_FADE_TIME);
                worldNamesLabel.color = myColor;
                worldNamesLabelThe.color = myColor;
            }
        }

        worldNamesLabel.color = CLEAR;
        worldNamesLabelThe.color = CLEAR;

        yield return null;
    }

    /// <summary>
    /// Simply set a flag to true so the world name coroutine will finish
    /// </summary>
    public void HideWorldName()
    {
        hideWorldNames = true;
    }

    #endregion // World Names

    /// <summary>
    /// Animator parameter hashes computed once. The names must match the parameters defined on the
    /// HUD Animators.
    /// </summary>
    private static readonly int Exit = Animator.StringToHash("Exit");
    private static readonly int Intro = Animator.StringToHash("Intro");
    private static readonly int Off = Animator.StringToHash("Off");
    private static readonly int Pulse = Animator.StringToHash("Pulse");
    private static readonly int Dead = Animator.StringToHash("Dead");
    private static readonly int JumpedOn = Animator.StringToHash("JumpedOn"); // dot jump on head anim
    private static readonly int LevelFinished = Animator.StringToHash("LevelFinished");
    private static readonly int JumpOffHead = Animator.StringToHash("JumpOffHead"); // dot jump off head anim
    private static readonly int PreJumpOnHead = Animator.StringToHash("PreJumpOnHead"); // dot pre jump on head anim
    
    #region Special Utility

    /// <summary>
    /// Holds the timeScale from before the last pause, so resuming restores it.
    /// </summary>
    private float savedTimescale = 1f;

    #endregion

    #region Temp, stuff needed to keep the old scripts running

    private Transform BGPassover, prevCover, landingCover;
    private const float BG_PASSOVER_TIME = 2f;
    private const float LANDING_COVER_TIME = 0.8f;
    /// <summary>
    /// Start offsets from the player for the two cover sweeps. The end point mirrors the x offset
    /// to the other side of the player.
    /// </summary>
    private readonly Vector3 bgPassoverStartOffset = new Vector3(2250f, 0f, 500f);
    private readonly Vector3 landingCoverStartOffset = new Vector3(1500f, -200f, 600f);

    #endregion // Temp, stuff needed to keep the old scripts running

    public void ShowWholeUI()
    {
        // Undoes the Pro and Photo styles by switching the UI camera back on and putting both
        // heart sprites on the normal layer. MatchHUDStyleToSettings reapplies the chosen style on
        // resume.
        uiCam.enabled = true;
        HUD.heartSprite.gameObject.layer = HUD.normalLayer;
        HUD.heartStandaloneSprite.gameObject.layer = HUD.normalLayer;
    }
}
