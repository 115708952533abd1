/*
 * Any trigger contact with an object carrying jEnemy makes that enemy explode after 0.03 seconds.
 */
using UnityEngine;

public class mBlowUpEnemy : MonoBehaviour {

    void OnTriggerEnter(Collider col) {
        jEnemy enemy = col.GetComponent<jEnemy>();
        if(enemy != null)
            enemy.ExplodeEnemyIn(0.03f);
    }
}
