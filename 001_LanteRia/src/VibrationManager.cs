/*
 * Sets both rumble motors of Rewired player 0 to one level and duration. The player is fetched in
 * Start, so Vibrate needs Start to have run first.
 */
using UnityEngine;
using LanteRia;
using Rewired;
using LanteRia.Tools;

public class VibrationManager : Singleton<VibrationManager> {
	private Player player;

	// Use this for initialization
	void Start () {
		player = ReInput.players.GetPlayer(0);
	}

	public void Vibrate(float motorLevel, float duration){
		player.SetVibration(0, motorLevel, duration);
		player.SetVibration(1, motorLevel, duration);
	}

	public void StopVibration(){
		player.StopVibration();
	}
}
