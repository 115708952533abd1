// Stand-in for tk2d's sprite collection data: its sprites by id and name. A name the collection lacks
// (the art is not shipped) is added as a blank sprite that keeps the asked name.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteCollectionData : ScriptableObject
{
    public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

    internal int GetSpriteIdByName(string name)
    {
        for (int i = 0; i < spriteDefinitions.Count; i++)
        {
            if (spriteDefinitions[i].name == name) return i;
        }
        spriteDefinitions.Add(new tk2dSpriteDefinition(name));
        return spriteDefinitions.Count - 1;
    }

    internal bool HasSprite(string name) => spriteDefinitions.Exists(d => d.name == name);

    // An id beyond the list reads as a blank, unnamed sprite.
    internal tk2dSpriteDefinition GetDefinition(int spriteId)
    {
        while (spriteDefinitions.Count <= spriteId) spriteDefinitions.Add(new tk2dSpriteDefinition(""));
        return spriteId >= 0 ? spriteDefinitions[spriteId] : null;
    }
}
