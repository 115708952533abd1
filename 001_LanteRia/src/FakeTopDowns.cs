/*
 * One-shot dragon flyover. StartFakeTopDownSequence swaps in the special dragon material, head
 * mesh and offset when the spawn manager asks for the special case, activates the object and
 * starts the coroutine. The coroutine can place the group at the background position plus bgOffset
 * with a random tilt. It then restarts every child Animator, holds still for timeBeforeSweepOff
 * seconds, slides left until killTime seconds have passed in total, and deactivates itself.
 */
using System.Collections;
using UnityEngine;

public class FakeTopDowns : MonoBehaviour
{
    [SerializeField]
    private Vector3 randomRotation;
    [SerializeField]
    private float killTime = 37.0f;
    [SerializeField]
    private float timeBeforeSweepOff = 7.0f;
    [SerializeField]
    private float sweepOffSpeed = 10.0f;
    [SerializeField]
    private Vector3 bgOffset = new Vector3(0.0f, -500.0f, 200.0f);

    [Header("Special Dragon")]
    [SerializeField]
    private SkinnedMeshRenderer specialDragonRenderer;
    [SerializeField]
    private Material specialDragonMaterial;
    [SerializeField]
    private MeshRenderer specialDragonHeadRenderer;
    [SerializeField]
    private Material specialDragonHeadMaterial;
    [SerializeField]
    private Mesh specialDragonHeadMesh;
    [SerializeField]
    private Vector3 specialDragonHeadOffset = Vector3.zero;

    private Animator[] animators;

    private void Awake()
    {
        animators = GetComponentsInChildren<Animator>();
    }

    public void StartFakeTopDownSequence(Vector3 bgPos, bool positionWithBG = true)
    {
        SetupDragons();

        // The object must be active before StartCoroutine, since Unity won't start a coroutine on
        // an inactive object.
        gameObject.SetActive(true);
        StartCoroutine(FakeTopDownSequence(bgPos, positionWithBG));
    }

    IEnumerator FakeTopDownSequence(Vector3 bgPos, bool positionWithBG = true)
    {
        if(positionWithBG)
        {
            transform.position = (bgPos + bgOffset);

            // Each axis gets its own random angle within plus or minus the matching randomRotation
            // component; x = 10 gives -10 to 10 degrees.
            float x = Random.Range(-randomRotation.x, randomRotation.x);
            float y = Random.Range(-randomRotation.y, randomRotation.y);
            float z = Random.Range(-randomRotation.z, randomRotation.z);

            // Resetting first stops the new tilt from adding onto the previous run's rotation.
            transform.rotation = Quaternion.identity;
            transform.Rotate(new Vector3(x, y, z));
        }

        foreach(Animator animator in animators)
        {
            animator.Play(0, 0, 0f);
        }

        float timer = 0.0f;
        while (timer < timeBeforeSweepOff)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        // The timer carries over from the first loop, so the sweep lasts killTime minus
        // timeBeforeSweepOff, which is 30 seconds with the defaults.
        while (timer < killTime)
        {
            yield return null;
            transform.Translate(Vector3.left * sweepOffSpeed * Time.deltaTime);
            timer += Time.deltaTime;
        }

        gameObject.SetActive(false);
    }

    private void SetupDragons() {
        if (jSpawnMangager.m_instance.useTopDownSpecialCase) {
            if (specialDragonRenderer != null) {
                specialDragonRenderer.material = specialDragonMaterial;
            }

            if (specialDragonHeadRenderer != null) {
                specialDragonHeadRenderer.GetComponent<MeshFilter>().mesh = specialDragonHeadMesh;
                specialDragonHeadRenderer.transform.localScale = Vector3.one;
                specialDragonHeadRenderer.material = specialDragonHeadMaterial;
                specialDragonHeadRenderer.transform.localPosition = specialDragonHeadOffset;
            }
        }
    }
}
