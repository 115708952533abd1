/*
 * Spawns one randomly chosen group of power-ups as a child and fades them in and out.
 * SpawnPowerups creates the list that FadeOutPowerups walks, so StartSpawnPowerups must run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerupGroup : MonoBehaviour 
{
	public const float FADE_TIME = 1f;

	[SerializeField] private GameObject[] possibleGroups;

	private List<jBasePowerUp> spawnedPowerups;

	public void StartSpawnPowerups() {
		StartCoroutine(SpawnPowerups());
	}

	private IEnumerator SpawnPowerups() {
		spawnedPowerups = new List<jBasePowerUp>();
		// The integer Random.Range excludes its upper bound, so with 3 groups r is 0, 1 or 2.
		int r = Random.Range(0, possibleGroups.Length);
		GameObject go = Instantiate(possibleGroups[r]) as GameObject;
		go.transform.SetParent(transform, true);
		go.transform.localPosition = Vector3.zero;
		
		jBasePowerUp[] powerUps = go.GetComponentsInChildren<jBasePowerUp>();
		foreach(jBasePowerUp pul in powerUps) {
			pul.Init();
			spawnedPowerups.Add(pul);
		}

		// Fade-in starts one frame after Init.
		yield return null;

		foreach(jBasePowerUp pul in go.GetComponentsInChildren<jBasePowerUp>()) {
			StartCoroutine(pul.FadeIn(FADE_TIME));
		}
	}

	public void FadeOutPowerups(float fadeTime = 1f) {
		foreach(jBasePowerUp pul in spawnedPowerups) {
			StartCoroutine(pul.FadeIn(fadeTime, false));
		}
	}
}
