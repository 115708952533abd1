/*
 * Pushes a named CameraEvent to CameraManager when the player enters this trigger. Depending on
 * serialized flags, it removes the event again on exit, after a one-second timeout or on despawn.
 * Enter runs as a coroutine that can switch off a DistanceToZoom on the same object and waits a
 * frame before adding the event. OnTriggerStay and OnTriggerExit keep playerInsideCollider
 * current. LateUpdate keeps retrying removal while the player is outside, because removal is
 * skipped while the movement reports inPocketSection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraEventTrigger : MonoBehaviour
{
    public string camEventName = "CAM EVENT";
    [SerializeField] private bool allowMultipleTriggers = false;
    [SerializeField] private bool endOnTriggerExit = true;
    [SerializeField] private bool endDistanceToZoomOnTrigger = false;
    [SerializeField] private bool endOnTimerAndDespawn = false;
    /// <summary>
    /// The default event locks both axes at position 0, uses zero zoom and offset, and runs
    /// independent of time scale.
    /// </summary>
    [SerializeField] private CameraEvent camEvent = new CameraEvent(0f, 0f, true, true, 0f, 0f, 0f, true, null, 0f, false, false);

    private DistanceToZoom distToZoom;
    /// <summary>
    /// Set on the first entry and never cleared, so without allowMultipleTriggers the event is
    /// added at most once for this component.
    /// </summary>
    private bool alreadyTriggered;
    private bool playerInsideCollider;
    private float timer;
    private const float TIMEOUT_TIME = 1;

    private void Awake()
    {
        alreadyTriggered = false;
        // The DistanceToZoom is only fetched, and later only used, when this flag is set.
        if (endDistanceToZoomOnTrigger)
            distToZoom = GetComponent<DistanceToZoom>();
    }

    private IEnumerator OnTriggerEnter(Collider other)
    {
        if (!alreadyTriggered || allowMultipleTriggers)
        {
            if (other.CompareTag("Player"))
            {
                playerInsideCollider = true;

                if (endDistanceToZoomOnTrigger)
                    distToZoom.turnedOff = true;

                // Waits one frame after turning off DistanceToZoom before the camera event is
                // added.
                yield return null;

                CameraManager.instance.AddCameraEvent(camEventName, camEvent);
                timer = 0f;

                alreadyTriggered = true;
            }
        }

        yield return null;
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerInsideCollider = true;
        }
    }

    private void LateUpdate()
    {
        if (alreadyTriggered)
        {
            if (!playerInsideCollider && endOnTriggerExit && !jCharInterface.instance.movement.inPocketSection)
            {
                CameraManager.instance.RemoveCameraEvent(camEventName);
            }

            if (endOnTimerAndDespawn)
            {
                // Timer restarts whenever the event is added, so one second after that the event is
                // removed every frame until the next trigger.
                timer += Time.deltaTime;
                if (timer >= TIMEOUT_TIME)
                {
                    CameraManager.instance.RemoveCameraEvent(camEventName);
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerInsideCollider = false;

            // An exit during a pocket section leaves the event in place for LateUpdate to remove
            // later.
            if (endOnTriggerExit && !jCharInterface.instance.movement.inPocketSection)
            {
                CameraManager.instance.RemoveCameraEvent(camEventName);
            }
        }
    }

    private void OnDespawned()
    {
        if (endOnTimerAndDespawn)
        {
            // Despawn removal follows the timer flag, not endOnTriggerExit.
            CameraManager.instance.RemoveCameraEvent(camEventName);
        }
    }
}

/// <summary>
/// A settings bag handed to CameraManager; the constructor defaults leave the locks, delay and
/// special modes off.
/// </summary>
[System.Serializable]
public struct CameraEvent
{
    public float zoom, xOffset;
    public bool lockX, lockY;
    public float lockXPos, lockYPos;
    public float unlockDelay;
    public bool timeScaleIndependent;
    public Transform lockToTransform;
    public float lockWithinDistance;
    public bool disableZoomLimit;
    public bool dontDoZoomOrOffset;

    public CameraEvent(float zoom, float xOffset, bool lockX = false, bool lockY = false, float lockXPos = 0, float lockYPos = 0,
        float unlockDelay = 0, bool timeScaleIndependent = false, Transform lockToTransform = null, float lockWithinDistance = 0, bool disableZoomLimit = false, bool dontDoZoomOrOffset = false)
    {
        this.zoom = zoom;
        this.xOffset = xOffset;
        this.lockX = lockX;
        this.lockY = lockY;
        this.lockXPos = lockXPos;
        this.lockYPos = lockYPos;
        this.unlockDelay = unlockDelay;
        this.timeScaleIndependent = timeScaleIndependent;

        this.lockToTransform = lockToTransform;
        this.lockWithinDistance = lockWithinDistance;
        this.disableZoomLimit = disableZoomLimit;
        this.dontDoZoomOrOffset = dontDoZoomOrOffset;
    }

    public override string ToString()
    {
        // lockToTransform is printed by its name, or as None when unassigned.
        return string.Format("zoom: {0},  xOffset: {1}, lockToTransform: {2}, lockX: {3},  lockY: {4}, lockXPos: {5}, lockYPos: {6}, unlockDelay:t {7}, timeScaleIndependent: {8}",
            zoom, xOffset, (lockToTransform == null ? "None" : lockToTransform.name), lockX, lockY, lockXPos, lockYPos, unlockDelay, timeScaleIndependent);
    }
}
