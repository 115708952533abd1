// Stand-in for the SimplePixelizer camera effect: keeps its pixel size (1 = no pixelation); draws nothing.
using UnityEngine;

public class SimplePixelizer : MonoBehaviour
{
    public int pixelize = 1;
}
