/*
 * Reads two buttons from Rewired player 0 each frame to drive the AFPSCounter singleton: one flips
 * its operation mode on or off, the other clears its FPS average and min/max readings.
 */
using UnityEngine;
using CodeStage.AdvancedFPSCounter;

public class AdvancedFPSController : MonoBehaviour {

    private Rewired.Player rewiredPlayer;
    private AFPSCounter aFPSCounter;

	// Use this for initialization
	void Start () 
    {
        rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
        aFPSCounter = AFPSCounter.Instance;
	}
	
	// Update is called once per frame
	void Update () 
    {
	    if(rewiredPlayer.GetButtonDown("Toggle FPS Overlay"))
        {
            // Any mode other than Disabled counts as on, so a press always lands on exactly Normal
            // or Disabled.
            if(aFPSCounter.OperationMode == OperationMode.Disabled) // Turn on AFPS Handling
            {
                aFPSCounter.OperationMode = OperationMode.Normal;
            }
            else // Turn off
            {
                aFPSCounter.OperationMode = OperationMode.Disabled;
            }
        }

        if(rewiredPlayer.GetButtonDown("Reset Average FPS"))
        {
            aFPSCounter.fpsCounter.ResetAverage();
            aFPSCounter.fpsCounter.ResetMinMax();
        }
	}
}
