// Stand-in for UnityEngine.Rigidbody: velocity and angular velocity move its transform on each fixed
// step (Physics.cs), unless its constraints freeze it. No gravity, forces or collision response.
namespace UnityEngine
{
    public sealed class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public RigidbodyConstraints constraints;

        static Rigidbody() { Physics.Start(); }

        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        internal void Integrate(float dt)
        {
            if (constraints == RigidbodyConstraints.FreezeAll) return;
            transform.position += velocity * dt;
            float speed = angularVelocity.magnitude;
            if (speed > 0f) transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * transform.rotation;
        }
    }

    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }
}
