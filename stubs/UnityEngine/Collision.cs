// Stand-in for Unity's Collision: the other side of a contact, given with OnCollisionEnter/Stay/Exit.
namespace UnityEngine
{
    public partial class Collision
    {
        internal Collision(Collider other)
        {
            collider = other;
        }

        public Collider collider { get; }
        private Rigidbody body { get { return collider != null ? collider.attachedRigidbody : null; } }
        public GameObject gameObject { get { return body != null ? body.gameObject : collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return body != null ? body.transform : collider != null ? collider.transform : null; } }
    }
}
