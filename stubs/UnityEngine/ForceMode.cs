// Stand-in for Unity's ForceMode: how Rigidbody.AddForce/AddTorque apply their vector.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2
    }
}
