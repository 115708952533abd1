/*
 * Scrolls a menu background. Awake caches the RawImage and the child particle system and applies
 * the particle speed modifier. Update shifts the UV rect right every frame, and SetTexture swaps
 * the texture, shows or hides the particles and resets the UV rect.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuBG : MonoBehaviour {
    [HideInInspector]
    public RawImage image;
    ParticleSystem twinkles;

    [SerializeField] float scrollSpeed = 0.001f;
    [SerializeField] float particleSpeed = 10f;

    void Awake () {
        image = GetComponent<RawImage>();
        twinkles = GetComponentInChildren<ParticleSystem>();
        ParticleSystem.VelocityOverLifetimeModule vel = twinkles.velocityOverLifetime;
        vel.speedModifier = particleSpeed;
	}

    void Update() {
        Rect newRect = image.uvRect;
        // Multiplying by deltaTime makes the scroll rate per second, so 0.001 moves one texture
        // width every 1000 seconds.
        newRect.x += scrollSpeed * Time.deltaTime;
        image.uvRect = newRect;
    }

    public void SetTexture(Texture texture, bool showTwinkles = false, bool world6Aspect = false) {
        image.texture = texture;
        
        twinkles.gameObject.SetActive(showTwinkles);

        // x goes back to 0, and the width is set to 1.4 or 1.7777, which is how many texture
        // widths are sampled across the image.
        if (world6Aspect) {
            image.uvRect = new Rect(Vector2.zero, new Vector2(1.4f, 1.0f));
        }
        else {
            image.uvRect = new Rect(Vector2.zero, new Vector2(1.7777f, 1.0f));
        }
    }
}
