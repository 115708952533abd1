/*
 * Fades two lobby character overlays based on the selection given to Select. The chosen
 * character's selected sprite and the other character's cover fade in, while the rest fade out.
 * With no selection, all four fade out at the slower fadeOutSpeed.
 */
using UnityEngine;

public class jBlueOverlay : MonoBehaviour {

	[Header("Assign Sprite Refs")]
	[SerializeField] private GameObject sydCover;
	[Header("Assign Sprite Refs")]
	[SerializeField] private GameObject sydSelected;
	[SerializeField] private GameObject stanCover;
	[SerializeField] private GameObject stanSelected;

	private tk2dSprite sydCoverSprite;
	private tk2dSprite sydSelectedSprite;
	private tk2dSprite stanCoverSprite;
	private tk2dSprite stanSelectedSprite;

	private MainMenu.LobbySelection selected;

	// Setings
	[Header("Settings")]
	[SerializeField] private float fadeSpeed = 1.5f;
	[SerializeField] private float fadeOutSpeed = 0.5f;

	/// <summary>
	/// White with zero alpha, so the sprites keep their own colors and only their opacity changes.
	/// </summary>
	private Color clearWhite 
	{
		get { return new Color(1, 1, 1, 0); }
	}

	void Awake () {
		sydCoverSprite = sydCover.GetComponent<tk2dSprite>();
		sydSelectedSprite = sydSelected.GetComponent<tk2dSprite>();
		stanCoverSprite = stanCover.GetComponent<tk2dSprite>();
		stanSelectedSprite = stanSelected.GetComponent<tk2dSprite>();

		// init everything to alpha = 0
		sydCoverSprite.color = clearWhite;
		sydSelectedSprite.color = clearWhite;
		stanCoverSprite.color = clearWhite;
		stanSelectedSprite.color = clearWhite;
	}
	
	// Update is called once per frame
	void Update () {

		if (selected == MainMenu.LobbySelection.Stan)
		{
			UpdateSpriteAlpha(stanSelectedSprite, true, fadeSpeed);
			UpdateSpriteAlpha(sydCoverSprite, true, fadeSpeed);

			UpdateSpriteAlpha(stanCoverSprite, false, fadeSpeed);
			UpdateSpriteAlpha(sydSelectedSprite, false, fadeSpeed);
		}
		else if (selected == MainMenu.LobbySelection.Syd)
		{
			UpdateSpriteAlpha(sydSelectedSprite, true, fadeSpeed);
			UpdateSpriteAlpha(stanCoverSprite, true, fadeSpeed);

			UpdateSpriteAlpha(sydCoverSprite, false, fadeSpeed);
			UpdateSpriteAlpha(stanSelectedSprite, false, fadeSpeed);
		}
		else
		{
			UpdateSpriteAlpha(stanCoverSprite, false, fadeOutSpeed);
			UpdateSpriteAlpha(sydCoverSprite, false, fadeOutSpeed);
			UpdateSpriteAlpha(stanSelectedSprite, false, fadeOutSpeed);
			UpdateSpriteAlpha(sydSelectedSprite, false, fadeOutSpeed);
		}
	}

	/// <summary>
	/// Alpha moves linearly and is clamped to 0–1. At fadeSpeed 1.5 a full fade takes about 0.67 s,
	/// and at fadeOutSpeed 0.5 it takes 2 s.
	/// </summary>
	private void UpdateSpriteAlpha(tk2dSprite sprite, bool fadeIn, float speed)
	{
		Color color    = sprite.color;
		color.a       += (fadeIn ? speed : -speed) * Time.deltaTime;
		color.a        = Mathf.Clamp01(color.a);
		sprite.color   = color;
	}

	/// <summary>
	/// Only stores the choice; Update applies it gradually over the following frames.
	/// </summary>
	public void Select(MainMenu.LobbySelection selection)
	{
		selected = selection;
	}
}
