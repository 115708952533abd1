/*
 * On trigger contact with the player's damage collider, deals damage only while the player's HP is
 * above 1.
 */
using UnityEngine;

public class mEatMe : MonoBehaviour {
	
    [SerializeField] private int damage = 1;

    void OnTriggerEnter(Collider _other) {
        if(_other.CompareTag("PLDamageCollider")) //If I hit the player
        {
            if(jCharInterface.instance.myHP > 1) {
                jCharInterface.instance.DoDamage(damage);
            }
        }
    }

}
