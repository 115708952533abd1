// Stand-in for tk2d's sprite collection (the source asset a collection's data is built from).
using UnityEngine;

public class tk2dSpriteCollection : ScriptableObject
{
}
