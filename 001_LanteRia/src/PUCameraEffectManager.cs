/*
 * Drives screen pixelation, desaturation and oversaturation from the remaining power-up times each
 * frame, and picks the matching music snapshot. Update eases each effect's amount up at a fixed
 * rate and back down as its timer runs out, then writes the result to the pixelizer and the
 * colour-correction saturation. While SPEED_PIXEL_BW is active, the chombo effect takes over the
 * saturation channel from black-and-white. fxScale, set to 1 in Start, scales the strength of
 * every effect.
 */
using UnityEngine;

public class PUCameraEffectManager : MonoBehaviour
{
	[SerializeField] 
	SimplePixelizer pixelizer;
	
	[SerializeField] 
	UnityStandardAssets.ImageEffects.ColorCorrectionCurves colorCorrector;
	[SerializeField] float RampUpTime;
	[SerializeField] float RampDownTime;
	[SerializeField] float MaxChombo = 5;
	[SerializeField] int MaxPixelization;

	float pixelizeAmount;
	float blackAndWhiteAmount;
	float chomboAmount = 1;
	
	PowerUpType[] blackAndWhitePowerUps = new PowerUpType[]{PowerUpType.BLACK_WHITE, PowerUpType.PIXEL_BW, PowerUpType.SPEED_BW};
	PowerUpType[] pixelizePowerUps = new PowerUpType[]{PowerUpType.PIXELATE, PowerUpType.PIXEL_BW, PowerUpType.SPEED_PIXEL, PowerUpType.SPEED_PIXEL_BW};

	/// <summary>
	/// Saturation captured when the chombo ramp-down begins; -1 means it has not been captured yet.
	/// </summary>
	float satAtRampDown = -1;

	public float fxScale {
		get; set;
	}
	
	private void Start() {
        fxScale = 1.0f;
	}

    private void Update() {
		
		//pixelate
		float pixelTimeLeft = GetMaxPowerupTime(pixelizePowerUps);
		// With no pixel power-up the time left is 0, so the amount drops to 0. Example:
		// RampDownTime 1 and 0.5 s left gives 0.5, and with MaxPixelization 8 and fxScale 1 the
		// pixelizer gets 4.
		if(pixelTimeLeft < RampDownTime) {
			//start ramping down
			pixelizeAmount = Mathf.Lerp(0f, 1f, pixelTimeLeft / RampDownTime);
		}
		else if(pixelizeAmount < 1f) {
			//ramp up
			pixelizeAmount += 1.0f / RampUpTime * Time.deltaTime;
			pixelizeAmount = Mathf.Clamp01(pixelizeAmount);
		}
		pixelizer.pixelize = Mathf.Clamp(Mathf.RoundToInt(pixelizeAmount * MaxPixelization * fxScale), 1, MaxPixelization);
		
		if(pixelTimeLeft > 0f) {
			jMusic.m_instance.SetChiptuneFade(pixelizeAmount * fxScale);
		}

		//chombo
		float chomboTimeLeft = jPowerUpManager.instance.GetPowerupTime(PowerUpType.SPEED_PIXEL_BW);
		if(chomboTimeLeft > 0f) {
			jMusic.m_instance.SetChomboSnapshot();
			
			// Hands over from black-and-white: chombo starts at the unscaled saturation
			// black-and-white had reached, so the screen does not jump.
			if(blackAndWhiteAmount > 0f) {
				chomboAmount = Mathf.Clamp01(1f - blackAndWhiteAmount);
				blackAndWhiteAmount = 0f;
			}
			if(chomboTimeLeft < RampDownTime) {
				if(satAtRampDown < 0f) {
					satAtRampDown = colorCorrector.saturation;
				}
				// Eases saturation from the captured value back to 1 as the timer reaches 0.
				chomboAmount = Mathf.Lerp(1f, satAtRampDown, chomboTimeLeft / RampDownTime);
			}
			else if(chomboAmount < MaxChombo) {
				satAtRampDown = -1f;
				chomboAmount += 1.0f / RampUpTime * Time.deltaTime;
				if(chomboAmount > MaxChombo) {
					chomboAmount = MaxChombo;
				}
			}
			
			// Below full fxScale, saturation is blended between neutral 1 and the chombo amount.
			if(fxScale < 1f) {
				float temp = Mathf.Lerp(1f, chomboAmount, fxScale);
				colorCorrector.saturation = temp;
			}
			else {
				colorCorrector.saturation = chomboAmount;
			}
				
		}
		else {
			//black and white
			float blackWhiteTimeLeft = GetMaxPowerupTime(blackAndWhitePowerUps);
			if(blackWhiteTimeLeft < RampDownTime) {
				blackAndWhiteAmount = Mathf.Lerp(0f, 1f, blackWhiteTimeLeft / RampDownTime);
			}
			else if(blackAndWhiteAmount < 1f) {
				blackAndWhiteAmount += 1.0f / RampUpTime * Time.deltaTime;
			}

			if(blackAndWhiteAmount > 0f) {
				jMusic.m_instance.SetBlackAndWhiteSnapshot();
			}
			else {
				jMusic.m_instance.EndJuiceSnapshots();
			}

			colorCorrector.saturation = Mathf.Clamp01(1f - (blackAndWhiteAmount * fxScale));
		}
    }

	/// <summary>
	/// Starts from 0, so an empty list or negative times yield 0.
	/// </summary>
	private float GetMaxPowerupTime(PowerUpType[] types) {
		float val = 0f;
		foreach(PowerUpType type in types) {
			val = Mathf.Max(jPowerUpManager.instance.GetPowerupTime(type), val);
		}
		return val;
	}
}
