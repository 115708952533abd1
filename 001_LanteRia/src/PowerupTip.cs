/*
 * Serializable record linking a power-up type to a tip name, optionally character-exclusive.
 */
using System;

[Serializable]
public class PowerupTip
{
  public PowerUpType powerup;
  public string tipName;
  public bool characterExclusive;
  public Character character;
}
