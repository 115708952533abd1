using UnityEngine;

/// <summary>
/// His poses are Animator bools named after the speech events that ask for them
/// (AppraiserRoom.STMEvent).
/// </summary>
public class AppraiserDave : MonoBehaviour {
    private static readonly int[] talkHashes = {
        Animator.StringToHash("TalkStop"),
        Animator.StringToHash("Talk"),
        Animator.StringToHash("TalkLong")
    };
    private static readonly int[] gestureHashes = {
        Animator.StringToHash("Idle"),
        Animator.StringToHash("TankHandScoop"),
        Animator.StringToHash("ShelfHandOpen"),
        Animator.StringToHash("ShelfHandThumb"),
        Animator.StringToHash("Lean")
    };
    private static readonly int selectedHash = Animator.StringToHash("Selected");
    private static readonly int waveHash = Animator.StringToHash("Wave");

    [Header("Assign Refs")]
    [SerializeField] private GameObject greenLight;

    private Animator animator;

    private void Awake() {
        animator = GetComponent<Animator>();
        if (greenLight != null) {
            greenLight.SetActive(false);
        }
    }

    /// <summary>
    /// Called by the death screen once it has slid in: a Dave placed with his animator off starts
    /// animating there, in his idle pose.
    /// </summary>
    public void StartAnims() {
        animator.enabled = true;
        Talk(0);
        Gesture(0);
    }

    public void SelectDave() {
        animator.SetBool(selectedHash, true);
    }

    public void DeselectDave() {
        animator.SetBool(selectedHash, false);
    }

    public void Talk(int talk) {
        SetOnly(talkHashes, talk);
    }

    public void Gesture(int gesture) {
        SetOnly(gestureHashes, gesture);
    }

    public void WaveGoodbye() {
        Talk(0);
        Gesture(0);
        animator.SetTrigger(waveHash);
    }

    public void GreenLightOn() {
        greenLight.SetActive(true);
    }

    public void GreenLightOff() {
        greenLight.SetActive(false);
    }

    private void SetOnly(int[] hashes, int index) {
        for (int i = 0; i < hashes.Length; i++) {
            animator.SetBool(hashes[i], i == index);
        }
    }
}
