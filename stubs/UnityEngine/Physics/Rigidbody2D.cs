// Stand-in for UnityEngine's Rigidbody2D (with RigidbodyType2D and ForceMode2D): a plain body whose pose is its Transform.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Rigidbody2D registers with Physics2D on enable, and Physics2D calls Step once per fixed step
    /// to apply queued moves, forces and velocity to the Transform.
    /// </summary>
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public float gravityScale = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float mass = 1f;
        public float angularVelocity; // degrees per second

        Vector2 linearVelocity;
        Vector2 force;
        float torque;
        bool sleeping;
        bool hasMovePosition, hasMoveRotation;
        Vector2 movePosition;
        float moveRotation;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 velocity
        {
            get => linearVelocity;
            set { linearVelocity = value; if (value.x != 0f || value.y != 0f) sleeping = false; }
        }

        // World position and z angle, read from and written to the Transform at once.
        public Vector2 position
        {
            get { var p = transform.position; return new Vector2(p.x, p.y); }
            set { var t = transform; t.position = new Vector3(value.x, value.y, t.position.z); }
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set { var t = transform; var e = t.eulerAngles; t.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        // Take effect at the next physics step.
        public void MovePosition(Vector2 p) { movePosition = p; hasMovePosition = true; sleeping = false; }
        public void MoveRotation(float angle) { moveRotation = angle; hasMoveRotation = true; sleeping = false; }

        public void AddTorque(float t, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            // Torque is divided by mass here, unlike Unity, which uses the body's rotational
            // inertia.
            if (mode == ForceMode2D.Impulse) angularVelocity += t / Mass * Mathf.Rad2Deg; else torque += t;
            sleeping = false;
        }

        public void Sleep() => sleeping = true;
        public void WakeUp() => sleeping = false;

        internal float Mass => mass > 1e-6f ? mass : 1e-6f;

        internal override void OnEngineEnable() => Physics2D.Register(this);
        internal override void OnEngineDisable() => Physics2D.Unregister(this);

        // One fixed step: forces, gravity and drag for dynamic bodies, then velocity into the pose;
        // a pending MovePosition/MoveRotation replaces the integration of that part.
        internal void Step(float dt)
        {
            if (!simulated || bodyType == RigidbodyType2D.Static)
            {
                hasMovePosition = hasMoveRotation = false;
                force = Vector2.zero; torque = 0f;
                return;
            }
            if (hasMovePosition) position = movePosition;
            if (hasMoveRotation) rotation = moveRotation;
            // A body sleeps here only after Sleep(), unlike Unity, which also puts resting bodies
            // to sleep by itself.
            if (!sleeping)
            {
                if (bodyType == RigidbodyType2D.Dynamic)
                {
                    linearVelocity += (Physics2D.gravity * gravityScale + force / Mass) * dt;
                    angularVelocity += torque / Mass * Mathf.Rad2Deg * dt;
                    if (drag > 0f) linearVelocity *= 1f / (1f + dt * drag);
                    if (angularDrag > 0f) angularVelocity *= 1f / (1f + dt * angularDrag);
                }
                if (!hasMovePosition && (linearVelocity.x != 0f || linearVelocity.y != 0f)) position += linearVelocity * dt;
                if (!hasMoveRotation && angularVelocity != 0f) rotation += angularVelocity * dt;
            }
            hasMovePosition = hasMoveRotation = false;
            force = Vector2.zero; torque = 0f;
        }
    }
}
