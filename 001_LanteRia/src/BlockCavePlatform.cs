/*
 * Sets up a breakable cave platform's draw order and manages its inner colliders and shadow
 * overlays. Start picks one of two sorting passes by `defractured` and disables every collider in
 * `colliders`. `PlayerEnterColliderSwitch` turns those colliders on and `PlayerExitColliderSwitch`
 * turns them off, with `playerIsInside` guarding against repeated calls. The first call to
 * `BlockPlatformFractured` fades the shadow overlays out and switches the colliders off; later
 * calls do nothing. `OnSpawned` restores the fractured flag, shadow opacity and, for defractured
 * platforms, child activity, so a pooled instance can be reused.
 */
using UnityEngine;
using PathologicalGames;
using DG;
using DG.Tweening;

public class BlockCavePlatform : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private bool defractured;
    [Header("Sorting")]
    [SerializeField] private string caveSortingLayer = "Platforms";

    /// <summary>
    /// Shadow boxes and deep backgrounds use this layer, and the other groups use
    /// `caveSortingLayer`. Sorting orders only compare within one layer, so the full back-to-front
    /// stack below holds only while both names match, as they do by default.
    /// </summary>
    [SerializeField] private string deepBackgroundLayer = "Platforms";

    /// <summary>
    /// Lower orders draw further back. With the defaults the stack from back to front is: deep BG
    /// -350, BG -300, inside plats -250, shadow box -199, FG -150, top plats -125, 2F shadow box
    /// -99, 2F FG -50, 2F top plats -25. Each shadow layer therefore sits just above its floor's
    /// inner parts and below its foreground.
    /// </summary>
    [SerializeField] private int deepBGOrder = -350;
    [SerializeField] private int bgOrder = -300;
    [SerializeField] private int insidePlatsOrder = -250;
    [SerializeField] private int fgOrder = -150;
    [SerializeField] private int topPlatsOrder = -125;
    [SerializeField] private int fgOrder2F = -50;
    [SerializeField] private int topPlatsOrder2F = -25;
    [SerializeField] private int shadowBoxOrder = -199;
    [SerializeField] private int shadowBoxOrder2F = -99;
    /// <summary>
    /// Duration in seconds of the fade-out that `BlockPlatformFractured` starts on every shadow
    /// box.
    /// </summary>
    [SerializeField] private float shadowFadeTime = 0.25f;
    public bool smallSize;
    
    /// <summary>
    /// In `Setup` each entry is a parent whose direct children carry the `MeshRenderer`s. In
    /// `DefracturedSetup` each entry must itself carry one. A missing renderer makes `GetComponent`
    /// return null, and the assignment after it then throws.
    /// </summary>
    [Header("Assign Sorting Groups")]
    [SerializeField] private Transform[] deepBGs;
    [SerializeField] private Transform[] BGs;
    [SerializeField] private Transform[] insidePlats;
    [SerializeField] private Transform[] FGs;
    [SerializeField] private Transform[] topPlats;
    [SerializeField] private Transform[] FG2F;
    [SerializeField] private Transform[] topPlats2F;
    [SerializeField] private MeshRenderer[] shadowBoxes;
    [SerializeField] private MeshRenderer[] shadowBoxes2F;

    [Header("Assign Colliders")]
    [SerializeField] private BoxCollider[] colliders;
    /// <summary>
    /// Mirrors whether `colliders` are currently enabled, so the enter and exit switches toggle
    /// them only on an actual change.
    /// </summary>
    private bool playerIsInside = false;
    /// <summary>
    /// Set on the first fracture so the fade and collider switch-off run once per spawn;
    /// `OnSpawned` clears it.
    /// </summary>
    private bool fractured = false;

    private void Start()
    {
        if (defractured == true)
        {
            DefracturedSetup();
        }
        else
        {
            Setup();
        }

        // Reset here as well as in `OnSpawned`, so the guards start from a known state before the
        // first spawn.
        fractured = false;
        playerIsInside = false;

        //Disable all colliders
        foreach (BoxCollider c in colliders)
        {
            c.enabled = false;
        }
    }

    /// <summary>
    /// Assigns a layer and order to the renderer of every direct child of each assigned parent.
    /// Grandchildren are not visited, and shadow boxes are left untouched in this pass.
    /// </summary>
    private void Setup()
    {
        //Set deep bg sorting layers
        foreach (Transform parentTransform in deepBGs)
        {
            foreach (Transform t in parentTransform)
            {
                MeshRenderer mesh = t.GetComponent<MeshRenderer>();
                mesh.sortingLayerName = deepBackgroundLayer;
                mesh.sortingOrder = deepBGOrder;
            }
        }

        foreach (Transform parentTransform in deepBGs)
        {
            foreach (Transform t in parentTransform)
            {
                MeshRenderer mesh = t.GetComponent<MeshRenderer>();
                mesh.sortingLayerName = deepBackgroundLayer;
                mesh.sortingOrder = deepBGOrder;
            }
        }

        //Set bg sorting layers
        foreach (Transform parentTransform in BGs)
        {
            foreach (Transform t in parentTransform)
            {
                MeshRenderer mesh = t.GetComponent<MeshRenderer>();
                mesh.sortingLayerName = caveSortingLayer;
                mesh.sortingOrder = bgOrder;
            }
        }

        //Set inside plat sorting layers
        foreach (Transform parentTransform in insidePlats)
        {
            foreach (Transform t in parentTransform)
            {
                MeshRenderer mesh = t.GetComponent<MeshRenderer>();
                mesh.sortingLayerName = caveSortingLayer;
                mesh.sortingOrder = insidePlatsOrder;
            }
        }

        //Set fg sorting layers
        foreach (Transform parentTransform in FGs)
        {
            foreach (Transform t in parentTransform)
            {
                MeshRenderer mesh = t.GetComponent<MeshRenderer>();
                mesh.sortingLayerName = caveSortingLayer;
                mesh.sortingOrder = fgOrder;
            }
        }

        //Set top plat sorting layers
        foreach (Transform parentTransform in topPlats)
        {
            foreach (Transform t in parentTransform)
            {
                MeshRenderer mesh = t.GetComponent<MeshRenderer>();
                mesh.sortingLayerName = caveSortingLayer;
                mesh.sortingOrder = topPlatsOrder;
            }
        }

        //Set 2F fg sorting layers
        foreach (Transform parentTransform in FG2F)
        {
            foreach (Transform t in parentTransform)
            {
                MeshRenderer mesh = t.GetComponent<MeshRenderer>();
                mesh.sortingLayerName = caveSortingLayer;
                mesh.sortingOrder = fgOrder2F;
            }
        }

        //Set 2F plat sorting layers
        foreach (Transform parentTransform in topPlats2F)
        {
            foreach (Transform t in parentTransform)
            {
                MeshRenderer mesh = t.GetComponent<MeshRenderer>();
                mesh.sortingLayerName = caveSortingLayer;
                mesh.sortingOrder = topPlatsOrder2F;
            }
        }
    }

    /// <summary>
    /// Sorts the renderer on each assigned transform itself rather than on its children. It also
    /// sorts both shadow-box arrays, which `Setup` does not.
    /// </summary>
    private void DefracturedSetup()
    {
        //Set deep bg sorting layers
        foreach (Transform parentTransform in deepBGs)
        {
            MeshRenderer mesh = parentTransform.GetComponent<MeshRenderer>();
            mesh.sortingLayerName = deepBackgroundLayer;
            mesh.sortingOrder = deepBGOrder;
        }

        foreach (MeshRenderer mesh in shadowBoxes)
        {
            mesh.sortingLayerName = deepBackgroundLayer;
            mesh.sortingOrder = shadowBoxOrder;
        }

        foreach (MeshRenderer mesh in shadowBoxes2F)
        {
            mesh.sortingLayerName = deepBackgroundLayer;
            mesh.sortingOrder = shadowBoxOrder2F;
        }

        //Set bg sorting layers
        foreach (Transform parentTransform in BGs)
        {
            MeshRenderer mesh = parentTransform.GetComponent<MeshRenderer>();
            mesh.sortingLayerName = caveSortingLayer;
            mesh.sortingOrder = bgOrder;
        }

        //Set inside plat sorting layers
        foreach (Transform parentTransform in insidePlats)
        {
            MeshRenderer mesh = parentTransform.GetComponent<MeshRenderer>();
            mesh.sortingLayerName = caveSortingLayer;
            mesh.sortingOrder = insidePlatsOrder;
        }

        //Set fg sorting layers
        foreach (Transform parentTransform in FGs)
        {
            MeshRenderer mesh = parentTransform.GetComponent<MeshRenderer>();
            mesh.sortingLayerName = caveSortingLayer;
            mesh.sortingOrder = fgOrder;
        }

        //Set top plat sorting layers
        foreach (Transform parentTransform in topPlats)
        {
            MeshRenderer mesh = parentTransform.GetComponent<MeshRenderer>();
            mesh.sortingLayerName = caveSortingLayer;
            mesh.sortingOrder = topPlatsOrder;
        }

        //Set 2F fg sorting layers
        foreach (Transform parentTransform in FG2F)
        {
            MeshRenderer mesh = parentTransform.GetComponent<MeshRenderer>();
            mesh.sortingLayerName = caveSortingLayer;
            mesh.sortingOrder = fgOrder2F;
        }

        //Set 2F plat sorting layers
        foreach (Transform parentTransform in topPlats2F)
        {
            MeshRenderer mesh = parentTransform.GetComponent<MeshRenderer>();
            mesh.sortingLayerName = caveSortingLayer;
            mesh.sortingOrder = topPlatsOrder2F;
        }
    }

    /// <summary>
    /// Runs when the instance is reused from a pool and restores the state that a fracture changed.
    /// </summary>
    private void OnSpawned()
    {
        playerIsInside = false;
        fractured = false;

        foreach (MeshRenderer m in shadowBoxes)
        {
            // A zero-duration fade back to full opacity undoes the fade-out started in
            // `BlockPlatformFractured`.
            m.GetComponent<tk2dSprite>().DOFade(1f, 0f);
        }

        foreach (MeshRenderer m in shadowBoxes2F)
        {
            m.GetComponent<tk2dSprite>().DOFade(1f, 0f);
        }

        //If its defractured platform, reactivate all of its children
        if (defractured == true)
        {
            // Only direct children are reactivated. This brings back child blocks that
            // `BlockPlatformBlock.Explode` deactivated.
            foreach (Transform t in transform)
            {
                t.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Called by each child block as it explodes, so several blocks breaking still fade the shadows
    /// only once.
    /// </summary>
    public void BlockPlatformFractured()
    {
        if(fractured == true)
        {
            return;
        }

        fractured = true;

        for (int i = 0; i < shadowBoxes.Length; i++)
        {
            shadowBoxes[i].GetComponent<tk2dSprite>().DOFade(0f, shadowFadeTime);
        }

        for (int i = 0; i < shadowBoxes2F.Length; i++)
        {
            shadowBoxes2F[i].GetComponent<tk2dSprite>().DOFade(0f, shadowFadeTime);
        }

        // Drops the inner colliders if the player was inside. If the player was not inside, the
        // exit switch returns early and does nothing.
        PlayerExitColliderSwitch();
        fractured = true;
        
    }

    /// <summary>
    /// A repeated call while the player is already inside returns early and leaves the colliders as
    /// they are.
    /// </summary>
    public void PlayerEnterColliderSwitch()
    {
        if (playerIsInside == true)
        {
            return;
        }

        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = true;
        }

        playerIsInside = true;
    }

    /// <summary>
    /// Mirror of the enter switch: it only does work when `playerIsInside` is true.
    /// </summary>
    public void PlayerExitColliderSwitch()
    {
        if (playerIsInside == false)
        {
            return;
        }

        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }

        playerIsInside = false;
    }

}//e.O.F
