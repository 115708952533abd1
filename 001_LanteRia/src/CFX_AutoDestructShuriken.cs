/*
 * Every half second, once no particles remain alive here or in children, deactivates or destroys
 * this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
	public bool OnlyDeactivate;

	void Start ()
	{
		
	}

	void OnEnable()
	{
		// Runs again on each enable, so reactivated objects are watched anew.
		StartCoroutine("CheckIfAlive");
	}
	
	IEnumerator CheckIfAlive()
	{
		while(true)
		{
			yield return new WaitForSeconds(0.5f);
			if(!GetComponent<ParticleSystem>().IsAlive(true))
			{
				if(OnlyDeactivate)
				{
					this.gameObject.SetActive(false);
				}
				else
					Destroy(this.gameObject);
				break;
			}
		}
	}
}
