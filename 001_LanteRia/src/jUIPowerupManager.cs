/*
 * Keeps one UI slot per active power-up type in a dictionary, reachable through the static
 * m_instance. AddPowerUp creates slots. Each Update refreshes their fills from jPowerUpManager,
 * lays out active slots in a row and removes those whose power-up has ended or run out of time.
 * When shieldWasHitException is set, the shield slot plays a drain animation instead of being
 * destroyed at once. A shield added during that animation is queued and added after the old slot
 * is removed. Row spacing shrinks once the slot count passes NumSlotsBeforeClump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class jUIPowerUpManager : MonoBehaviour
{
  /// <summary>
  /// Set in Awake and cleared in OnDestroy.
  /// </summary>
  public static jUIPowerUpManager m_instance = null;
  private float curSlotSeparation;
  public float MaxSlotSeparation = 75f;
  public int NumSlotsBeforeClump = 5;
  public float ClumpAmount = 10;
  public float ClumpSpeed = 1f;

  public GameObject PowerUpSlotPrefab;
  public Dictionary<PowerUpType, jUIPowerUpSlot> PowerUpSlots { get; private set; }
  private bool queueShieldAdd;
  private List<jUIPowerUpSlot> toRemove;
  private bool doingAnimatedDeactivate;

  [Header("Feedback Settings")]
  [SerializeField] private float feedbackPunchRot     = -25f;
  [SerializeField] private float feedbackPunchRotTime = 0.15f;
  [SerializeField] private float feedbackScaleSize    = 1.33f;
  [SerializeField] private float feedbackScaleTime    = 0.33f;

  private void Awake()
  {
    m_instance = this;
    PowerUpSlots = new Dictionary<PowerUpType, jUIPowerUpSlot>();
  }

  void Start()
  {
    curSlotSeparation = MaxSlotSeparation;
    toRemove = new List<jUIPowerUpSlot>();
  }

  private void OnDestroy()
  {
    m_instance = null;
  }

  /// <summary>
  /// When true, removing the shield slot is animated. AnimatedShieldDeactivate clears it when it
  /// finishes.
  /// </summary>
  public bool shieldWasHitException { get; set; }
  void Update()
  {
    toRemove.Clear();
    // i counts only the slots that are kept, so the remaining slots close any gaps. For example,
    // with a separation of 75, the third kept slot lerps to (150, 0, -2).
    int i = 0;
    foreach (var item in PowerUpSlots.Values)
    {
      // Inactive slots are neither moved nor removed.
      if (item.gameObject.activeSelf)
      {
        if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(item.powerupType))
        {
          float time = LanteRia.Singleton<jPowerUpManager>.instance.GetPowerupTime(item.powerupType);
          if (time <= 0)
          {
            toRemove.Add(item);
            continue;
          }
          item.SetFill(time);
          item.LerpTo(new Vector3(curSlotSeparation * i, 0, -i), ClumpSpeed);
          i++;
        }
        else
        {
          toRemove.Add(item);
        }
      }
    }

    foreach (var item in toRemove)
    {
      // During the animation, the shield slot stays in the dictionary and lands in toRemove every
      // frame, but the flag stops the coroutine from restarting. After the flags clear, the next
      // frame destroys the slot normally.
      if (item.powerupType == PowerUpType.SHIELD && shieldWasHitException)
      {
        if (!doingAnimatedDeactivate)
        {
          StartCoroutine(AnimatedShieldDeactivate(item));
        }
      }
      else
      {
        PowerUpSlots.Remove(item.powerupType);
        Destroy(item.gameObject);
      }
    }

    if (PowerUpSlots.Count > NumSlotsBeforeClump)
    {
      // For example, with a maximum of 75, clumping starting after 5 slots and ClumpAmount 10,
      // seven slots are spaced 75 - 2*10 = 55 apart.
      curSlotSeparation = MaxSlotSeparation - (PowerUpSlots.Count - NumSlotsBeforeClump) * ClumpAmount;
    }
    else
    {
      curSlotSeparation = MaxSlotSeparation;
    }

    // Adds the queued shield only once the animation is over, the old shield slot is gone and the
    // shield is active again.
    if (queueShieldAdd && !doingAnimatedDeactivate && !PowerUpSlots.ContainsKey(PowerUpType.SHIELD) &&
        LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.SHIELD))
    {
      queueShieldAdd = false;
      AddPowerUp(LanteRia.Singleton<jPowerUpManager>.instance.InstancedPowerUps[PowerUpType.SHIELD]);
    }
  }

  public void RemoveSlot(PowerUpType powerUpType)
  {
    jUIPowerUpSlot result;
    if (PowerUpSlots.TryGetValue(powerUpType, out result))
    {
      PowerUpSlots.Remove(result.powerupType);
      Destroy(result.gameObject);
    }
  }

  private IEnumerator AnimatedShieldDeactivate(jUIPowerUpSlot slot, float drainTime = 0.33f)
  {
    doingAnimatedDeactivate = true;
    PowerupUsedFeedback(slot.powerupType, true);
    yield return StartCoroutine(PowerUpSlots[slot.powerupType].ManualDrain(drainTime, false, false));
    PowerupEndFeedback(slot.powerupType, 0.2f);
    float t = 0;
    // Holds for an extra 0.25 seconds after the end feedback before clearing both flags.
    while(t < 0.25f)
    {
      yield return null;
      t += Time.deltaTime;
    }
    shieldWasHitException = false;
    doingAnimatedDeactivate = false;
  }

  public void AddPowerUp(jPowerUpManager.PowerUpItem powerupItem)
  {
    // Adding a shield while its slot is draining is deferred to Update.
    if (powerupItem.PowerUpType == PowerUpType.SHIELD && doingAnimatedDeactivate)
    {
      queueShieldAdd = true;
      return;
    }

    // Duplicate types are ignored. A new slot is placed straight at the end of the row, using the
    // current spacing.
    if (!PowerUpSlots.ContainsKey(powerupItem.PowerUpType))
    {
      jUIPowerUpSlot newSlot = Instantiate(PowerUpSlotPrefab, transform).GetComponent<jUIPowerUpSlot>();
      newSlot.transform.localScale = Vector3.one;
      newSlot.transform.localPosition = new Vector3(curSlotSeparation * PowerUpSlots.Count, 0, -PowerUpSlots.Count);
      newSlot.InitPowerupSlot(powerupItem);
      PowerUpSlots.Add(powerupItem.PowerUpType, newSlot);
    }
  }

  public void PowerupUsedFeedback(PowerUpType powerupType, bool stayOn = false)
  {
    jUIPowerUpSlot result;
    if (PowerUpSlots.TryGetValue(powerupType, out result))
    {
      result.DoUsedFeedback(feedbackPunchRot, feedbackPunchRotTime, feedbackScaleSize, feedbackScaleTime, stayOn);
    }
  }

  public void PowerupEndFeedback(PowerUpType powerupType, float scaleTime = 0.33f)
  {
    // Returns quietly if called before Awake has created the dictionary.
    if (PowerUpSlots == null) return;

    jUIPowerUpSlot result;
    if (PowerUpSlots.TryGetValue(powerupType, out result))
    {
      result.EndUsedFeedback(scaleTime, false);
    }
  }

  public void PowerupCountdownFeedback(PowerUpType powerupType)
  {
    if (PowerUpSlots == null) return;

    jUIPowerUpSlot result;
    if (PowerUpSlots.TryGetValue(powerupType, out result))
    {
      result.CountdownFeedback(0.25f, 0.33f);
    }
  }

  public void CancelCountdownFeedback(PowerUpType powerupType)
  {
    if (PowerUpSlots == null) return;

    jUIPowerUpSlot result;
    if (PowerUpSlots.TryGetValue(powerupType, out result))
    {
      result.CancelCountdownFeedback();
    }
  }

  public void PauseCountdownSFX()
  {
    foreach (var item in PowerUpSlots.Values)
    {
      item.OnPause();
    }
  }

  public void UnPauseCountdownSFX()
  {
    foreach (var item in PowerUpSlots.Values)
    {
      item.OnUnPause();
    }
  }

  public void FadeOutAllPowerups()
  {
    StartCoroutine(FadeOutAllPowerupsCo());
  }

  /// <summary>
  /// Cancels the countdown feedback, waits two frames, then fades out every slot.
  /// </summary>
  private IEnumerator FadeOutAllPowerupsCo()
  {
    foreach (var item in PowerUpSlots.Values)
    {
      item.CancelCountdownFeedback();
    }

    yield return null;
    yield return null;

    foreach (var item in PowerUpSlots.Values)
    {
      item.FadeOut();
    }
  }
}
