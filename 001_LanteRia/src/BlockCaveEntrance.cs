/*
 * Handles a cave trigger that reacts to the player. Objects tagged PlatCaveExit act as exits: they
 * switch the parent BlockCavePlatform's colliders for leaving and report the exit to the player's
 * movement, optionally with a one-second delay. Other triggers switch the colliders for entering.
 * Pocket-section entrances also enable their listed colliders.
 */
using UnityEngine;

public class BlockCaveEntrance : MonoBehaviour
{
    private const string EXIT_TAG = "PlatCaveExit";
    private const float EXIT_SORT_DELAY = 1f;

    [Header("Block Plat Exit")]
    [SerializeField] private bool exitSortDelay;

    [Header("Pocket Section Entrance")]
    [SerializeField] private Collider[] pocketSectionEntranceCols;

    [SerializeField] private bool isPocketSection;

    private BlockCavePlatform parentPlatform;
    private bool isExit;

    void Awake()
    {
        parentPlatform = GetComponentInParent<BlockCavePlatform>();
        // The tag is read once here, so retagging the object later does not change its role.
        isExit = CompareTag(EXIT_TAG);
    }

    void OnTriggerEnter(Collider other)
    { 
        if (other.CompareTag("Player"))
        {
            if (isPocketSection)
            {
                foreach (Collider col in pocketSectionEntranceCols) { col.enabled = true; }
            }

            if (isExit)
            {
                if (parentPlatform != null) { parentPlatform.PlayerExitColliderSwitch(); }
                // Passes a delay of 1 second when exitSortDelay is set, otherwise 0.
                jCharInterface.instance.movement.CaveExitTriggered(exitSortDelay ? EXIT_SORT_DELAY : 0);
            }
            else if (parentPlatform != null) { parentPlatform.PlayerEnterColliderSwitch(); }
        }
    }

    void OnTriggerStay(Collider other)
    {
        // Repeats the enter or exit handling on each physics step while the player stays inside;
        // the pocket colliders are enabled only on entry.
        if (other.CompareTag("Player"))
        {
            if (isExit)
            {
                if (parentPlatform != null) { parentPlatform.PlayerExitColliderSwitch(); }
                jCharInterface.instance.movement.CaveExitTriggered(exitSortDelay ? EXIT_SORT_DELAY : 0);
            }
            else if (parentPlatform != null) { parentPlatform.PlayerEnterColliderSwitch(); }
        }
    }
}
