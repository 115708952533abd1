// Stand-in for Unity's LayerMask: a layer bit mask, and the project's layer names.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct LayerMask
    {
        // Unity's built-in layers, then the names the game's code asks for, from 8 up.
        private static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
            { "Bullet", 8 }, { "CharHitbox", 9 }, { "Ball", 10 },
        };

        private int m_Mask;

        public static int NameToLayer(string layerName)
        {
            return layerName != null && s_Layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
    }
}
