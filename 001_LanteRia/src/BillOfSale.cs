/*
 * Counts the player's water up toward a target score, one step per frame, and shows a score
 * multiplier beside it. AddToScore raises the target, scaled by the multiplier last set through
 * SetMultiplier. Update then moves jCharInterface.instance.water toward the target, with a step
 * picked from the remaining gap; within one count the step only grows. FadeMult brings in the
 * multiplier labels and the HUD score, CancelBillOfSale jumps water to the target, and
 * WaterTextFormater turns an amount into text.
 */
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;

// Singleton

public class BillOfSale : LanteRia.Singleton<BillOfSale> {

    private const string WALLET_WATER_POST_L  = "L";
    private const string WALLET_WATER_POST_ML = "mL";
    /// <summary>
    /// Formats picked by WaterTextFormater: very small positive amounts get an optional third
    /// decimal, 100 and up get one decimal, and 1000 and up are whole numbers with group
    /// separators.
    /// </summary>
    private const string WATER_FORMAT_VERYSMALL = "0.00#";
    private const string WATER_FORMAT_UNDER100  = "0.00";
    private const string WATER_FORMAT_OVER100   = "0.0";
    private const string WATER_FORMAT_OVER1000  = "#,##0";

    private Color CLEAR = new Color(1, 1, 1, 0);

    [Header("Refs")]
    [SerializeField] private Text multText;
    [SerializeField] private Text xText;

    [Header("Bill of Sale")]
    [SerializeField] private float fadeTime = 0.2f;
    [SerializeField] private float punchAmt = 0.2f;
    [SerializeField] private float punchTime= 0.2f;
    [SerializeField] private float multPunchFlamDelay = 0.1f;

    [Header("Simple Bill of Sale")]
    [SerializeField] int countSpeedUnder1000    = 1000;
    [SerializeField] int countSpeedOver1000     = 3000;
    [SerializeField] int countSpeedOver3000     = 5000;
    [SerializeField] int countSpeedOver10000    = 10000;
    [SerializeField] int countSpeedOver100000   = 100000;

    /// <summary>
    /// Last value from SetMultiplier; it starts at 0, which AddToScore treats as 1.
    /// </summary>
    private int currentMult;
    private bool showingScore;
    private int targetScore;
    /// <summary>
    /// Largest step used during the current count, so the step never drops as the gap closes; it is
    /// reset to 0 when water reaches the target.
    /// </summary>
    private int currentFastestSpeed;
    private bool waterAchievementDone;
    private Tween punchMultTween;

    /// <summary>
    /// Examples: 0.004 uses 0.00# and gives 0.004L, 50 gives 50.00L, 250.5 gives 250.5L and 12345
    /// gives 12,345L. Zero and negative amounts use two decimals, and blockUnder100Format keeps two
    /// decimals for tiny amounts.
    /// </summary>
    public static string WaterTextFormater(float amount, bool blockUnder100Format = false,
        bool useML = false, bool hideL = false) {
        string numFormat = WATER_FORMAT_UNDER100;
        if (!blockUnder100Format && amount < 0.01f && amount > 0) {
            numFormat = WATER_FORMAT_VERYSMALL;
        } else if (amount >= 1000) {
            numFormat = WATER_FORMAT_OVER1000;
        } else if (amount >= 100) {
            numFormat = WATER_FORMAT_OVER100;
        }
        string text = amount.ToString(numFormat);
        if (!hideL) {
            text += useML ? WALLET_WATER_POST_ML : WALLET_WATER_POST_L;
        }
        return text;
    }

    /// <summary>
    /// True while water is still below the target, meaning a count is running.
    /// </summary>
    public bool doingCount {
        get {
            return targetScore > jCharInterface.instance.water;
        }
    }

	void Start()
    {
        targetScore = 0;
        multText.color = CLEAR;
        xText.color = CLEAR;
        // The score starts hidden, and showingScore false lets the first FadeMult(true) fade it
        // in.
        jUIControl.m_Instance.HUD.FadeScore(false, 0f);
        showingScore = false;
    }
    
	void Update()
    {
        if (jCharInterface.instance.water < targetScore) {
            int dif = targetScore - jCharInterface.instance.water;
            // Adjust Simple Bill of Sale increment speed
            int incrementAmount = countSpeedUnder1000;
            if (dif > 100000f) {
                incrementAmount = countSpeedOver100000;
            } else if (dif > 10000f) {
                incrementAmount = countSpeedOver10000;
            } else if (dif > 3000f) {
                incrementAmount = countSpeedOver3000;
            } else if (dif > 1000f) {
                incrementAmount = countSpeedOver1000;
            }
            // Example: a target of 5000 with water at 0 is a gap over 3000, so the step is 5000
            // and water reaches the target in one frame. A gap of 1500 picks 3000, overshoots, and
            // is clamped below.
            if (incrementAmount > currentFastestSpeed) {
                currentFastestSpeed = incrementAmount;
            }
            jCharInterface.instance.water += currentFastestSpeed;
            if (jCharInterface.instance.water >= targetScore) {
                jCharInterface.instance.water = targetScore;
                currentFastestSpeed = 0;
            }
        }
    }
	
    /// <summary>
    /// Adds to the score gradually. 
    /// If directToScore is on, instead of gradually counting upwards
    /// it goes instantly to the total.
    /// </summary>
	public void AddToScore(int amount, bool directToScore = false, bool noMult = false)
    {
        // Example: amount 100 with multiplier 3 adds 300. noMult skips the scaling, and a
        // multiplier below 1 counts as 1.
        int addAmt = amount;
        if (!noMult) {
            addAmt *= Mathf.Max(1, currentMult);
        }

        targetScore += addAmt;

        // Checked against the target, not the counted water. If ServicesInterface.Instance is null
        // the flag stays false, and a later call tries again.
        if (!waterAchievementDone && targetScore > 80000000 && ServicesInterface.Instance != null) {
            ServicesInterface.Instance.UnlockAchievement(Achievement.WATER_800);
            waterAchievementDone = true;
        }
        
        // The same amount goes to both water and target, so a gap that is already counting stays;
        // the check keeps the target from lying below water.
        if (directToScore) {
            jCharInterface.instance.water += addAmt;
            if (jCharInterface.instance.water > targetScore) {
                targetScore = jCharInterface.instance.water;
            }
        }
    }

    /// <summary>
    /// Sets the mult text, and punch scales the text
    /// if the total is a new multiplier.
    /// NOTE: Call this AFTER calling AddToScore!
    /// </summary>
    public void SetMultiplier(int mult)
    {
        // AddToScore reads currentMult, so calling this first would apply the new multiplier to
        // the award just earned. Lowering the multiplier updates the text without a punch.
        if (currentMult != mult) {
            bool increased = mult > currentMult;
            currentMult = mult;
            multText.text = currentMult.ToString();
            if (increased) {
                PunchMult();
            }
        }
    }

    /// <summary>
    /// Completes a running punch first so punches never overlap; SetUpdate(true) lets the punch
    /// play regardless of time scale.
    /// </summary>
    private void PunchMult(float delay = 0f) {
        if (punchMultTween != null && punchMultTween.IsPlaying()) {
            punchMultTween.Complete();
        }
        punchMultTween = multText.rectTransform.DOPunchScale(Vector3.one * punchAmt, punchTime, 10, 1f)
            .SetUpdate(true).SetDelay(delay);
    }

    /// <summary>
    /// The instant path sets both labels clear. The HUD score fades in only on the first fade-in
    /// and is not faded out here.
    /// </summary>
    public void FadeMult(bool fadeIn, bool doInstant = false)
    {
        if (doInstant) {
            multText.color = CLEAR;
            xText.color = CLEAR;
        } else {
            multText.DOFade(fadeIn ? 1 : 0, fadeTime);
            xText.DOFade(fadeIn ? 1 : 0, fadeTime);
        }
        if (fadeIn && !showingScore) {
            jUIControl.m_Instance.HUD.FadeScore(true, fadeTime);
            showingScore = true;
        }
    }

    public void WaitAndFadeMult(float delay)
    {
        StartCoroutine(WaitAndFadeMultCo(delay));
    }

    /// <summary>
    /// Counts scaled time frame by frame; a zero or negative delay fades in at once.
    /// </summary>
    System.Collections.IEnumerator WaitAndFadeMultCo(float delay)
    {
        float t = 0f;
        while (t < delay) {
            yield return null;
            t += Time.deltaTime;
        }
        FadeMult(true);
    }
    /// <summary>
    /// Ends any running count by setting water straight to the target.
    /// </summary>
    public void CancelBillOfSale()
    {
        FadeMult(false, doInstant: true);
        jCharInterface.instance.water = targetScore;
    }
}
