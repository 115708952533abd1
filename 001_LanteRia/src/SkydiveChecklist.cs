/*
 * Shows a per-world list of dragons that slides in from the side. It fills slot labels and check
 * states from saved power-up levels and collected teeth, then fades in new checks. When only one
 * dragon was left and it has just been checked, the list slides itself back out.
 * ShowChecklistForWorld fills the slots and starts EnterChecklist, and ExitChecklist or that final
 * sequence runs CoExitChecklist. checklistOpen is set on show and cleared at the end of the exit
 * coroutine, and it blocks a second show while the list is up. currentWorldIndex decides whether
 * slot check states survive between shows.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using LanteRia;
using DG.Tweening;

public class SkydiveChecklist : MonoBehaviour
{
    [SerializeField]
    List<ChecklistDragonList> checklistDragonsPerWorld;
    [SerializeField]
    ChecklistSlot[] checklistSlots;

    #region Properties
    int currentWorldIndex = 0;

    bool checklistOpen = false;
    #endregion

    #region Animation Settings
    /// <summary>
    /// A slot moves from Unchecked to NewlyChecked when its tooth has been collected but not
    /// upgraded. It becomes Checked once EnterChecklist has faded its check in, so the fade plays
    /// only once per world.
    /// </summary>
    public enum CheckboxState
    {
        Unchecked,
        NewlyChecked,
        Checked
    }

    [SerializeField]
    float offscreenDistance = 170.0f;

    [SerializeField]
    float enterTime = 0.5f;
    [SerializeField]
    float enterDelay = 0.2f;
    [SerializeField]
    Ease enterEase = Ease.OutBack;

    [SerializeField]
    float checkFadeTime = 0.5f;

    [SerializeField]
    float exitTime = 0.5f;
    [SerializeField]
    Ease exitEase = Ease.InBack;

    [SerializeField]
    float timeBeforeExitOnComplete = 0.5f;
    #endregion

    void Awake()
    {
        InitEntries(true);
    }

    /// <summary>
    /// worldNum is 1-based and becomes an index into checklistDragonsPerWorld. checklistSlots needs
    /// at least as many entries as that world's dragon list.
    /// </summary>
    public void ShowChecklistForWorld(int worldNum)
    {
        // only do anything fancy if the checklist is closed
        if (checklistOpen)
            return;

        int listIndex = worldNum - 1;

        List<ChecklistDragon> sweepDragonList = new List<ChecklistDragon>(checklistDragonsPerWorld[listIndex].list);
        // The copy is reversed so slot 0 gets the last dragon. EnterChecklist walks slots from
        // last to first, so dragons slide in in the configured list order.
        sweepDragonList.Reverse();
        
        // States are cleared only when the world changes. Re-showing the same world keeps Checked
        // slots, so their checks appear at once instead of fading again. Awake has already cleared
        // everything for the first show.
        InitEntries(listIndex != currentWorldIndex); // only clear check status if reloading a different world
        currentWorldIndex = listIndex;
        int completeCount = 0;
        bool hasNewlyChecked = false;

        // transfer dragon tooth info to checklist slots
        for (int i = 0; i < sweepDragonList.Count; i++)
        {
            checklistSlots[i].label.text = sweepDragonList[i].displayName;

            // get upgrade status
            PowerUpType powerupType = SavedGameManager.instance.toothToPowerupDict[sweepDragonList[i].toothType];
            // A power-up missing from the saved dictionary counts as LOCKED, so it can only become
            // NewlyChecked through a collected tooth.
            jPowerUpManager.PowerUpItem.UpgradeTier upgradeTier = jPowerUpManager.PowerUpItem.UpgradeTier.LOCKED;
            if (SavedGameManager.instance.GetPowerUps().ContainsKey(powerupType))
                upgradeTier = SavedGameManager.instance.GetPowerUps()[powerupType].ItemLevel;

            // set check status
            if (upgradeTier == jPowerUpManager.PowerUpItem.UpgradeTier.BASE || upgradeTier == jPowerUpManager.PowerUpItem.UpgradeTier.UPGRADED)
            {
                checklistSlots[i].checkboxState = CheckboxState.Checked;
                completeCount++;
            }
            else
            {
                int toothAmount = 0;
                // TryGetValue leaves toothAmount at 0 when the tooth type is absent. The slot must
                // still be Unchecked, so a slot already NewlyChecked or Checked is not flagged
                // again.
                if (jPowerUpManager.instance.DragonTeeth.TryGetValue(sweepDragonList[i].toothType, out toothAmount)
                    && toothAmount > 0
                    && checklistSlots[i].checkboxState == CheckboxState.Unchecked)
                {
                    checklistSlots[i].checkboxState = CheckboxState.NewlyChecked;
                    hasNewlyChecked = true;
                }
            }

            // Slots past the dragon count keep isActive false from InitEntries, so both loops in
            // EnterChecklist skip them.
            checklistSlots[i].isActive = i < sweepDragonList.Count;
        }

        // fully sweeped, don't do anything
        if (completeCount >= sweepDragonList.Count) return;

        // completeCount counts only upgraded dragons. With 5 dragons, 4 upgraded and the fifth
        // newly toothed, 4 == 5 - 1 and the list exits on its own after the fade.
        bool doFinalCheckSequence = hasNewlyChecked && completeCount == checklistDragonsPerWorld[listIndex].list.Count - 1;

        // The coroutine is hosted by jUIControl.m_Instance, so it keeps running with that object.
        // The nested exit coroutine is started on this component.
        if (gameObject.activeInHierarchy)
            jUIControl.m_Instance.StartCoroutine(EnterChecklist(listIndex, doFinalCheckSequence));

        // after animations have started, flag checklist as open (prevents animations from repeating)
        checklistOpen = true;
    }

    #region Checklist Animations

    /// <summary>
    /// Hides every check by setting alpha to 0 and empties the label. It moves the slot to x =
    /// offscreenDistance, keeping y; the two-argument Vector3 sets z to 0.
    /// </summary>
    void InitEntries(bool clearCheckStatus = false)
    {
        foreach(ChecklistSlot slot in checklistSlots)
        {
            slot.isActive = false;
            slot.checkSprite.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            slot.label.text = string.Empty;
            slot.transform.localPosition = new Vector3(offscreenDistance, slot.transform.localPosition.y);
            if (clearCheckStatus)
                slot.checkboxState = CheckboxState.Unchecked;
        }
    }

    /// <summary>
    /// Each active slot's slide starts enterDelay after the previous one. With 5 slots, delay 0.2
    /// and enterTime 0.5, the last slide starts at 0.8 s and the check fades begin after about 1.52
    /// s. Waits add deltaTime after each yield, so they can overrun by up to a frame.
    /// </summary>
    IEnumerator EnterChecklist(int worldIndex, bool doFinalCheckSequence)
    {
        float t = 0;

        // slide all dragons onto screen
        // go in reverse order - weird, but makes the dragons move in numerically increasing order
        for (int i = checklistSlots.Length - 1; i >= 0; i--)
        {
            if (!checklistSlots[i].isActive) continue;

            // if a dragon is checked, go ahead and turn on the check
            if (checklistSlots[i].checkboxState == CheckboxState.Checked)
                checklistSlots[i].checkSprite.color = Color.white;

            checklistSlots[i].transform.DOLocalMoveX(0.0f, enterTime).SetEase(enterEase);
            t = 0;
            while (t < enterDelay)
            {
                yield return null;
                t += Time.deltaTime;
            }
        }

        // wait for dragonslot enter animations to end
        t = 0;
        while (t < enterTime + 0.02f)
        {
            yield return null;
            t += Time.deltaTime;
        }

        // fade checks of newly checked dragons
        foreach (ChecklistSlot slot in checklistSlots)
        {
            if (slot.isActive && slot.checkboxState == CheckboxState.NewlyChecked)
            {
                slot.checkSprite.DOFade(1.0f, checkFadeTime);
                // Marking the slot Checked here is what makes later shows of the same world
                // display it without a fade.
                slot.checkboxState = CheckboxState.Checked;
            }
        }

        // wait for checks to fade
        t = 0;
        while (t < checkFadeTime + timeBeforeExitOnComplete)
        {
            yield return null;
            t += Time.deltaTime;
        }

        // exit checklist
        if (doFinalCheckSequence)
            yield return StartCoroutine(CoExitChecklist());
    }

    /// <summary>
    /// Does nothing if the list isn't open or the object is inactive, so checklistOpen stays as it
    /// was.
    /// </summary>
    public void ExitChecklist()
    {
        if (checklistOpen && gameObject.activeInHierarchy)
            StartCoroutine(CoExitChecklist());
    }

    /// <summary>
    /// Moves every slot off, active or not, staggered by enterDelay. checklistOpen is cleared after
    /// the stagger loop, which can be before the last slide has finished. With 8 slots that is
    /// after 1.6 s.
    /// </summary>
    IEnumerator CoExitChecklist()
    {
        // slide all dragons off screen
        // go in reverse order - weird, but makes the dragons move in numerically increasing order
        for (int i = checklistSlots.Length - 1; i >= 0; i--)
        {
            checklistSlots[i].transform.DOLocalMoveX(offscreenDistance, exitTime).SetEase(exitEase);
            float t = 0;
            while (t < enterDelay)
            {
                yield return null;
                t += Time.deltaTime;
            }
        }

        checklistOpen = false;
    }
    #endregion


    #region Nested Types
    /// <summary>
    /// toothType is looked up in SavedGameManager.toothToPowerupDict and
    /// jPowerUpManager.DragonTeeth, and displayName goes straight into the slot label.
    /// </summary>
    [System.Serializable]
    public struct ChecklistDragon
    {
        public jPowerUpManager.DragonToothType toothType;
        public string displayName;
    }

    /// <summary>
    /// A wrapper struct, since Unity does not serialize a list of lists directly; each entry holds
    /// one world's dragons.
    /// </summary>
    [System.Serializable]
    public struct ChecklistDragonList
    {
        public List<ChecklistDragon> list;
    }

    /// <summary>
    /// isActive and checkboxState are auto-properties, which Unity does not serialize, so they hold
    /// runtime state only.
    /// </summary>
    [System.Serializable]
    public class ChecklistSlot
    {
        public bool isActive { get; set; }
        public CheckboxState checkboxState { get; set; }

        public Transform transform;
        public SpriteRenderer checkSprite;
        public UILabel label;
    }
    #endregion
}
