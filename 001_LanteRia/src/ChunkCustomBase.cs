/*
 * Overridable chunk hooks: CustomScreen defaults to true, PreLand does nothing.
 */
using UnityEngine;

public class ChunkCustomBase : MonoBehaviour 
{
    public virtual bool CustomScreen()
    {
        return true;
    }

    public virtual void PreLand()
    {

    }
}
