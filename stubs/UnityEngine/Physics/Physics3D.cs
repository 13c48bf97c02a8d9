// Stand-in for UnityEngine's 3D physics (Physics, Rigidbody, ForceMode, Collider): bodies integrate velocity only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Physics.Simulate steps a snapshot of the registered bodies. Each Rigidbody takes queued
    /// torque, gravity and drag into its velocity, moves its Transform, and clears its per-step
    /// state.
    /// </summary>
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly List<Rigidbody> stepBodies = new List<Rigidbody>();

        internal static void Register(Rigidbody b) { if (!bodies.Contains(b)) bodies.Add(b); }
        internal static void Unregister(Rigidbody b) => bodies.Remove(b);

        // No contacts: each active body integrates its velocity (and gravity when used and not kinematic).
        public static void Simulate(float step)
        {
            bodies.RemoveAll(b => !b);
            stepBodies.Clear();
            stepBodies.AddRange(bodies);
            foreach (var b in stepBodies)
                if (b && b.gameObject.activeInHierarchy) b.Step(step);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity; // radians per second
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;

        Vector3 force, torque;
        bool sleeping;
        bool hasMovePosition;
        Vector3 movePosition;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MovePosition(Vector3 p) { movePosition = p; hasMovePosition = true; }

        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                // Torque is divided by mass here, unlike Unity, which scales it by the body's
                // inertia tensor.
                case ForceMode.Force: torque += t / Mass; break;
                case ForceMode.Acceleration: torque += t; break;
                case ForceMode.Impulse: angularVelocity += t / Mass; break;
                default: angularVelocity += t; break;
            }
            sleeping = false;
        }

        public void Sleep() => sleeping = true;
        public void WakeUp() => sleeping = false;

        float Mass => mass > 1e-6f ? mass : 1e-6f;

        internal override void OnEngineEnable() => Physics.Register(this);
        internal override void OnEngineDisable() => Physics.Unregister(this);

        internal void Step(float dt)
        {
            if (hasMovePosition) position = movePosition;
            if (!isKinematic && !sleeping)
            {
                velocity += (force + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
                angularVelocity += torque * dt;
                if (drag > 0f) velocity *= 1f / (1f + dt * drag);
                if (angularDrag > 0f) angularVelocity *= 1f / (1f + dt * angularDrag);
                if (!hasMovePosition) position += velocity * dt;
                float w = angularVelocity.magnitude;
                if (w > 1e-6f) rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * rotation;
            }
            hasMovePosition = false;
            force = torque = Vector3.zero;
        }
    }

    public class Collider : Component
    {
    }
}
