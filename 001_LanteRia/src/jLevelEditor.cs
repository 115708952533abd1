using System;
using Rewired;
using LanteRia;
using UnityEngine;
using PathologicalGames;
using UnityEngine.UI;

public class jLevelEditor : MonoBehaviour
{
    #region CHECKPOINT_SYSTEM
    /// <summary>
    /// Player state saved at a checkpoint, for restoring position and motion.
    /// </summary>
    public class jCheckpointData
    {
        public float chkTime;
        public float chkDist;
        public Vector2 charPos;          //Used to save the position of the char
        public Quaternion charRot;       //Save rotation
        public Vector3 charVel;       //Save velocity
        public Vector3 charAngVel;    //Save angular velocity
    }
    #endregion
    #region gestion_de_los_componentes_del_juego 
    public static jLevelEditor m_instance = null;
    #endregion
    /// <summary>
    /// Static events, so subscribers do not need the level editor instance.
    /// </summary>
    public static event System.Action OnPause;
    public static event System.Action OnUnpause;
}
