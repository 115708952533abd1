/*
 * Toggles the assigned tk2d sprite between opaque white and fully transparent white.
 */
using UnityEngine;

public class TK2DSetAlpha : MonoBehaviour
{

    public tk2dSprite mySprite;

    public void SetAlpha(bool _OnOff)
    {

        mySprite.color = new Color(1f, 1f, 1f, _OnOff ? 1 : 0);
    }
}
