/*
 * Explodes each jEnemy that stays in its trigger while a countdown is positive. The countdown
 * starts at 0.2 seconds and SetKillTime replaces it; once it reaches zero the trigger does
 * nothing.
 */
using UnityEngine;

public class mKillRadius : MonoBehaviour {

    private float KillForSeconds = 0.2f;
	
	void Start () {
	
	}
    public void SetKillTime(float secstokill)
    {
        KillForSeconds = secstokill;
    }
	void Update () {
        if (KillForSeconds > 0)
        {
            KillForSeconds -= Time.deltaTime;
        }
	}

    void OnTriggerStay(Collider collision)
    {
        if(KillForSeconds > 0)
        {
            jEnemy enemy = collision.transform.GetComponent<jEnemy>();
            if (enemy)
            {
                enemy.ExplodeEnemyNow();   
            }
        }
    }
}
