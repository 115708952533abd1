/*
 * Widens the sprite from its Awake width by twice the camera's x distance from this object; a
 * width of 10 with the camera 5 ahead gives 20.
 */
using UnityEngine;

public class InfiniteTiledSprite : MonoBehaviour {

	SpriteRenderer spriteRenderer;
	float startingSize;

	void Awake()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
		startingSize = spriteRenderer.size.x;
	}

	void Update()
	{
		float f = startingSize + ((CameraManager.instance.transform.position.x - transform.position.x) * 2);
		spriteRenderer.size = new Vector2(f, spriteRenderer.size.y);

	}

}
