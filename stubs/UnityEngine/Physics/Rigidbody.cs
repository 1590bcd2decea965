// Stand-in for UnityEngine.Rigidbody: integrates velocity, gravity, drag, forces and torques each fixed step.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        /// <summary>
        /// These are fixed at Unity's default angular drag, maximum angular velocity and sleep
        /// threshold, which Unity lets each body change.
        /// </summary>
        const float AngularDrag = 0.05f, MaxAngularVelocity = 7f, SleepThreshold = 0.005f;
        Vector3 v, w, dv, dw, acc, angAcc, slept;
        bool sleeping;
        float still;

        public Vector3 velocity { get => v; set { v = value; sleeping = false; } }
        public Vector3 angularVelocity { get => w; set { w = value; sleeping = false; } }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        /// <summary>
        /// This is only stored: the transform is not smoothed between fixed steps here, as Unity
        /// does with Interpolate or Extrapolate.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            sleeping = false;
            if (mode == ForceMode.Force) acc += force / mass;
            else if (mode == ForceMode.Acceleration) acc += force;
            else if (mode == ForceMode.Impulse) dv += force / mass;
            else dv += force;
        }

        // Inertia is taken as the mass (no inertia tensor from the shapes).
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            sleeping = false;
            if (mode == ForceMode.Force) angAcc += torque / mass;
            else if (mode == ForceMode.Acceleration) angAcc += torque;
            else if (mode == ForceMode.Impulse) dw += torque / mass;
            else dw += torque;
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var p = transform.position;
            float dist = (p - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            var d = p - (explosionPosition - Vector3.up * upwardsModifier);
            AddForce(d.normalized * explosionForce * (explosionRadius > 0f ? 1f - dist / explosionRadius : 1f), mode);
        }

        public void Sleep()
        {
            sleeping = true;
            slept = transform.position;
            still = 0f;
            v = w = dv = dw = acc = angAcc = Vector3.zero;
        }

        public bool IsSleeping() => sleeping;

        internal void Wake() => sleeping = false;

        // As PhysX: a body moved by its transform wakes; one still for 0.4 s after its contacts are solved falls asleep.
        internal void Settle(float dt)
        {
            if (isKinematic || sleeping) return;
            still = 0.5f * (v.sqrMagnitude + w.sqrMagnitude) < SleepThreshold ? still + dt : 0f;
            if (still >= 0.4f) Sleep();
        }

        internal void Step(float dt)
        {
            if (sleeping && transform.position != slept) sleeping = false;
            if (!isKinematic && !sleeping)
            {
                v += dv + (acc + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
                w += dw + angAcc * dt;
                v *= 1f / (1f + drag * dt);
                w *= 1f / (1f + AngularDrag * dt);
                if (w.magnitude > MaxAngularVelocity) w = w.normalized * MaxAngularVelocity;
                var t = transform;
                t.position += v * dt;
                if (w.sqrMagnitude > 0f) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * t.rotation;
            }
            dv = dw = acc = angAcc = Vector3.zero;
        }
    }
}
