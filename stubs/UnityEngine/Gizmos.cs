// Stand-in for Unity's Gizmos: editor drawing; the colour is kept and each wire cube is recorded in
// WireCubes (centre, size, colour), which HostLoop.Reset clears; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Gizmos
    {
        public struct WireCube { public Vector3 center, size; public Color color; }

        public static readonly List<WireCube> WireCubes = new List<WireCube>();

        public static Color color { get; set; } = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size) { WireCubes.Add(new WireCube { center = center, size = size, color = color }); }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
