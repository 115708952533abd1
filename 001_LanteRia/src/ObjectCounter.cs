/*
 * Shows a debug panel that counts live objects of several game types and tints itself when their
 * sum reaches a warning threshold. The toggle key shows or hides the panel and starts a scan at
 * once when it is shown. While the panel is visible, Update starts a new scan every scanFrequency
 * seconds, and the timer is paused while a scan runs. Each scan spreads its searches over several
 * frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class ObjectCounter : MonoBehaviour {

  [Header("Settings")]
  [SerializeField] private float scanFrequency = 1f;
  [SerializeField] private KeyCode panelToggleKey = KeyCode.C;
  [SerializeField] private int warningNumber = 1000;
  [Header("Warning")]
  [SerializeField] private Color warningPanelColor;

  [Header("Child Refs")]
  [SerializeField] private Image panelImage;
  [SerializeField] private Text totalText;
  [SerializeField] private Text enemiesText;
  [SerializeField] private Text scrapsText;
  [SerializeField] private Text eggsText;
  [SerializeField] private Text powerupsText;
  [SerializeField] private Text balloonsText;
  [SerializeField] private Text platformsText;
  [SerializeField] private Text cloudBushesText;
  [SerializeField] private Text blockPlatformsText;

  private float timer;
  private Color defaultPanelColor;
  private bool scanning;

  private void Awake()
  {
    // Kept so the panel goes back to its normal tint once the total drops below the threshold.
    defaultPanelColor = panelImage.color;
  }

  void Update ()
  {
    if(Input.GetKeyDown(panelToggleKey))
    {
      panelImage.gameObject.SetActive(!panelImage.gameObject.activeInHierarchy);
      if(panelImage.gameObject.activeInHierarchy)
      {
        StartCoroutine(Scan());
      }

      // Restarting the timer puts the next periodic scan a full interval after a toggle.
      timer = 0;
    }

    if(!panelImage.gameObject.activeInHierarchy)
      return;

    // Keeps periodic scans from stacking while one is still spread over frames.
    if(scanning)
      return;

    timer += Time.deltaTime;
    if(timer >= scanFrequency)
    {
      timer = 0f;
      StartCoroutine(Scan());
    }
	}

  /// <summary>
  /// Runs one scene-wide search per frame and updates each label as soon as its count is known; the
  /// total and the tint change only after all eight counts are in.
  /// </summary>
  IEnumerator Scan()
  {
    scanning = true;
    int total = 0;
    int enemies = FindObjectsOfType<jEnemy>().Length;
    enemiesText.text = "ENEMIES\n" + enemies.ToString();
    total += enemies;
    yield return null;

    int scraps = FindObjectsOfType<j2DScraps>().Length;
    scrapsText.text = "SCRAPS\n" + scraps.ToString();
    total += scraps;
    yield return null;

    int eggs = FindObjectsOfType<jEgg>().Length;
    eggsText.text = "EGGS\n" + eggs.ToString();
    total += eggs;
    yield return null;

    int powerups = FindObjectsOfType<jBasePowerUp>().Length;
    powerupsText.text = "POWERUPS\n" + powerups.ToString();
    total += powerups;
    yield return null;

    int balloons = FindObjectsOfType<jBalloon>().Length;
    balloonsText.text = "BALLOONS\n" + balloons.ToString();
    total += balloons;
    yield return null;

    // Platforms are counted by tag rather than by component type.
    int platforms = GameObject.FindGameObjectsWithTag("Airplane").Length;
    platformsText.text = "PLATFORMS\n" + platforms.ToString();
    total += platforms;
    yield return null;

    int cloudBushes = FindObjectsOfType<CloudBush>().Length;
    cloudBushesText.text = "CLOUD BUSHES\n" + cloudBushes.ToString();
    total += cloudBushes;
    yield return null;

    int blockPlats = FindObjectsOfType<BlockCavePlatform>().Length;
    blockPlatformsText.text = "BLOCK PLATS\n" + blockPlats.ToString();
    total += blockPlats;
    yield return null;

    totalText.text = "TOTAL\n" + total.ToString();
    // With the default threshold of 1000, for example, 600 enemies and 450 scraps give 1050, which
    // switches the panel to the warning colour.
    panelImage.color = total >= warningNumber ? warningPanelColor : defaultPanelColor;
    yield return null;
    scanning = false;
  }
}
