/*
 * While its parent bull is mind controlled, explodes any enemy it touches at once, except a
 * mind-controlled bull.
 */
using UnityEngine;

public class jKillHorns : MonoBehaviour
{
    public jBullShitter bullShitter { get; private set; }

    void Awake()
    {
        bullShitter = GetComponentInParent<jBullShitter>();
    }

    void OnTriggerEnter(Collider _colInfo)
    {
        if (!bullShitter.mindControlled) return;

        // Looks for the jEnemy on the collider's object, then its parents, then its children.
        jEnemy _Enem = _colInfo.gameObject.GetComponent<jEnemy>();
        if (_Enem == null)
        {
            _Enem = _colInfo.GetComponentInParent<jEnemy>();
            if (_Enem == null)
            {
                _Enem = _colInfo.GetComponentInChildren<jEnemy>();
            }
        }

        if (_Enem != null)
        {
            jBullShitter _jBS = _Enem.GetComponent<jBullShitter>();
            if (_jBS != null && _jBS.mindControlled) return;
            _Enem.ExplodeEnemyIn(0f);
        }
    }
}
