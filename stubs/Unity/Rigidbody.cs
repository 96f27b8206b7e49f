// Stand-in for UnityEngine.Rigidbody: a body that Physics.Step moves by gravity, velocity and spin, and stops
// against the solid colliders it runs into.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Rigidbody : Component
    {
        private const float Friction = 0.6f, AngularDrag = 0.05f, MaxAngularVelocity = 7f, StepLength = 0.05f, Skin = 0.001f;
        public Vector3 angularVelocity;

        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        private bool kinematic;
        /// <summary>A body made kinematic loses its velocity: only its transform moves it.</summary>
        public bool isKinematic
        {
            get => kinematic;
            set
            {
                kinematic = value;
                if (value) velocity = angularVelocity = Vector3.zero;
            }
        }
        public Vector3 velocity { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode) => velocity += Change(force, mode, mass);

        /// <summary>Spins the body; its inertia is taken as a solid ball as large as its colliders reach.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            float reach = Own().Select(c => (c.Support(Vector3.one) - c.Centre).magnitude + c.Radius).DefaultIfEmpty(0).Max();
            angularVelocity += Change(torque, mode, reach > 0 ? 0.4f * mass * reach * reach : mass);
            if (angularVelocity.magnitude > MaxAngularVelocity) angularVelocity = angularVelocity.normalized * MaxAngularVelocity;
        }

        private static Vector3 Change(Vector3 v, ForceMode mode, float inertia) =>
            mode == ForceMode.VelocityChange ? v : mode == ForceMode.Impulse ? v / inertia : mode == ForceMode.Force ? v / inertia * Time.deltaTime : v * Time.deltaTime;

        private IEnumerable<Collider> Own() => GetComponentsInChildren<Collider>().Where(c => c.Live && c.Body == this);

        /// <summary>Moves the body by dt in short steps; after each it is pushed out of the solid colliders it reaches
        /// (losing the speed into them and some sliding speed to friction). Touched colliders go into contacts.</summary>
        internal void Simulate(float dt, Collider[] all, Dictionary<(int, int), (Collider, Collider)> contacts)
        {
            if (useGravity) velocity += Physics.gravity * dt;
            float spin = angularVelocity.magnitude;
            if (spin > 0) transform.rotation = Quaternion.AngleAxis(spin * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
            angularVelocity *= 1f / (1f + AngularDrag * dt);
            Collider[] own = Own().Where(c => !c.isTrigger).ToArray();
            int steps = Mathf.Clamp((int)(velocity.magnitude * dt / StepLength) + 1, 1, 100);
            for (int i = 0; i < steps; i++)
            {
                transform.position += velocity * (dt / steps);
                foreach (Collider c in own)
                {
                    foreach (Collider o in all)
                    {
                        if (o.isTrigger || o.Body == this || Physics.GetIgnoreLayerCollision(c.gameObject.layer, o.gameObject.layer)) continue;
                        float depth = Physics.Penetration(c, o, out Vector3 normal);
                        if (depth <= -Skin) continue;
                        var key = Physics.Key(c, o);
                        if (!contacts.ContainsKey(key)) contacts[key] = (c, o);
                        if (depth > 0) transform.position += normal * depth;
                        float into = Vector3.Dot(velocity, normal);
                        if (into >= 0) continue;
                        Vector3 slide = velocity - normal * into;
                        velocity = slide.magnitude <= -into * Friction ? Vector3.zero : slide - slide.normalized * (-into * Friction);
                    }
                }
            }
        }
    }
}
