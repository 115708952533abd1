/*
 * Sets the sorting layer and order on a tk2dSprite's renderer, a plain Renderer or a SortingGroup.
 * Awake works out which one from myType, auto-detecting when it is NONE, then applies any
 * inspector overrides. OnSpawned gives each spawn the next value of a counter shared by all
 * instances, so later spawns tend to draw over earlier ones. ExecuteInEditMode makes Awake run in
 * the editor too.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class Sorting : MonoBehaviour
{
    /// <summary>
    /// Static and shared by every instance. It holds -10000 to 10000: the first spawn gets -9999,
    /// and after 10000 it wraps to -10000.
    /// </summary>
    public static int orderCounter = -10000;

    public MyType myType;

    public bool layerOverride;
    public string myLayer;

    public bool orderOverride;
    /// <summary>
    /// A short keeps the override within -32768 to 32767.
    /// </summary>
    public short myOrder;

    private tk2dSprite mySprite;
    private Renderer myRend;
    private SortingGroup myGroup;

    public enum MyType
    {
        NONE, SPRITE, MESH, GROUP
    }

    //=========================Unity Methods=========================//

    private void Awake()
    {
        // NONE checks for a SortingGroup first, then a tk2dSprite, then a Renderer. If none is
        // found it stays NONE, and both setters do nothing.
        switch (myType)
        {
            case MyType.NONE: //go through ALL methods to find what 'this' is = error correction
                myGroup = GetComponent<SortingGroup>();
                if (myGroup == null)
                {
                    mySprite = GetComponent<tk2dSprite>();
                    myRend = GetComponent<Renderer>();
                    if (mySprite == null)
                    {
                        if (myRend != null) // is Vapor
                        {
                            myType = MyType.MESH;
                        }
                    }
                    else //is Mush
                    {
                        myType = MyType.SPRITE;
                    }
                }
                else //is GM_Boss_Laser set it to Group - put multiple sorting objects in 1 group? e.g. masking? = clips sprites that are out of mask ROI
                {
                    myType = MyType.GROUP;
                }
                break;
            case MyType.SPRITE:
                // The sprite case also caches the Renderer, because SetOrder writes through
                // myRend.
                mySprite = GetComponent<tk2dSprite>();
                myRend = GetComponent<Renderer>();
                break;
            case MyType.MESH:
                myRend = GetComponent<Renderer>();
                break;
            case MyType.GROUP:
                myGroup = GetComponent<SortingGroup>();
                break;
            default:
                break;
        }

        #region Overrides
        // Overrides run after the type is resolved, so the setters take the right branch.
        if (layerOverride)
        {
            SetLayer(myLayer);
        }
        if (orderOverride)
        {
            SetOrder(myOrder);
        }
        #endregion
    }

    private void OnSpawned()
    {
        #region SetOrder

        // Each spawn advances the shared counter, even when the order is overridden.
        orderCounter++;
        if (orderCounter > 10000)
        {
            orderCounter = -10000;
        }

        // An overridden order keeps the value Awake applied.
        if (!orderOverride)
        {
            SetOrder(orderCounter);
        }
        #endregion
    }
    //=========================METHODS=========================//

    #region SortingSetters

    public void SetOrder(int _nOrder)
    {
        switch (myType)
        {
            case MyType.NONE:
                break;
            case MyType.SPRITE:
                myRend.sortingOrder = _nOrder;
                break;
            case MyType.MESH:
                myRend.sortingOrder = _nOrder;
                break;
            case MyType.GROUP:
                myGroup.sortingOrder = _nOrder;
                break;
            default:
                break;
        }
    }

    public void SetLayer(string _layer)
    {
        switch (myType)
        {
            case MyType.NONE:
                break;
            case MyType.SPRITE:
                // Reaches the same Renderer through the sprite rather than the cached myRend.
                mySprite.GetComponent<Renderer>().sortingLayerName = _layer;
                break;
            case MyType.MESH:
                myRend.sortingLayerName = _layer;
                break;
            case MyType.GROUP:
                myGroup.sortingLayerName = _layer;
                break;
            default:
                break;
        }
    }

    #endregion
}
