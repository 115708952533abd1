// Stand-in for Unity's HingeJoint2D: a Joint2D that keeps its connected body.
namespace UnityEngine
{
    public partial class HingeJoint2D : Joint2D
    {
    }
}
