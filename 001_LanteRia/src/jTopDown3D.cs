/*
 * Runs a pooled group of dragon slots that the character can hit. SetupPoolSC gives each slot a
 * dragon picked from a supplied list, fades it in under the Trans shader and then swaps to Diff. A
 * trigger calls HitTopDown, which fires only while bTrip is set: it starts landing on the spawn
 * manager and hides the hit slot after TURN_OFF_TIME. Update returns the group to the level's pool
 * once it rises far enough above the character, unless a fade is running. FadeOut fades every slot
 * and schedules a delayed despawn, and OnSpawned resets the flags so a reused instance starts
 * clean.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using DG.Tweening;

public class jTopDown3D : MonoBehaviour {

    /// <summary>
    /// Slots indexed by jTopDown3DColTrigger.DragIndex, so trigger indices must match positions in
    /// this array.
    /// </summary>
    public Drag3D[] DragonsInPool;

    /// <summary>
    /// Sorting layer and order that Awake applies to every body and head renderer.
    /// </summary>
    [SerializeField]
    private string layer;

    [SerializeField]
    private int orderInLayer;

    public Shader Diff;
    public Shader Trans;

    /// <summary>
    /// When true, Awake skips sorting setup and Update never despawns the group.
    /// </summary>
    public bool bChemo = false;

    bool charLanding = false;
    bool bfade = false;
    bool bTrip = true;

    [System.Serializable]
    public class Drag3D
    {
        /// <summary>
        /// Filled by SpawnDragon and handed to StartLanding when this slot is hit.
        /// </summary>
        public jDragComplete myInfo;

        public Renderer myRenderer;
        public Renderer myHead;
    }

    List<GameObject> m_availDrags;

    /// <summary>
    /// Used both as the despawn delay after FadeOut and as the wait before TurnOff hides a hit
    /// dragon.
    /// </summary>
    private const float TURN_OFF_TIME = 2f;

	void Awake ( ) {

        if (bChemo) return;

        foreach (Drag3D drag in DragonsInPool)
        {
            drag.myRenderer.sortingLayerName = layer;
            drag.myRenderer.sortingOrder = orderInLayer;
            if(drag.myHead != null)
            {
                drag.myHead.sortingLayerName = layer;
                drag.myHead.sortingOrder = orderInLayer;
            }
        }
    }

    void Start() {
        bTrip = true;
    }

	void OnSpawned () {

        bfade = false;
        bTrip = true;
		charLanding = false;
	}

    // Update is called once per frame
    void Update()
    {
        if (bChemo || LanteRia.Singleton<LoadingManager>.instance.currentWorld == 3) return;
		if ( !bfade ) {
			// The threshold is higher during landing. With the character at y = 100, the group
			// despawns above y = 500 normally, or above y = 3100 during landing.
			if (transform.position.y > jCharInterface.instance.transform.position.y + ( charLanding || jSpawnMangager.doingLandingCoroutine ? 3000f : 400f ) ) {
				if(PoolManager.Pools[jSpawnMangager.m_instance.LevelName] != null) {
                    PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform);
				}
			}
		}


    }

    public void SetupPoolSC(List<GameObject> availDrags, bool specialCaseActive, bool spawnSpecialCaseThisLayer)
	{
		m_availDrags = new List<GameObject>( );

		m_availDrags = availDrags;
		
		for ( int i = 0; i < DragonsInPool.Length; i++ ) {

			// Only slot 3 can receive the special dragon, and only when both flags are set.
			bool firstHitWrist = specialCaseActive && spawnSpecialCaseThisLayer && i == 3;
			StartCoroutine(SpawnDragon(DragonsInPool[i], firstHitWrist, specialCaseActive));
		}
    }

    public void DoDelayFade() { StartCoroutine(DelayFade(1f)); }

    public IEnumerator DelayFade(float _ftime)
    {
        float t = 0f;

        // Counts frame time until it passes _ftime, so the fade starts a frame or so after the
        // delay.
        while (t <= _ftime)
        {
            yield return null;
            t += Time.deltaTime;
        }

        FadeOut();
    }

    public void FadeOut()
    {
        // Clearing bTrip stops later hits from starting a landing while the group fades.
        bTrip = false;
        bfade = true;
		charLanding = true;

        foreach (Drag3D drag in DragonsInPool)
        {
            // Without a Trans shader, no slot fades, but the despawn below still runs.
            if (Trans == null) break;

            drag.myRenderer.material.shader = Trans;
            iTween.FadeTo(drag.myRenderer.gameObject, 0f, 1f);

            if(drag.myHead != null)
            {
                drag.myHead.material.shader = Trans;
                iTween.FadeTo(drag.myHead.gameObject, 0f, 1f);
            }
        }

        // Despawns after TURN_OFF_TIME, which leaves the 1-second fade time to finish.
        PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform, TURN_OFF_TIME);
    }

    /// <summary>
    /// Applies Standard-shader blend settings: 1 opaque, 2 alpha-test cutout, 3 alpha-blended fade,
    /// 4 premultiplied transparent. Any other value changes nothing.
    /// </summary>
    void ChangeBlendMode(Material _mat, int _nMode)
    {
        switch (_nMode)
        {
            case 1:
                _mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                _mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                _mat.SetInt("_ZWrite", 1);
                _mat.DisableKeyword("_ALPHATEST_ON");
                _mat.DisableKeyword("_ALPHABLEND_ON");
                _mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                _mat.renderQueue = -1;
                break;
            case 2:
                _mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                _mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                _mat.SetInt("_ZWrite", 1);
                _mat.EnableKeyword("_ALPHATEST_ON");
                _mat.DisableKeyword("_ALPHABLEND_ON");
                _mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                _mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.AlphaTest;
                break;
            case 3:
                _mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                _mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                _mat.SetInt("_ZWrite", 0);
                _mat.DisableKeyword("_ALPHATEST_ON");
                _mat.EnableKeyword("_ALPHABLEND_ON");
                _mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                _mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                break;
            case 4:
                _mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                _mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                _mat.SetInt("_ZWrite", 0);
                _mat.DisableKeyword("_ALPHATEST_ON");
                _mat.DisableKeyword("_ALPHABLEND_ON");
                _mat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                _mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                break;
        }
    }

    IEnumerator SpawnDragon(Drag3D _drag, bool spawnSpecialCase, bool specialCaseActive)
	{
		// With an empty list the coroutine ends at once and the slot's renderers keep their
		// current state.
		if(m_availDrags.Count > 0)
		{
            jDragComplete sel = null;
			if(spawnSpecialCase)
			{
                // The last entry is the special dragon.
                sel = m_availDrags[m_availDrags.Count - 1].GetComponent<jDragComplete>();
			}
			else if(specialCaseActive)
			{	
				// Integer Random.Range excludes its maximum, so Count-1 leaves the last entry out
				// of normal picks while the special case is active.
				sel = m_availDrags[UnityEngine.Random.Range(0,m_availDrags.Count-1)].GetComponent<jDragComplete>();
			}
			else
			{
				sel = m_availDrags[UnityEngine.Random.Range(0,m_availDrags.Count)].GetComponent<jDragComplete>();
			}
			
			_drag.myInfo = sel;
			_drag.myRenderer.material = sel.DragonTexture;
			// The fade-in runs under Trans, and the swap to Diff happens once it completes.
			_drag.myRenderer.material.shader = Trans;
            if(_drag.myHead != null)
            {
                _drag.myHead.GetComponent<MeshFilter>().mesh = sel.headMesh;
                _drag.myHead.transform.localScale = Vector3.one;
                _drag.myHead.material = sel.headMaterial;
                _drag.myHead.material.shader = Trans; 
                _drag.myHead.transform.localPosition = sel.headOffset;
            }
            

            // Waits one frame after setting material and mesh before the renderers are enabled.
            yield return null;

            _drag.myRenderer.enabled = true;
			
			iTween.FadeTo(_drag.myRenderer.gameObject, 1f, 2f);

            if(_drag.myHead != null)
            {
                _drag.myHead.enabled = true;
                iTween.FadeTo(_drag.myHead.gameObject, 1f, 2f);
            }
			
			float t = 0f;
			// Matches the 2-second FadeTo, so Diff is applied only after the fade completes.
			while(t < 2f)
			{
				yield return null;
				t += Time.deltaTime;
			}
				
			_drag.myRenderer.material.shader = Diff;
            if(_drag.myHead != null)
            {
                _drag.myHead.material.shader = Diff;
            }
        }
    }

    public void HitTopDown(int _mDragIndex)
    {
        // bTrip makes this fire at most once per spawn, and nothing fires while loading.
        if (bTrip && !LoadingManager.LOADING)
        {
            StartCoroutine(jSpawnMangager.m_instance.StartLanding(DragonsInPool[_mDragIndex].myInfo, 0f));
            jSpawnMangager.m_instance.RemoveDrag();
            bTrip = false;

            // Hides the hit slot after TURN_OFF_TIME; the other slots stay visible.
            StartCoroutine(TurnOff(_mDragIndex));
            jCharInterface.instance.HitSkydiveDragon();

            jUIControl.m_Instance.HideSkydiveChecklist();
        }
    }

	IEnumerator TurnOff( int _nIndex ) {
        float t = 0f;
        while( t < TURN_OFF_TIME) {
			yield return null;
            t += Time.deltaTime;
		}

        // If the slot has no body renderer, every child renderer is disabled instead.
        if(DragonsInPool[_nIndex].myRenderer != null)
        {
            DragonsInPool[_nIndex].myRenderer.enabled = false;
            if(DragonsInPool[_nIndex].myHead != null)
            {
                DragonsInPool[_nIndex].myHead.enabled = false;
            }
        }
        else
        {
            Renderer[] renders = GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in renders)
                rend.enabled = false;
        }
		yield return null;
	}
}
