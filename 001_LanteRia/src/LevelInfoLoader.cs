/*
 * Runs once when a level scene starts: it passes the level's configured data to the global
 * managers and then destroys its own object. It reads the previous level name from jSpawnMangager
 * before overwriting it. That earlier name decides whether the world is loaded at the end and
 * whether the Faberge special dragon joins World-2. On World-1, the moon age of today's date, or a
 * secret or debug flag, adds the Moon dragon. SetUpDragons registers the dragons and picks the
 * starting one before music, UI and background setup run.
 */
using System;
using Object = UnityEngine.Object;
using UnityEngine;

public class LevelInfoLoader : MonoBehaviour
{
	[SerializeField]
	private string LevelName;
	[SerializeField]
	private int WorldNum;

	[Header("Dragons")]
	[SerializeField]
	private GameObject[] DragonsInLevel;

	[Header("Special Case Dragons")]
	[SerializeField]
	private GameObject SpecialCaseDragon;

	[Header("Refs")]
	[SerializeField]
	private Transform TopDowns;

	[SerializeField]
	private Transform Passover;

	[SerializeField]
	private Texture[] BGObjVarTex;

	[SerializeField]
	private Material BGObjVarMat;

	[SerializeField]
	private Transform FGRoot;

	[SerializeField]
	private Transform HDeathRoot;

	[SerializeField]
	private Transform HDeathRootFG;

	[SerializeField]
	private Transform BGPassover;

	[SerializeField]
	private Transform landingCover;


	/// <summary>
	/// Set in Start or SetUpDragons when a special dragon was loaded, and makes SetUpDragons
	/// reserve one extra slot for it.
	/// </summary>
	private bool specialCaseDragonActive;
	private bool cameFromWorld4;

	private const string SPECIAL_CASE_PATH = "SpecialCaseDragons/";
	private const string MOON_PATH = "Moon";
	private const string FABERGE_PATH = "Faberge";

	private void Start()
	{
		// Both flags below depend on the level that was loaded before this one, so they must be
		// read before LevelName is overwritten.
		bool shouldLoadWorld = false;
		if (jSpawnMangager.m_instance.LevelName == "MainLoader")
		{
			shouldLoadWorld = true;
		}
		else if (jSpawnMangager.m_instance.LevelName == "World-4")
		{
			cameFromWorld4 = true;
		}

		jSpawnMangager.m_instance.LevelName = LevelName;

		//if from the cave use the faberge passover
		if (LevelName == "World-2")
		{
			// The special dragon only has to be loaded into SpecialCaseDragon here; SetUpDragons
			// instantiates it as the last dragon.
			if (cameFromWorld4 || (LanteRia.Singleton<DebugControlManager>.instance != null && LanteRia.Singleton<DebugControlManager>.instance.debugTestFabergeDragon))
			{
				specialCaseDragonActive = true;
				jSpawnMangager.m_instance.useTopDownSpecialCase = true;
				SpecialCaseDragon = Resources.Load<GameObject>(SPECIAL_CASE_PATH + FABERGE_PATH);
			}
		}
		else if (LevelName == "World-3")
		{
			UIFabEggManager.instance.LoadCompleteAnim();
		}

		SetUpDragons();

		jMusic.m_instance.InitWorldSounds();

		jUIControl.m_Instance.SetUpNewLevel(Passover, BGPassover, landingCover);

		jBGManager.m_instance.BGObjVarTex = BGObjVarTex;
		if (BGObjVarMat == null)
		{
			jBGManager.m_instance.BGObjVarMat = null;
		}
		else
		{
			jBGManager.m_instance.BGObjVarMat = BGObjVarMat;
		}
		// The initial background variant is applied only when there is at least one texture and a
		// material to put it on.
		if (BGObjVarTex.Length > 0 && BGObjVarMat != null)
		{
			jBGManager.m_instance.SetInitialBGVar();
		}

		if (FGRoot != null)
		{
			jBGManager.m_instance.FGObjs = Instantiate(FGRoot, transform.parent);
		}

		if (HDeathRoot != null)
		{
			jBGManager.m_instance.HDeathBGObjs = Instantiate(HDeathRoot, transform.parent);
		}

		if (HDeathRootFG != null)
		{
			jBGManager.m_instance.HDeathFGObjs = Instantiate(HDeathRootFG, transform.parent);
		}

		// shouldLoadWorld is true only when the previous level name was MainLoader.
		if (LevelName == "World-1" || shouldLoadWorld) //HACKY fix for GPGScript lag spike on World-1 load, unsure why this fixes completing the game from a save from World-5
		{
			jSpawnMangager.m_instance.LoadWorld(false);
		}

		//was a gameObject used to get data, remove
		Destroy(gameObject);
	}

	private void SetUpDragons()
	{
		// The Moon check runs only on World-1 and can set the same flag and field that the Faberge
		// check in Start uses.
		if (LevelName == "World-1")
		{
			DateTime todaysDate = DateTime.Today;
			// MoonAge returns a whole number from 1 to 30, so comparing with exactly 14, 15 and 16
			// works.
			float moonAge = MoonAge(todaysDate.Day, todaysDate.Month, todaysDate.Year);

			//					 On the Full Moon														last secret password entry	DEBUG
			if (moonAge == 14f || moonAge == 15f || moonAge == 16f || jSpawnMangager.moonSecretAccess || (LanteRia.Singleton<DebugControlManager>.instance != null && LanteRia.Singleton<DebugControlManager>.instance.debugTestMoonDragon))
			{
				specialCaseDragonActive = true;
				jSpawnMangager.m_instance.useTopDownSpecialCase = true;
				SpecialCaseDragon = Resources.Load<GameObject>(SPECIAL_CASE_PATH + MOON_PATH);
			}
		}

		GameObject[] dragons;
		// The special dragon takes one extra slot at the end, after all the serialized dragons.
		if (specialCaseDragonActive)
		{
			dragons = new GameObject[DragonsInLevel.Length + 1];
		}
		else
		{
			dragons = new GameObject[DragonsInLevel.Length];
		}


		for (int i = 0; i < dragons.Length; ++i)
		{
			// Only the last index uses the special dragon; every earlier index i maps straight to
			// DragonsInLevel[i].
			if (specialCaseDragonActive && i == dragons.Length - 1)
			{
				dragons[i] = Instantiate(SpecialCaseDragon);
			}
			else
			{
				dragons[i] = Instantiate(DragonsInLevel[i]);
			}


			// Strips everything from the first "(", for example "Dragon(Clone)" becomes "Dragon".
			// A name that starts with "(" gives 0 and is left as is.
			int subPoint = dragons[i].name.IndexOf("(");
			if (subPoint > 0)
			{
				dragons[i].name = dragons[i].name.Substring(0, subPoint);
			}

			jSpawnMangager.m_instance.RegisterDragon(dragons[i]);
		}

		jSpawnMangager.m_instance.DragonsInLevel = dragons;

		bool pacifistFix = LevelName == "World-6" && jCharInterface.instance.pacifist && !jCharInterface.instance.driller;
		// Needs at least one dragon, or two when the World-6 pacifist case picks index 1. Each
		// picked dragon must carry jDragComplete.
		jSpawnMangager.m_instance.StartingDragon = dragons[pacifistFix ? 1 : 0].GetComponent<jDragComplete>();

		if (TopDowns != null)
		{
			jSpawnMangager.m_instance.TopDowns = TopDowns;
		}
		else
		{
			jSpawnMangager.m_instance.TopDowns = null;
		}
	}

	private int JulianDate(int d, int m, int y)
	{
		int mm, yy;
		int k1, k2, k3;
		int j;

		// January and February count as months 10 and 11 of the previous year: (12 - m) / 10 is 1
		// only for m = 1 or 2. For m = 1, yy = y - 1 and mm = 10, while March gives mm = 0.
		yy = y - (int)((12 - m) / 10);
		mm = m + 9;
		if (mm >= 12)
		{
			mm = mm - 12;
		}

		k1 = (int)(365.25 * (yy + 4712));
		k2 = (int)(30.6001 * mm + 0.5);
		// k3 is the century correction subtracted once the date passes the Gregorian changeover
		// below.
		k3 = (int)((((int)(yy / 100)) + 49) * 0.75) - 38;
		// 'j' for dates in Julian calendar:
		j = k1 + k2 + d + 59;
		if (j > 2299160)
		{
			// For Gregorian calendar:
			j = j - k3; // 'j' is the Julian date at 12h UT (Universal Time)
		}
		return j;
	}

	private float MoonAge(int d, int m, int y)
	{
		float age;
		int j = JulianDate(d, m, y);
		// The fractional part of age is the position within one synodic cycle of 29.53059 days.
		age = (j + 4.867f) / 29.53059f;
		age -= Mathf.Floor(age);
		// Shifts the phase by half a cycle. Fraction 0.25 gives 0.25 * 29.53059 + 14.765295 ≈
		// 22.15, and 0.75 gives 22.15 - 14.77 ≈ 7.38.
		if (age < 0.5)
		{
			age = age * 29.53059f + 14.765295f;
		}
		else
		{
			age = age * 29.53059f - 14.765295f;
		}
		// Flooring then adding 1 gives 23 and 8 for those fractions; the result always lies from 1
		// to 30.
		age = Mathf.Floor(age) + 1;
		return age;
	}
}
