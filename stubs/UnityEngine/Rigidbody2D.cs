// Stand-in for Unity's Rigidbody2D: the code only names it as a joint's connected body (its transform is read).
namespace UnityEngine
{
    public partial class Rigidbody2D : Component
    {
    }
}
