/*
 * Drives an eye iris: Update sets the iris animation's playback time from TestAngle, so 90 gives
 * 0.5 seconds and 180 gives 1.0 second.
 */
using UnityEngine;

public class jHeather : MonoBehaviour
{
    private Transform m_tIris;
    private AnimationState m_pIrisAnim;
    private tk2dSprite m_pIrisSprite;
    private Bounds m_pEyeBounds;
    private Transform m_tChar;

    public float TestAngle;

    private void Awake()
    {
        // Needs a child named Iris with an Animation holding an Iris clip, a tk2dSprite and a
        // MeshFilter.
        m_tIris = this.transform.Find("Iris");
        m_pIrisAnim = m_tIris.GetComponent<Animation>()["Iris"];
        m_pIrisSprite = m_tIris.GetComponent<tk2dSprite>();
        m_pEyeBounds = m_tIris.GetComponent<MeshFilter>().mesh.bounds;
    }

    void Start()
    {
        // Requires an object tagged Player in the scene when Start runs.
        m_tChar = GameObject.FindWithTag("Player").transform;
    }

    void Update()
    {
        m_pIrisAnim.time = TestAngle / 180f;

        Vector2 v2EyeCenter = m_tIris.TransformPoint((Vector2) m_pEyeBounds.center);
        Vector2 v2EyeRight = m_tIris.TransformPoint((Vector2) m_pEyeBounds.center + new Vector2(-m_pEyeBounds.extents.x, m_pEyeBounds.extents.y));
        Vector2 v2EyeLeft = m_tIris.TransformPoint((Vector2) m_pEyeBounds.center - new Vector2(m_pEyeBounds.extents.x, m_pEyeBounds.extents.y));

        Vector2 v2UpDir = (v2EyeRight + v2EyeLeft) * 0.5f;
        Vector2 v2CoreTransform = v2UpDir - v2EyeCenter;

        Vector2 v2EyeCharDist = (Vector2) m_tChar.position - v2EyeCenter;
    }
}
