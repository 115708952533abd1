/*
 * Fires the ship Animator's hatch open and close triggers.
 */
using UnityEngine;

public class jIntroHatch : MonoBehaviour
{
	public Animator Ship;

	public void OpenHatch() 
	{
		Ship.SetTrigger("IntroHatch");
	}
	
	public void CloseHatch()
	{
		Ship.SetTrigger("CloseHatch");
	}
}
