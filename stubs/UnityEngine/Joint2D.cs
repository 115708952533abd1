// Stand-in for Unity's Joint2D: keeps the body it is connected to.
namespace UnityEngine
{
    public partial class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }
}
