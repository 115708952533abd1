/*
 * An empty component deriving from Singleton<SwitchManager>, so everything it offers comes from
 * that base.
 */
using UnityEngine;
using LanteRia;

public class SwitchManager : Singleton<SwitchManager>
{
}
