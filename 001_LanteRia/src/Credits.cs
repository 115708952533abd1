/*
 * Plays an end-credits sequence. StartCredits fills the team credits text, blacks out entries the
 * save data marks as not yet found, and starts a coroutine. That coroutine plays music, waits a
 * short beat, scrolls each world's credits over its own background, then scrolls the team credits
 * and loads scene 0. Update runs beside the coroutine: it samples the confirm button into a shared
 * flag that the scroll loops read to speed up, animates both button icons, and counts how long
 * cancel is held to skip. Once the first track stops, Update plays a follow-up track a single
 * time.
 */
using Rewired;
using DG.Tweening;
using LanteRia;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Credits : MonoBehaviour
{
	const string CONFIRM = "Confirm";
	const string CANCEL = "Cancel";
	Color CLEAR = new Color(1, 1, 1, 0);

	//AutoStart
	[SerializeField]
	bool autoStart;

	//World credits
	[Header("World Credits Settings")]
	[SerializeField]
	float skipFadeTime = 3f;
	[SerializeField]
	float preCreditsBeatTime = 1f;
	[SerializeField]
	float bgScrollSpeed = 1;
	[SerializeField]
	float fadeTime = 2f;
	[SerializeField]
	float bgSwitchFadeTime = 0.33f;
	[Header("World Credits")]
	[SerializeField]
	WorldCredits[] worldCredits;
	[SerializeField]
	Vector3 scrollOffScreenStartPos = new Vector3(0, -1050, 0);

	[SerializeField]
	float fastScrollMult = 3;

	[SerializeField]
	float skipTime = 4f;

	/// <summary>
	/// Set by SkipCredits; after that Update stops reading input, so the skip cannot fire again.
	/// </summary>
	bool skippingCredits;


	[Serializable]
	public class WorldCredits
	{
		public Texture bgTexture;
		public bool showBGTwinkles;
		public RectTransform scrollTransform;
		public RectTransform endAnchor;
	}

	[SerializeField]
	MainMenuBG worldCreditsBG;
	[SerializeField]
	GameObject shipCreditsBG;

	//Team credits
	[Header("Team Credits Text")]

	[SerializeField]
	string teamTitle;
	[SerializeField]
	int titleSize, lineBreaksAfterTitle = 5;
	[SerializeField]
	int nameSize = 52, roleSize = 42, lineBreaksBetweenCredits = 3;
	[SerializeField]
	Credit[] credits;
	[SerializeField, Multiline(10)]
	string specialThanks;
	[SerializeField]
	int specialThanksSize = 42, lineBreaksBeforeSpecialThanks = 4;
	[SerializeField, Multiline(3)]
	string familyFriends;
	[SerializeField]
	int familyFriendsSize = 62, lineBreaksBeforeFamilyFriends = 4;

	[SerializeField]
	float scrollSpeed;
	[SerializeField]
	RectTransform startNextScrollAnchor, endScrollAnchor;

	[SerializeField]
	Text teamCreditsText;

	[Header("Team Credits")]

	[SerializeField]
	TextAsset inkJSON;
	[SerializeField]
	string teamCreditsStitch = "CREDITS.TEAM_CREDITS";

	[SerializeField]
	GameObject teamCreditsBG;

	[SerializeField]
	RectTransform teamCreditsScrollTransform;
	[SerializeField]
	RectTransform teamCreditsEndAnchor;

	[Header("Refs")]
	[SerializeField]
	Image fadeBlack;


	[SerializeField]
	AudioSource bgmSource;

	[SerializeField]
	AudioClip songAfterSakimoto;

	[SerializeField]
	Image confirmButton, cancelButton, cancelButtonTimer;

	[SerializeField]
	Animator logoAnim;
	[SerializeField]
	Spine.Unity.SkeletonAnimation ijeoma;

	[SerializeField]
	tk2dSprite[] fabEggA;
	[SerializeField]
	Text fabEggNameA;

	[SerializeField]
	tk2dSprite[] fabEggB;
	[SerializeField]
	Text fabEggNameB;

	[SerializeField]
	tk2dSprite[] fabEggC;
	[SerializeField]
	Text fabEggNameC;

	[SerializeField]
	tk2dSprite[] moonSprites;
	[SerializeField]
	Text moonName;

	[SerializeField]
	tk2dSprite[] belcalisSprites;
	[SerializeField]
	Text belcalisName;

	[SerializeField]
	tk2dSprite[] berniceSprites;
	[SerializeField]
	Text berniceName;

	[Header("HiddenChecks")]
	[SerializeField]
	string hiddenName = "???";

	/// <summary>
	/// Stays null until StartCredits runs, and Update does nothing while it is null.
	/// </summary>
	Coroutine creditsRoutine;
	Rewired.Player rewiredPlayer;

	/// <summary>
	/// Written by Update each frame and read by the scroll coroutines, so holding confirm
	/// multiplies scroll speed by fastScrollMult.
	/// </summary>
	bool confirmPressed;
	float cancelTimer;

	float unpressedTargetY, pressedTargetY;
	const float PRESS_SPEED = 70;
	const float PRESS_AMOUNT = 7f, PRESS_TIME = 0.1f;

	/// <summary>
	/// sakimotoStarted is set after the opening beat; sakimotoEnded makes the track switch in
	/// Update happen once.
	/// </summary>
	bool sakimotoStarted, sakimotoEnded;
	
	void Awake()
	{
		shipCreditsBG.SetActive(false);
		rewiredPlayer = ReInput.players.GetPlayer(0);
		fadeBlack.color = Color.black;

		foreach (WorldCredits wC in worldCredits)
			wC.scrollTransform.localPosition = scrollOffScreenStartPos;

		// Both buttons move between these two heights, so the cancel button is expected to rest at
		// the same local Y as the confirm button.
		unpressedTargetY = confirmButton.transform.localPosition.y;
		pressedTargetY = unpressedTargetY - PRESS_AMOUNT;

		cancelButtonTimer.fillAmount = 0;
	}

	void Update()
	{
		if (skippingCredits || creditsRoutine == null)
			return;

		confirmPressed = rewiredPlayer.GetButton(CONFIRM);

		//Press button visual
		Vector3 newButtonPos = confirmButton.transform.localPosition;
		newButtonPos.y = confirmPressed ? pressedTargetY : unpressedTargetY;
		// At 70 units per second the 7-unit press takes 0.1 s, matching PRESS_TIME.
		confirmButton.transform.localPosition = Vector2.MoveTowards(confirmButton.transform.localPosition, newButtonPos, PRESS_SPEED * Time.deltaTime);

		//Press button visual
		bool cancelPressed = rewiredPlayer.GetButton(CANCEL);
		Vector3 newButtonPos2 = cancelButton.transform.localPosition;
		newButtonPos2.y = cancelPressed ? pressedTargetY : unpressedTargetY;
		cancelButton.transform.localPosition = Vector2.MoveTowards(cancelButton.transform.localPosition, newButtonPos2, PRESS_SPEED * Time.deltaTime);

		//Determine skip
		if (cancelPressed)
		{
			cancelTimer += Time.deltaTime;
			// The fill divides by skipTime minus PRESS_TIME. With the defaults 4 and 0.1 the ring
			// is full after 3.9 s, since fillAmount is clamped to 1, and the skip fires at 4 s.
			cancelButtonTimer.fillAmount = cancelTimer / (skipTime - PRESS_TIME);
			if (cancelTimer >= skipTime)
			{
				cancelButtonTimer.fillAmount = 1;
				SkipCredits();
			}
		}
		else
		{
			// Releasing cancel at any point restarts the hold from zero.
			cancelTimer = 0;
			cancelButtonTimer.fillAmount = 0;
		}

		//Update song transition
		if (sakimotoStarted && !sakimotoEnded && !bgmSource.isPlaying)
		{
			bgmSource.clip = songAfterSakimoto;
			bgmSource.loop = false;
			bgmSource.Play();

			sakimotoEnded = true;
		}
	}

	public void StartCredits()
	{
		// Button sprites come from LoadingManager after it picks the current controller, so the
		// prompts match the active device.
		LoadingManager.instance.DetermineCurrentController(false);

		confirmButton.sprite = LoadingManager.instance.confirmSprite;
		cancelButton.sprite = LoadingManager.instance.cancelSprite;
		cancelButtonTimer.sprite = LoadingManager.instance.cancelRadialSprite;

		BuildTeamCredits();
		DetermineHiddenCredits();

		logoAnim.SetBool("AnimOn", true);


		creditsRoutine = StartCoroutine(CreditsSequence());
	}

	/// <summary>
	/// Each group whose save check passes has all its sprites tinted black and its name label
	/// replaced with hiddenName; nothing is hidden when autoStart is set.
	/// </summary>
	void DetermineHiddenCredits()
	{
		if (autoStart)
			return;

		if (SavedGameManager.instance.GetPowerUps()[PowerUpType.FABERGE1].ItemLevel != jPowerUpManager.PowerUpItem.UpgradeTier.BASE)
		{
			foreach (tk2dSprite tkSprite in fabEggA)
				tkSprite.color = Color.black;

			fabEggNameA.text = hiddenName;
		}

		if (SavedGameManager.instance.GetPowerUps()[PowerUpType.FABERGE2].ItemLevel != jPowerUpManager.PowerUpItem.UpgradeTier.BASE)
		{
			foreach (tk2dSprite tkSprite in fabEggB)
				tkSprite.color = Color.black;

			fabEggNameB.text = hiddenName;
		}

		if (SavedGameManager.instance.GetPowerUps()[PowerUpType.FABERGE3].ItemLevel != jPowerUpManager.PowerUpItem.UpgradeTier.BASE)
		{
			foreach (tk2dSprite tkSprite in fabEggC)
				tkSprite.color = Color.black;

			fabEggNameC.text = hiddenName;
		}

		if (!SavedGameManager.instance.GetHasSeenMoon())
		{
			foreach (tk2dSprite tkSprite in moonSprites)
				tkSprite.color = Color.black;

			moonName.text = hiddenName;
		}

		if (!SavedGameManager.instance.GetHasSeenBelcalis())
		{
			foreach (tk2dSprite tkSprite in belcalisSprites)
				tkSprite.color = Color.black;

			belcalisName.text = hiddenName;
		}

		if (!SavedGameManager.instance.GetHasSeenBernice())
		{
			foreach (tk2dSprite tkSprite in berniceSprites)
				tkSprite.color = Color.black;

			berniceName.text = hiddenName;
		}
	}

	public void SkipCredits()
	{
		skippingCredits = true;
		// Stopping the routine keeps CreditsSequence from reaching its own scene load.
		StopCoroutine(creditsRoutine);
		LoadingManager.instance.LoadToScene(0, false, true);
	}

	IEnumerator CreditsSequence()
	{
		// The clip on the local source is handed to LoadingManager's endings source and the field
		// is repointed to it, so later playback and Update's checks use that source.
		LoadingManager.instance.endingsAudioSource.clip = bgmSource.clip;
		bgmSource = LoadingManager.instance.endingsAudioSource;
		bgmSource.volume = 0.8f;
		bgmSource.loop = false;
		bgmSource.Play();

		float t = 0;
		// Time is added after each yielded frame, so the world credits start after at least
		// preCreditsBeatTime seconds.
		while (t < preCreditsBeatTime)
		{
			yield return null;
			t += Time.deltaTime;
		}

		sakimotoStarted = true;

		yield return StartCoroutine(WorldCreditsSequence());

		yield return StartCoroutine(TeamCreditsSequence());

		//Return to title
		LoadingManager.instance.LoadToScene(0, false, true);
	}

	IEnumerator WorldCreditsSequence()
	{	

		foreach (WorldCredits wC in worldCredits)
			wC.scrollTransform.localPosition = scrollOffScreenStartPos;

		yield return null;

		bool showEarthsCore = SavedGameManager.instance.GetHasSeenEarthsCore();

		for (int i = 0; i < worldCredits.Length; i++)
		{
			// The sixth entry is left out unless the save reports the Earth's core as seen; index
			// 5 is also passed as the third SetTexture argument.
			if (i == 5 && !showEarthsCore)
				continue;
			
			// The last entry swaps the world background for the ship background instead of setting
			// a texture.
			if (i == worldCredits.Length - 1)
			{
				worldCreditsBG.gameObject.SetActive(false);
				shipCreditsBG.SetActive(true);
			}
			else 
				worldCreditsBG.SetTexture(worldCredits[i].bgTexture, worldCredits[i].showBGTwinkles, i == 5);

			// Only the first entry fades in over fadeTime; later ones use the shorter
			// bgSwitchFadeTime. The tween is not awaited, so scrolling starts while it fades.
			fadeBlack.DOFade(0, i == 0 ? fadeTime : bgSwitchFadeTime);

			bool waiting = true;
			Coroutine scrollRoutine = StartCoroutine(ScrollWorldCredit(worldCredits[i], () =>
			{ 
				waiting = false; 
			}));

			// The callback fires once the block's end anchor rises past startNextScrollAnchor. The
			// previous block keeps scrolling off while the screen fades to black and the next one
			// begins.
			while (waiting)
				yield return null;

			// For the final entry the sequence also waits for the block to pass endScrollAnchor
			// and skips the fade to black, leaving the ship background visible into the team
			// credits.
			if (i == worldCredits.Length - 1)
				yield return scrollRoutine;

			if (i == worldCredits.Length -1)
				continue;

			yield return fadeBlack.DOFade(1, bgSwitchFadeTime).WaitForCompletion();
		}
	}

	/// <summary>
	/// Moves the block up each frame until its end anchor is above endScrollAnchor. While the end
	/// anchor sits between the two anchors the callback is invoked every frame, so the caller must
	/// tolerate repeated calls.
	/// </summary>
	IEnumerator ScrollWorldCredit(WorldCredits world, System.Action onNextScrollReady)
	{
		bool scrolling = true;
		while (scrolling)
		{
			yield return null;

			float speed = scrollSpeed * (confirmPressed ? fastScrollMult : 1);
			world.scrollTransform.position += Vector3.up * speed * Time.deltaTime;

			if (world.endAnchor.position.y > endScrollAnchor.position.y)
			{
				scrolling = false;
				yield break;
			}
			else if (world.endAnchor.position.y > startNextScrollAnchor.position.y && onNextScrollReady != null)
				onNextScrollReady();
		}
	}

	IEnumerator TeamCreditsSequence()
	{
		// This is the same scroll as the world blocks but with no handoff. The routine ends when
		// teamCreditsEndAnchor passes endScrollAnchor, and CreditsSequence then loads scene 0.
		teamCreditsScrollTransform.localPosition = scrollOffScreenStartPos;
		
		//Scroll new text up
		bool scrolling = true;

		while (scrolling)
		{
			yield return null;

			float speed = scrollSpeed * (confirmPressed ? fastScrollMult : 1);
			teamCreditsScrollTransform.position += Vector3.up * speed * Time.deltaTime;
			
			if (teamCreditsEndAnchor.position.y > endScrollAnchor.position.y)
			{
				scrolling = false;
				yield break;
			}
		}
	}


	/// <summary>
	/// Produces rich text with size tags: the title, then a name line and a roles line for each
	/// credit, then family and friends, then special thanks. With nameSize 52 and roleSize 42 a
	/// credit becomes "\n&lt;size=52&gt;name&lt;/size&gt;\n&lt;size=42&gt;roles&lt;/size&gt;"
	/// followed by lineBreaksBetweenCredits newlines.
	/// </summary>
	void BuildTeamCredits()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("<size=" + titleSize + ">");
		sb.Append(teamTitle);
		sb.Append("</size>");

		for (int i = 0; i < lineBreaksAfterTitle; i++)
			sb.Append("\n");

		foreach (Credit credit in credits)
		{
			sb.Append("\n<size=" + nameSize + ">");
			sb.Append(credit.name);
			sb.Append("</size>");
			sb.Append("\n<size=" + roleSize + ">");
			sb.Append(credit.roles);
			sb.Append("</size>");

			for (int i = 0; i < lineBreaksBetweenCredits; i++)
				sb.Append("\n");
		}

		// Family and friends are written before special thanks. Each is preceded by its own count
		// of blank lines plus the newline that opens its tag.
		for (int i = 0; i < lineBreaksBeforeFamilyFriends; i++)
			sb.Append("\n");

		sb.Append("\n<size=" + familyFriendsSize + ">");
		sb.Append(familyFriends);
		sb.Append("</size>");

		for (int i = 0; i < lineBreaksBeforeSpecialThanks; i++)
			sb.Append("\n");

		sb.Append("\n<size=" + specialThanksSize + ">");
		sb.Append(specialThanks);
		sb.Append("</size>");

		teamCreditsText.text = sb.ToString();
	}

	/// <summary>
	/// Captures the starting Y so the button returns exactly there after dipping PRESS_AMOUNT;
	/// SetUpdate(true) keeps both tweens running when Time.timeScale is 0.
	/// </summary>
	public IEnumerator PressButton(RectTransform button)
	{
		float y = button.anchoredPosition.y;
		yield return button.DOAnchorPosY(button.anchoredPosition.y - PRESS_AMOUNT, PRESS_TIME).SetUpdate(true).WaitForCompletion();
		yield return button.DOAnchorPosY(y, PRESS_TIME).SetUpdate(true).WaitForCompletion();
	}

	[Serializable]
	public struct Credit
	{
		public string name;
		public string roles;
	}
}
