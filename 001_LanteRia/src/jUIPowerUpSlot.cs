/*
 * Shows one powerup in the HUD. InitPowerupSlot picks the icon and grey outline from the powerup
 * type. SetFill or the ManualDrain coroutine clip the icon vertically to show the time left.
 * DOTween sequences drive the used and countdown feedback, raising the slot's sorting order while
 * it plays. feedbackOn, manualFillOverrideOn and fadedOut are shared between these paths. Pause
 * events from jUIControl pause the audio and feedback tween while the component is enabled.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class jUIPowerUpSlot : MonoBehaviour
{
	/// <summary>
	/// The clipped sprite's ClipRect height shows the fill fraction, from 0 (empty) to 1 (full).
	/// </summary>
	public tk2dClippedSprite mySprite;
	public tk2dSprite myOutline;

	public PowerUpType powerupType { get; private set; }

	/// <summary>
	/// SortFront adds this, and SortBack restores the saved default rather than subtracting. For a
	/// default of 5, two bumps give 205, and SortBack returns to 5.
	/// </summary>
	private const int SORTING_ORDER_BUMP = 100;

	private SortingGroup sortingGroup;

	/// <summary>
	/// The largest time SetFill has seen since enable, used as the full-bar value.
	/// </summary>
	private float m_fHighTime = 0f;
	/// <summary>
	/// True while a stayOn used-feedback keeps the slot enlarged; only EndUsedFeedback acts on it.
	/// </summary>
	private bool feedbackOn;
	/// <summary>
	/// Blocks SetFill while ManualDrain controls the clip.
	/// </summary>
	private bool manualFillOverrideOn;

	private int defaultSortingOrder;
	private int defaultBGSortingOrder;

	private AudioSource _audioSource;

	private Sequence feedbackSequence;
	private Sequence countdownSequence;

	/// <summary>
	/// Once FadeOut sets this, nothing here clears it, so later countdowns are ignored.
	/// </summary>
	private bool fadedOut;


	/// <summary>
	/// Requires a SortingGroup and an AudioSource on the same object; the order captured here is
	/// what SortBack restores.
	/// </summary>
	private void Awake()
	{
		sortingGroup = GetComponent<SortingGroup>();
		defaultSortingOrder = sortingGroup.sortingOrder;
		_audioSource = GetComponent<AudioSource>();
	}

	private void OnEnable()
	{
		// A re-enabled slot starts its fill scale fresh.
		m_fHighTime = 0f;
		manualFillOverrideOn = false;

		//pause listeners
		jUIControl.OnPause += OnPause;
		jUIControl.OnUnpause += OnUnPause;
	}

	private void OnDisable()
	{
		// Removes the same handlers added in OnEnable, so a disabled slot gets no pause events.
		jUIControl.OnPause -= OnPause;
		jUIControl.OnUnpause -= OnUnPause;
	}

	public void OnPause()
	{
		_audioSource.Pause();
		// Only the feedback sequence is paused here.
		if (feedbackSequence != null && feedbackSequence.IsPlaying())
		{
			feedbackSequence.Pause();
		}
	}
	public void OnUnPause()
	{
		_audioSource.UnPause();
		// Resumes only a sequence that is still alive but stopped, so a finished or running one is
		// left alone.
		if (feedbackSequence != null && feedbackSequence.IsActive() && !feedbackSequence.IsPlaying())
		{
			feedbackSequence.Play();
		}
	}

	public void InitPowerupSlot(jPowerUpManager.PowerUpItem powerupItem)
	{
		powerupType = powerupItem.PowerUpType;

		SetSprite(powerupItem.ItemLevel == jPowerUpManager.PowerUpItem.UpgradeTier.UPGRADED);
	}

	private void SetSprite(bool upgraded = false)
	{
		// Re-enables the outline because some cases below hide it, and clears the manual override
		// so fills work again.
		manualFillOverrideOn = false;
		myOutline.gameObject.SetActive(true);

		// Each case picks the filled icon and grey outline by sprite name. Faberge eggs 1 to 3 and
		// GAUNTLET hide the outline, and unlisted types keep the previous sprites.
		switch (powerupType)
		{
			case PowerUpType.DOUBLE_JUMP:
				mySprite.SetSprite("PU_Boots-GoUp");
				myOutline.SetSprite("PU_GREY-Boots");
				break;
			case PowerUpType.INVULN:
				mySprite.SetSprite("PU_Cookie-Big");
				myOutline.SetSprite("PU_GREY-Cookie");
				break;
			case PowerUpType.HOVER:
				mySprite.SetSprite("PU_HoverChute");
				myOutline.SetSprite("PU_GREY-HoverChute");
				break;
			case PowerUpType.SPEED_BOOTS:
				mySprite.SetSprite("PU_SpeedJuice");
				myOutline.SetSprite("PU_GREY-SpeedJuice");
				break;
			case PowerUpType.SWORD_LIGHT:
				mySprite.SetSprite("PU_Sword-Light");
				myOutline.SetSprite("PU_GREY-Sword");
				break;
			case PowerUpType.PIXELATE:
				mySprite.SetSprite("PU_PixelMode");
				myOutline.SetSprite("PU_GREY-PixelMode");
				break;
			case PowerUpType.SHIELD:
				mySprite.SetSprite("PU_Shield");
				myOutline.SetSprite("PU_GREY-Shield");
				break;
			case PowerUpType.SWORD_DARK:
				mySprite.SetSprite("PU_Sword-Dark");
				myOutline.SetSprite("PU_GREY-Sword");
				break;
			case PowerUpType.MIND_CONTROL:
				mySprite.SetSprite("PU_MindControl");
				myOutline.SetSprite("PU_GREY-MindControl");
				break;
			case PowerUpType.SPIKE_BOOTS:
				mySprite.SetSprite("PU_Boots-Spike");
				myOutline.SetSprite("PU_GREY-Boots");
				break;
			case PowerUpType.BOUNCY_BOOTS:
				mySprite.SetSprite("PU_Boots-Bouncy");
				myOutline.SetSprite("PU_GREY-Boots");
				break;
			case PowerUpType.WINGSUIT:
				mySprite.SetSprite("PU_HoloWings");
				myOutline.SetSprite("PU_GREY-HoloWings");
				break;
			case PowerUpType.COOKIE:
				mySprite.SetSprite("PU_Cookie-Big");
				myOutline.SetSprite("PU_GREY-Cookie");
				break;
			case PowerUpType.CITY_KEY:
				mySprite.SetSprite("PU_CityKey");
				myOutline.SetSprite("PU _GREY-CityKey");
				break;
			case PowerUpType.LEAF:
				mySprite.SetSprite("PU_Leaf-Revive");
				myOutline.SetSprite("PU _GREY-Leaf-Revive");
				break;
			case PowerUpType.BLACK_WHITE:
				mySprite.SetSprite("PU_BWMode");
				myOutline.SetSprite("PU_GREY-BWMode");
				break;
			case PowerUpType.BINOCULARS:
				mySprite.SetSprite("PU_Zoom");
				myOutline.SetSprite("PU_GREY-Zoom");
				break;
			case PowerUpType.CLEAVER:
				mySprite.SetSprite("PU_Cleaver");
				myOutline.SetSprite("PU_GREY-Cleaver");
				break;
			case PowerUpType.FABERGE1:
				mySprite.SetSprite("PU_Faberge-Egg");
				myOutline.gameObject.SetActive(false);
				break;
			case PowerUpType.FABERGE2:
				mySprite.SetSprite("PU_Faberge-Egg");
				myOutline.gameObject.SetActive(false);
				break;
			case PowerUpType.FABERGE3:
				mySprite.SetSprite("PU_Faberge-Egg");
				myOutline.gameObject.SetActive(false);
				break;
			case PowerUpType.FABERGE_COMPLETE:
				mySprite.SetSprite("PU_Faberge-Egg");
				myOutline.SetSprite("PU _GREY-Faberge-Egg");
				break;
			case PowerUpType.LIGHT_DARK:
				mySprite.SetSprite("PU_Sword-Meedium");
				myOutline.SetSprite("PU_GREY-Sword");
				break;
			case PowerUpType.PIXEL_BW:
				mySprite.SetSprite("PU_BWMode+Pixel");
				myOutline.SetSprite("PU_GREY-BWMode+Pixel");
				break;
			case PowerUpType.SPEED_BW:
				mySprite.SetSprite("PU_SpeedJuice+BW");
				myOutline.SetSprite("PU_GREY-SpeedJuice");
				break;
			case PowerUpType.SPEED_PIXEL:
				mySprite.SetSprite("PU_SpeedJuice+Pixel");
				myOutline.SetSprite("PU_GREY_SpeedJuice+Pixel");
				break;
			case PowerUpType.SPEED_PIXEL_BW:
				mySprite.SetSprite("PU_AllJuice");
				myOutline.SetSprite("PU_GREY-PixelMode");
				break;
			case PowerUpType.DOUBLE_BOUNCY:
				mySprite.SetSprite("PU_Boots-Bouncy+GoUp");
				myOutline.SetSprite("PU_GREY-Boots");
				break;
			case PowerUpType.DOUBLE_SPIKE:
				mySprite.SetSprite("PU_Boots-Spike+GoUp");
				myOutline.SetSprite("PU_GREY-Boots");
				break;
			case PowerUpType.SPIKE_BOUNCY:
				mySprite.SetSprite("PU_Boots-Spike+Bounce");
				myOutline.SetSprite("PU_GREY-Boots");
				break;
			case PowerUpType.SPIKE_BOUNCY_DOUBLE:
				mySprite.SetSprite("PU_Boots-All3");
				myOutline.SetSprite("PU_GREY-Boots");
				break;
			case PowerUpType.BREAD_LIGHT:
				mySprite.SetSprite("PU_Bread-Light");
				myOutline.SetSprite("PU_GREY-Bread");
				break;
			case PowerUpType.BREAD_DARK:
				mySprite.SetSprite("PU_Bread-Dark");
				myOutline.SetSprite("PU_GREY-Bread");
				break;
			case PowerUpType.BREAD_LIGHT_DARK:
				mySprite.SetSprite("PU_Bread-Medium");
				myOutline.SetSprite("PU_GREY-Bread");
				break;

			case PowerUpType.GAUNTLET:
				mySprite.SetSprite("PU_DrillTop");
				myOutline.gameObject.SetActive(false);
				break;

			default:
				break;
		}

		if (upgraded)
		{
			// Expects an upgraded variant named with a " 1" suffix, for example "PU_Shield"
			// becomes "PU_Shield 1".
			string upgradedSpriteName = mySprite.CurrentSprite.name + " 1";

			mySprite.SetSprite(upgradedSpriteName);
		}

		// Zero-length fades set alpha to 1 at once, undoing earlier countdown or FadeOut fades.
		mySprite.DOFade(1, 0);
		myOutline.DOFade(1, 0);
	}


	public void LerpTo(Vector3 newPos, float speed)
	{
		// Cancelling first stops an earlier move from fighting this one.
		LeanTween.cancel(gameObject);

		float distance = Vector3.Distance(newPos, transform.localPosition);
		// Duration scales with distance, for example distance 2 at speed 4 takes 0.5 seconds; a
		// zero distance starts no tween.
		float time = distance / speed;

		if (distance > 0)
		{
			LeanTween.moveLocal(gameObject, newPos, time).setEaseInCirc().setEaseOutCirc();
		}
	}

	public void SetFill(float _fTime)
	{
		if(manualFillOverrideOn)
		{
			return;
		}
		// The high mark only rises, so the first value counts as full. For example, 10 then 5
		// gives a clip height of 0.5.
		if (_fTime > m_fHighTime)
		{
			m_fHighTime = _fTime;
		}

		mySprite.ClipRect = new Rect(0f, 0f, 1f, _fTime / m_fHighTime);
	}

	/// <summary>
	/// Coroutine draining the icon from full to empty over time seconds of unscaled time; for
	/// example, with time 2, after 0.5 seconds the height is 0.75.
	/// </summary>
	public IEnumerator ManualDrain(float time, bool endUIFeedbackOnEnd = false, bool endPowerupOnEnd = false)
	{
		manualFillOverrideOn = true;

		float t = time;

		while (t >= 0f)
		{
			// Unity's null check also skips a destroyed sprite.
			if (mySprite)
			{
				mySprite.ClipRect = new Rect(0f, 0f, 1f, t / time);
			}
			
			// The countdown stands still while jUIControl is paused, but the loop keeps yielding.
			if (!jUIControl.m_Instance.bPause)
			{
				t -= Time.unscaledDeltaTime;
			}

			yield return null;
		}

		// The loop can stop with t just below 0, so the clip is set to exactly empty.
		if (mySprite)
		{
			mySprite.ClipRect = new Rect(0f, 0f, 1f, 0f);
		}

		// Has effect only if a stayOn used-feedback is active.
		if (endUIFeedbackOnEnd)
		{
			EndUsedFeedback(0.33f, endPowerupOnEnd);
		}

		// SetFill takes over again only after the drain has finished.
		manualFillOverrideOn = false;
	}


	public void DoUsedFeedback(float punchRot = -25f, float punchRotTime = 0.15f, float scaleSize = 1.33f, float scaleTime = 0.33f, bool stayOn = false)
	{
		// Used feedback is skipped entirely while a countdown animation plays.
		if (countdownSequence != null && countdownSequence.IsPlaying())
		{
			return;
		}
		// Completing the earlier sequence snaps the transform to its end state before the new
		// tweens start.
		if (feedbackSequence != null && feedbackSequence.IsPlaying())
		{
			feedbackSequence.Complete();
		}

		//bump item up in case it is overlapping
		SortFront();

		// SetUpdate(true) runs this sequence on unscaled time.
		feedbackSequence = DOTween.Sequence().SetUpdate(true);

		//punch rot
		feedbackSequence.Append(transform.DOPunchRotation(Vector3.forward * punchRot, punchRotTime));

		//scale up - snap back
		feedbackSequence.Insert(0, transform.DOScale(Vector3.one * scaleSize, scaleTime).SetEase(Ease.OutBack));

		// With stayOn, the slot stays enlarged and in front until EndUsedFeedback runs.
		if (stayOn)
		{
			feedbackOn = true;
		}
		else
		{
			// The sorting order goes back when the shrink starts, not when it ends.
			feedbackSequence.Append(transform.DOScale(Vector3.one, scaleTime).SetEase(Ease.OutBounce).OnStart(SortBack));
		}
	}
	public void EndUsedFeedback(float scaleTime = 0.33f, bool endPowerupOnEnd = false)
	{
		if (!feedbackOn)
		{
			return;
		}

		// feedbackSequence is not null here, because feedbackOn is only set after DoUsedFeedback
		// creates it.
		if (feedbackSequence.IsPlaying())
		{
			feedbackSequence.Complete();
		}

		SortBack();

		feedbackSequence = DOTween.Sequence().Append(transform.DOScale(Vector3.one, scaleTime).SetEase(Ease.OutBounce));

		// Also switches the powerup off in jPowerUpManager with a time of 0.
		if (endPowerupOnEnd)
		{
			LanteRia.Singleton<jPowerUpManager>.instance.SetPowerUp(powerupType, false, 0f);
		}

		feedbackOn = false;
	}
	public void CountdownFeedback(float scaleSize = 0.25f, float scaleTime = 0.33f)
	{
		// After FadeOut, countdowns are ignored.
		if (fadedOut)
		{
			return;
		}
		// A running used-feedback is ended so the countdown punches start from normal scale and
		// sorting order.
		if (feedbackSequence != null && feedbackSequence.IsPlaying())
		{
			feedbackSequence.Complete();
			feedbackOn = false;
			SortBack();
		}
		if (countdownSequence != null && countdownSequence.IsPlaying())
		{
			countdownSequence.Complete();
		}

		// lastTime tracks where the fourth punch starts. With scaleTime 0.33, punches start at 0,
		// 1 and 2 seconds. The shorter third gap of 1 - 0.396 puts lastTime at 2.934.
		float lastTime = 0;
		countdownSequence = DOTween.Sequence().Append(transform.DOPunchScale(Vector3.one * scaleSize, scaleTime));
		lastTime = scaleTime;
		countdownSequence.AppendInterval(1 - scaleTime);
		lastTime += (1 - scaleTime);
		countdownSequence.Append(transform.DOPunchScale(Vector3.one * scaleSize, scaleTime));
		lastTime += scaleTime;
		countdownSequence.AppendInterval(1 - scaleTime);
		lastTime += (1 - scaleTime);
		countdownSequence.Append(transform.DOPunchScale(Vector3.one * scaleSize, scaleTime));
		lastTime += scaleTime;
		countdownSequence.AppendInterval(1 - scaleTime * 1.2f);
		lastTime += (1 - scaleTime * 1.2f);
		countdownSequence.Append(transform.DOPunchScale(Vector3.one * scaleSize, scaleTime / 2));
		
		// Both fades start with the last half-length punch, so the icon disappears as the
		// countdown ends.
		countdownSequence.Insert(lastTime, myOutline.DOFade(0, 0.75f));
		countdownSequence.Insert(lastTime, mySprite.DOFade(0, 0.75f));
		
		//play sfx
		if (!fadedOut && (LanteRia.Singleton<DebugControlManager>.instance == null || !LanteRia.Singleton<DebugControlManager>.instance.trailerModeOn))
		{
			// The countdown sound plays unless trailer mode is on, using the clip's own volume.
			var clip = jMusic.m_instance.sound.sfxPowerupCountdown;
			_audioSource.clip = clip.clip;
			_audioSource.volume = clip.volume;
			_audioSource.Play();
		}
	}

	public void CancelCountdownFeedback()
	{
		// Kill(false) stops the sequence without jumping to its end, so the scale stays where the
		// punch left it.
		countdownSequence.Kill(false);
		_audioSource.Stop();

		// Undoes any fade the countdown had begun.
		mySprite.DOFade(1, 0);
		myOutline.DOFade(1, 0);
	}

	public void FadeOut()
	{
		// Fades both sprites over 0.75 seconds and silences the slot for good, since nothing here
		// clears fadedOut.
		fadedOut = true;
		myOutline.DOFade(0, 0.75f);
		mySprite.DOFade(0, 0.75f);
		_audioSource.volume = 0;
		_audioSource.Stop();
	}

	private void SortFront()
	{
		if (sortingGroup != null)
		{
			sortingGroup.sortingOrder += SORTING_ORDER_BUMP;
		}
	}
	/// <summary>
	/// Resets to the saved order, so any number of SortFront bumps are undone at once.
	/// </summary>
	private void SortBack()
	{
		if (sortingGroup != null)
		{
			sortingGroup.sortingOrder = defaultSortingOrder;
		}
	}
}
