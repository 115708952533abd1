// Stand-in for Unity's Rigidbody: keeps its values; each fixed step a non-kinematic body takes gravity, its forces and
// drag into its velocity and moves and turns its transform by it. No collision response.
namespace UnityEngine
{
    public partial class Rigidbody : Component
    {
        private Vector3 m_Force, m_Torque;
        private Vector3? m_MoveTo;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            Vector3 v = velocity;
            Apply(ref m_Force, ref v, force, mode);
            velocity = v;
        }

        public void AddRelativeForce(Vector3 force)
        {
            AddForce(transform.TransformDirection(force));
        }

        public void AddTorque(float x, float y, float z)
        {
            AddTorque(new Vector3(x, y, z), ForceMode.Force);
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            Vector3 w = angularVelocity;
            Apply(ref m_Torque, ref w, torque, mode);
            angularVelocity = w;
        }

        // Moves the body to the position at the next fixed step.
        public void MovePosition(Vector3 position)
        {
            m_MoveTo = position;
        }

        // Bodies never sleep here, so there is nothing to wake.
        public void WakeUp()
        {
        }

        private void Apply(ref Vector3 pending, ref Vector3 rate, Vector3 amount, ForceMode mode)
        {
            if (mode == ForceMode.Force)
                pending += amount;
            else
                rate += mode == ForceMode.Impulse ? amount / mass : amount;
        }

        internal void Step(float dt)
        {
            if (m_MoveTo.HasValue)
                transform.position = m_MoveTo.Value;
            m_MoveTo = null;
            if (!isKinematic)
            {
                velocity = (velocity + ((useGravity ? Physics.gravity : Vector3.zero) + m_Force / mass) * dt) * Mathf.Clamp01(1f - drag * dt);
                angularVelocity += m_Torque / mass * dt;
                transform.position += velocity * dt;
                float turn = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (turn > 0f)
                    transform.rotation = Quaternion.AngleAxis(turn, angularVelocity.normalized) * transform.rotation;
            }
            m_Force = m_Torque = Vector3.zero;
        }
    }
}
