/*
 * Plays a full-screen drilling transition attached to the camera. Awake hides every part and
 * creates the player's drill character in two variants. StartDrillLoad picks one variant and fades
 * to black. Behind the black it reveals the scene and sets started, so Update begins scrolling two
 * tiles upward with growing speed. Whenever a tile rises past the end line, SetTile moves it below
 * the other tile with a new layout, so the two leapfrog endlessly. EndDrillLoad fades to black,
 * hides everything, fades back and destroys the object.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class DrillLoad : MonoBehaviour
{
    [SerializeField]
    private Transform tileATrans;
    [SerializeField]
    private Transform tileBTrans;
    [SerializeField]
    private SpriteRenderer fadeBlack;
    [SerializeField]
    private SpriteRenderer bg;
    [SerializeField]
    private SpriteRenderer tileASprite1;
    [SerializeField]
    private SpriteRenderer tileASprite2;
    [SerializeField]
    private SpriteRenderer tileBSprite1;
    [SerializeField]
    private SpriteRenderer tileBSprite2;
    [SerializeField]
    private Transform drillCharPar;
    [SerializeField]
    private GameObject particles;
    [SerializeField]
    private Sprite[] sprites;

    #region Constants
    private const float TOTAL_TIME = 12;

    private const float START_SPEED = 100;
    private const float MAX_SPEED = 600;
    private const float TIME_TO_MAX_SPEED = 7;

    /// <summary>
    /// Local y at which a scrolling tile is treated as off screen and gets moved below the other
    /// tile.
    /// </summary>
    private const float TILE_OFFSCREEN_END = 157f;

    private const float DRILL_SPEED = 2000;

    private bool started;

    private float currentSpeed;

    private bool ridingIjeoma;

    private GameObject drillCharacter;
    private GameObject drillCharacterIjeoma;
    private Transform drillCharTrans;
    private const string DRILL_CHAR_PATH = "DrillFakeCharacters/";
    private const string DRILL_CHAR_SYD = "DrillFakeSyd";
    private const string DRILL_CHAR_STAN = "DrillFakeStan";
    private const string DRILL_CHAR_SYD_IJEOMA = "DrillFakeIjeomaSyd";
    private const string DRILL_CHAR_STAN_IJEOMA = "DrillFakeIjeomaStan";
    #endregion

    private float timer;

    private int lastPick;

    private const float FADE_TIME = 2;

    // Use this for initialization
    void Awake()
    {
        currentSpeed = START_SPEED;

        // Tile B starts one unit above the lower edge of tile A's first sprite, so the two tiles
        // begin stacked.
        float min = tileASprite1.bounds.min.y + 1;
        tileBTrans.localPosition = new Vector3(0, min, 0);

        lastPick = 0;

        timer = 0;

        particles.SetActive(false);
        tileATrans.gameObject.SetActive(false);
        tileBTrans.gameObject.SetActive(false);
        bg.gameObject.SetActive(false);

        // Tile A starts with a single sprite; its second renderer is turned on only by layout 2 in
        // SetTile.
        tileASprite2.enabled = false;

        fadeBlack.color = Color.clear;

        // A Syd player loads the Syd prefab, and any other character loads the Stan prefab. Both
        // the plain and Ijeoma variants are created hidden, and StartDrillLoad later chooses which
        // one to show.
        drillCharacter = Instantiate(Resources.Load<GameObject>(DRILL_CHAR_PATH + ((jCharInterface.instance.WhoAmI == Character.Syd) ? DRILL_CHAR_SYD : DRILL_CHAR_STAN)), drillCharPar);
        drillCharacter.SetActive(false);

        drillCharacterIjeoma = Instantiate(Resources.Load<GameObject>(DRILL_CHAR_PATH + ((jCharInterface.instance.WhoAmI == Character.Syd) ? DRILL_CHAR_SYD_IJEOMA : DRILL_CHAR_STAN_IJEOMA)), drillCharPar);
        drillCharacterIjeoma.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Does nothing until StartDrillLoadCo has faded to black and set started.
        if (!started)
            return;

        // Only the plain drill character spins, at 2000 degrees per second around y; the Ijeoma
        // variant stays still.
        if(!ridingIjeoma)
            drillCharTrans.Rotate(Vector3.up * DRILL_SPEED * Time.deltaTime);

        tileATrans.localPosition += Vector3.up * currentSpeed * Time.deltaTime;
        tileBTrans.localPosition += Vector3.up * currentSpeed * Time.deltaTime;

        if(tileATrans.localPosition.y >= TILE_OFFSCREEN_END)
        {
            // Passing false repositions tile A under tile B; the next check does the reverse for
            // tile B.
            SetTile(false);
        }
        
        if(tileBTrans.localPosition.y >= TILE_OFFSCREEN_END)
        {
            SetTile(true);
        }

        // Speed rises linearly from 100 to 600 over 7 seconds, so at 3.5 s it is 350. Lerp clamps
        // at 1, so the frame that pushes timer past 7 sets exactly 600, and the speed stays there.
        if (timer < TIME_TO_MAX_SPEED)
        {
            timer += Time.deltaTime;
            currentSpeed = Mathf.Lerp(START_SPEED, MAX_SPEED, timer / TIME_TO_MAX_SPEED);
        }
    }

    void SetTile(bool tileB)
    {
        // Picks the recycled tile's two renderers plus the other tile's first renderer, whose
        // lower edge sets the new position.
        Transform tileTrans = tileB ? tileBTrans : tileATrans;
        SpriteRenderer tileSprite1 = tileB ? tileBSprite1 : tileASprite1;
        SpriteRenderer tileSprite2 = tileB ? tileBSprite2 : tileASprite2;
        SpriteRenderer prevTileSprite1 = tileB ? tileASprite1 : tileBSprite1;

        //Calculate position based on previous tile
        float min = prevTileSprite1.bounds.min.y + 1;
        // Only the world y changes; x and z are kept.
        Vector3 pos = tileTrans.position;
        pos.y = min;
        tileTrans.position = pos;

        //Select sprite
        int rand = lastPick;
        // Rerolls until the layout differs from the previous one, with values 0 to 2 because the
        // integer maximum is exclusive. Since lastPick starts at 0, the first recycle picks 1 or
        // 2.
        while (rand == lastPick)
            rand = Random.Range(0, 3);
        
        // Layout 0 uses sprites[0] alone, 1 uses sprites[1] alone, and 2 shows both, so sprites
        // needs at least two entries.
        if(rand == 0)
        {
            tileSprite1.sprite = sprites[0];
            tileSprite2.enabled = false;
        }
        
        else if(rand == 1)
        {
            tileSprite1.sprite = sprites[1];
            tileSprite2.enabled = false;
        }
        else if(rand == 2)
        {
            tileSprite1.sprite = sprites[0];
            tileSprite2.enabled = true;
            tileSprite2.sprite = sprites[1];
        }

        lastPick = rand;
    }

    public void StartDrillLoad()
    {
        // The player rides Ijeoma only when pacifist and not driller; that path also leaves the
        // particles off.
        ridingIjeoma = jCharInterface.instance.pacifist && !jCharInterface.instance.driller;
        drillCharTrans = ridingIjeoma ? drillCharacterIjeoma.transform : drillCharacter.transform;

        StartCoroutine(StartDrillLoadCo());
    }

    IEnumerator StartDrillLoadCo()
    {
        // Parents to the camera without keeping the world position, then sits 84 units ahead on z
        // so it covers the view.
        transform.SetParent(CameraManager.instance._transform, false);
        transform.localPosition = new Vector3(0, 0, 84);

        // Waits for the full fade to black so that showing the tiles and character happens out of
        // sight.
        yield return fadeBlack.DOFade(1, FADE_TIME).WaitForCompletion();

        started = true;
        bg.gameObject.SetActive(true);
        drillCharTrans.gameObject.SetActive(true);
        if (!ridingIjeoma)
            particles.SetActive(true);
        tileATrans.gameObject.SetActive(true);
        tileBTrans.gameObject.SetActive(true);

        // Waits one frame after revealing everything before starting the fade back in.
        yield return null;

        yield return fadeBlack.DOFade(0, FADE_TIME);
    }

    public void EndDrillLoad()
    {
        StartCoroutine(EndDrillLoadCo());
    }

    IEnumerator EndDrillLoadCo()
    {
        // Mirrors the start: hides everything behind a full black fade before clearing it.
        yield return fadeBlack.DOFade(1, FADE_TIME).WaitForCompletion();

        started = false;
        bg.gameObject.SetActive(false);
        drillCharTrans.gameObject.SetActive(false);
        particles.SetActive(false);
        tileATrans.gameObject.SetActive(false);
        tileBTrans.gameObject.SetActive(false);

        yield return fadeBlack.DOFade(0, FADE_TIME).WaitForCompletion();

        // The object is removed one second after the fade back has completed.
        Destroy(gameObject, 1);
    }
}
