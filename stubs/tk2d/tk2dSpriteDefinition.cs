// Stand-in for tk2d's sprite definition: one sprite of a collection, by name, with its local bounds.
using UnityEngine;

public class tk2dSpriteDefinition
{
    public string name;
    public Bounds bounds;

    public tk2dSpriteDefinition(string name) { this.name = name; }
}
