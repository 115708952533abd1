/*
 * Shows dialog in a balloon: Speak sizes the bubble to the text, fades bubble and tail in, lets
 * SuperTextMesh type the line, shows a pulsing confirm prompt, waits for Confirm or Cancel from
 * Rewired player 0, then unreads the text and fades the balloon out. Layout is measured by laying
 * the text out invisibly. The public cancelDialog flag, also set by ClearBalloon, cuts Speak's
 * waits short. Speak relies on Start having recorded the default colors, positions and input
 * player.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class SpeechBubble : MonoBehaviour
{
    [SerializeField] SuperTextMesh dialogText = null;
    [SerializeField] SpriteRenderer bubble = null;
    [SerializeField] SpriteRenderer tail = null;
    /// <summary>
    /// Optional; Start, the layout switch and both prompt methods skip prompt work when it is
    /// unassigned.
    /// </summary>
    [SerializeField] SpriteRenderer prompt = null;

    /// <summary>
    /// Padding added to the measured text: X once, Y once per text line.
    /// </summary>
    [SerializeField] float balloonBufferX = 1f;
    [SerializeField] float balloonBufferY = 1f;
    [SerializeField] float balloonFadeTime = 0.2f;
    [SerializeField] float tweenTime = 0.2f;
    [SerializeField] bool staticSize = false;
    /// <summary>
    /// Makes the fades and the size tween use unscaled time, so they run even at timeScale 0.
    /// </summary>
    [SerializeField] bool ignoreTimeScale = false;
    [SerializeField] float promptPosX = 0f;
    [SerializeField] float promptPosXSmall = 3.8f;
    [HideInInspector] public bool speaking;
    [HideInInspector] public bool typingDoneAndWaiting;
    const float PROMPT_FLASH_TIME = 0.15f;
    const float PROMPT_PULSE_AMT = 0.06f;
    const float PROMPT_PULSE_TIME = 1f;

    Rewired.Player rewiredPlayer;

    Vector3 defaultBalloonLocalPos;
    Vector3 defaultTailLocalPos;
    Color defaultBalloonColor;
    Color defaultTextColor;
    bool currentlySmallBalloon = false;
    /// <summary>
    /// Speak resets this on entry and exit; setting it meanwhile makes Speak's typing and input
    /// waits end early.
    /// </summary>
    [HideInInspector] public bool cancelDialog;
    Tween promptPulseTween;
    Tween promptFadeTween;
    float defaultPromptScale;
 	
 	 [HideInInspector] public bool doingSizeAndPositionStuff;
    bool unreading = false;
    bool doingHideBalloon = false;


    public SuperTextMesh textMesh
    {
        get
        {
            return dialogText;
        }
    }


    void Start()
    {
        rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);

        bubble.DOFade(0f, 0).SetUpdate(true);
        tail.DOFade(0f, 0).SetUpdate(true);
        dialogText.Text = string.Empty;
        defaultBalloonLocalPos = bubble.transform.localPosition;
        defaultTailLocalPos = tail.transform.localPosition;
        defaultBalloonColor = bubble.color;
        defaultTextColor = dialogText.color;

        if (prompt != null)
        {
            prompt.color = new Color(1f, 1f, 1f, 0f);
            defaultPromptScale = prompt.transform.localScale.x;
        }
    } 

    /// <summary>
    /// leaveText keeps the balloon up afterwards, nonInputTyping disables skipping and confirming,
    /// autoExitCoroutine lets a leaveText nonInputTyping call return without waiting for
    /// cancellation, noSmallBalloon forces the normal layout.
    /// </summary>
    public IEnumerator Speak(string dialog, bool leaveText = false, bool nonInputTyping = false, bool autoExitCoroutine = false, bool noSmallBalloon = false)
    {
        speaking = true;
        typingDoneAndWaiting = false;
        cancelDialog = false;

        dialogText.Text = string.Empty;

        if (!staticSize && !cancelDialog)
            yield return StartCoroutine(DoSizeAndPosition(dialog, noSmallBalloon));

        // Measuring left the whole line in the mesh at alpha 0; clear it and restore the color
        // before the visible typing.
        dialogText.Text = string.Empty;

        dialogText.color = defaultTextColor;

        yield return null;
        // A balloon already fully shown from a previous line is not faded in again.
        if (bubble.color.a < 1f && !cancelDialog)
            yield return StartCoroutine(ShowBalloon());

        if (!cancelDialog)
        {
            dialogText.doingFakeReading = false;
            dialogText.Text = dialog;
            yield return null;
        }

        while (dialogText.reading && !cancelDialog)
        {
            yield return null;
            
            if(!nonInputTyping)
            {
                if(rewiredPlayer.GetButtonDown("Confirm") || rewiredPlayer.GetButtonDown("Cancel"))
                {
                    dialogText.SkipToEnd();
                }
            }
        }

        // This frame's delay keeps the press that skipped typing from also confirming, since
        // GetButtonDown is true only on the press frame.
        yield return null;
        if (!nonInputTyping)
        {
            StartPrompt();
        }

        if (!nonInputTyping)
        {
            typingDoneAndWaiting = true;


            while (!cancelDialog && (!rewiredPlayer.GetButtonDown("Confirm") && !rewiredPlayer.GetButtonDown("Cancel")))
                yield return null;
        }


        // Such a line ends only through cancelDialog, unless autoExitCoroutine returns with the
        // text still shown.
        if (leaveText && nonInputTyping && !cancelDialog && !autoExitCoroutine)
        {
            while (!cancelDialog)
                yield return null;
        }


        EndPrompt();

        if (!leaveText || (cancelDialog && !doingHideBalloon))
        {
            typingDoneAndWaiting = false;

            yield return StartCoroutine(HideBalloon());
        }

        cancelDialog = false;
        typingDoneAndWaiting = false;
        speaking = false;
    }

    /// <summary>
    /// Cancels a running Speak and hides the balloon alongside it; instant skips the unread and the
    /// fade.
    /// </summary>
    public void ClearBalloon(bool instant = false)
    {
        cancelDialog = true;

        StartCoroutine(HideBalloon(instant));
    }

    IEnumerator DoSizeAndPosition(string dialog, bool noSmallBalloon = false)
    {
        // An overlapping call returns at once and keeps the current balloon size.
        if (doingSizeAndPositionStuff)
        {
            yield break;
        }

        doingSizeAndPositionStuff = true;

        // Measures by typing the line invisibly and skipping to its end, so maxX and
        // numLinesLorvotia describe the finished layout.
        dialogText.doingFakeReading = true;

        Color c = defaultTextColor;
        c.a = 0f;
        dialogText.color = c;

        dialogText.Text = dialog;

        dialogText.SkipToEnd();

        // Height is one size per line plus one more: 2 lines at size 0.5 give 1.5.
        Vector2 toSize = new Vector2(dialogText.maxX, dialogText.numLinesLorvotia * dialogText.size + dialogText.size);

        // Small when the width is under half the wrap width plus 1: autoWrap 10 gives 6, so width
        // 4 qualifies.
        bool smallBalloonNeeded = dialogText.autoWrap / 2f + 1f - toSize.x > 0f;

        if(noSmallBalloon)
        {
            smallBalloonNeeded = false;
        }

        float totalBufferY = dialogText.numLinesLorvotia * balloonBufferY;

        toSize.x += balloonBufferX;
        toSize.y += totalBufferY;

        // Changing layout hides the balloon and snaps size and x while it is invisible; the small
        // layout takes the tail's x.
        if ((smallBalloonNeeded && !currentlySmallBalloon) || (!smallBalloonNeeded && currentlySmallBalloon))
        {
            yield return StartCoroutine(HideBalloon());

            bubble.size = toSize;

            bubble.transform.localPosition = new Vector3(smallBalloonNeeded ? defaultTailLocalPos.x : defaultBalloonLocalPos.x, bubble.transform.localPosition.y, bubble.transform.localPosition.z);
			
			if (prompt != null)
            {
				if(prompt.color.a > 0f)
				{
					// The prompt is hidden at once before it moves to the other layout's x.
					EndPrompt(true);
					
					yield return new WaitUntil(() =>
					{
						return prompt.color.a == 0f;
					});
				}
			
                Vector3 p = prompt.transform.localPosition;
                p.x = smallBalloonNeeded ? promptPosXSmall : promptPosX;
                prompt.transform.localPosition = p;
            }
        }
        else
        {
            yield return DOTween.To(() => { return bubble.size; }, s => bubble.size = s, toSize, tweenTime).SetUpdate(ignoreTimeScale).WaitForCompletion();
        }

        currentlySmallBalloon = smallBalloonNeeded;

        doingSizeAndPositionStuff = false;

    }

    /// <summary>
    /// Returns at once if the bubble is already transparent; otherwise unreads the text, then fades
    /// from alpha 1 regardless of the current alpha.
    /// </summary>
    IEnumerator HideBalloon(bool instant = false)
    {
        if(doingHideBalloon)
        {
            yield break;
        }

        if (bubble.color.a == 0f)
        {
            yield break;
        }

        if (!instant)
	        if (dialogText.color.a > 0f && dialogText.text != string.Empty)
	        {
	            unreading = true;
	            dialogText.UnRead();
	            // Waits until OnUndrawn clears unreading.
	            while (unreading)
	                yield return null;
	        }

        dialogText.Text = string.Empty;

        if (!instant)
        {
            float t = 0f;
            // Yields before each sample and may pass balloonFadeTime by a frame; the assignment
            // below always ends at alpha 0.
            while (t <= balloonFadeTime)
            {
                yield return null;
                
                float a = Mathf.Lerp(1f, 0f, t / balloonFadeTime);
                Color c = defaultBalloonColor;
                c.a = a;
                bubble.color = c;
                tail.color = c;
                t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;  
            }
        }

        Color finalC = defaultBalloonColor;
        finalC.a = 0f;
        bubble.color = finalC;
        tail.color = finalC;

    }

    public void OnUndrawn()
    {
        dialogText.Text = string.Empty;
        unreading = false;
    }

    IEnumerator ShowBalloon()
    {
        float t = 0f;
        // Cancelling stops the fade early, but the full default color is still applied below.
        while(t < balloonFadeTime && !cancelDialog)
        {
            float a = Mathf.Lerp(0f, 1f, t / balloonFadeTime);
            Color c = defaultBalloonColor;
            c.a = a;
            bubble.color = c;
            tail.color = c;
            t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;  
   
            yield return null;
        }



        bubble.color = defaultBalloonColor;
        tail.color = defaultBalloonColor;
    }



    void StartPrompt()
    {
        if (prompt == null)
        {
            return;
        }
		
		// A playing fade is completed and a playing pulse killed and its scale reset, so new
		// tweens do not compete with them.
		if (promptFadeTween != null && promptFadeTween.IsPlaying())
		{
			promptFadeTween.Complete();
		}

        if(promptPulseTween != null && promptPulseTween.IsPlaying())
        {
            promptPulseTween.Kill();
			prompt.transform.localScale = Vector3.one * defaultPromptScale;
        }

        prompt.transform.localScale = Vector3.one * defaultPromptScale;

        LanteRia.Singleton<LoadingManager>.instance.DetermineCurrentController(false);
        prompt.sprite = LanteRia.Singleton<LoadingManager>.instance.confirmSprite;
        promptFadeTween = prompt.DOFade(1f, PROMPT_FLASH_TIME);
        // Endless yoyo pulse between the default scale and 0.06 above it, one second each way.
        promptPulseTween = prompt.transform.DOScale(defaultPromptScale + PROMPT_PULSE_AMT, PROMPT_PULSE_TIME).SetLoops(-1, LoopType.Yoyo);
    }

    void EndPrompt(bool instant = false)
    {
        if (prompt == null)
        {
            return;
        }
		
		if (promptFadeTween != null && promptFadeTween.IsPlaying())
		{
			promptFadeTween.Complete();
		}

        if(promptPulseTween != null && promptPulseTween.IsPlaying())
        {
            promptPulseTween.Kill();
			prompt.transform.localScale = Vector3.one * defaultPromptScale;
        }

        prompt.transform.localScale = Vector3.one * defaultPromptScale;

        // Instant hides at once, which DoSizeAndPosition waits on; otherwise fades out over 0.15
        // s.
        if (instant)
        {
            prompt.color = new Color(1f, 1f, 1f, 0f);
        }
        else
        {
            promptFadeTween = prompt.DOFade(0f, PROMPT_FLASH_TIME);
        }
    }
}
