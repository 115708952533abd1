/*
 * Drives a dead-head overlay for a dragon head through its material's "_Alpha". Alpha is zeroed on
 * enable and raised by damage while the head lives. It is set to 1 after ChangeDelay once health
 * from the sibling DragonHeadSequence reaches zero.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class DeadHeadMatController : MonoBehaviour
{
    public Material DeadHeadMaterial;
	[Tooltip("How long to wait before changing to the dead head (in order to sync with the white flash)")]
    public float ChangeDelay = 0.25f;

    private bool m_foundPlayer;
    private DragonHeadSequence headSequence;
    private bool alreadyChangedDeadHead;

	void OnEnable()
    {
        headSequence = GetComponent<DragonHeadSequence>();
        DeadHeadMaterial.SetFloat("_Alpha", 0);
    }

    // Update is called once per frame
    void Update()
    {
        if (DeadHeadMaterial && headSequence.DragonHealth <= 0 && !alreadyChangedDeadHead)
        {
            StartCoroutine(DelaySetDeadHead());
            // Latched so the delayed switch is started only once.
            alreadyChangedDeadHead = true;
        }
    }

    IEnumerator DelaySetDeadHead()
    {
        yield return new WaitForSeconds(ChangeDelay);
        DeadHeadMaterial.SetFloat("_Alpha", 1f);
    }

    public void OnApplyDamage()
    {
        if (headSequence.DragonHealth > 0)
        {
            // Lerp clamps health to 0..1, so health 0.5 gives alpha 0.25 and health 1 or more
            // gives 0.
            float setFadeValue = Mathf.Lerp(.5f, 0, headSequence.DragonHealth);
            DeadHeadMaterial.SetFloat("_Alpha", setFadeValue);
        }
    }
}
