// Stand-in for Unity's Graphics: DrawMeshNow draws nothing but records each draw (its matrix and the material pass
// set last) in MeshDraws, which a test can read and clear; HostLoop.Reset clears it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Graphics
    {
        public struct MeshDraw
        {
            public Matrix4x4 matrix;
            public Material material;
            public int pass;
        }

        public static readonly List<MeshDraw> MeshDraws = new List<MeshDraw>();
        internal static Material s_currentMaterial;
        internal static int s_currentPass;

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
            MeshDraws.Add(new MeshDraw { matrix = matrix, material = s_currentMaterial, pass = s_currentPass });
        }

        internal static void Reset()
        {
            MeshDraws.Clear();
            Gizmos.WireCubes.Clear();
            s_currentMaterial = null;
            s_currentPass = 0;
        }
    }
}
