// Stand-in for UnityEngine's RaycastHit2D, ColliderDistance2D and Collision2D: the result records of 2D queries and contacts.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }

    }

    public struct ColliderDistance2D
    {
        public float distance { get; set; }
        public bool isOverlapped { get; set; }
        public bool isValid { get; set; }
        public Vector2 pointA { get; set; }
        public Vector2 pointB { get; set; }
        public Vector2 normal { get; set; }
    }

    // Seen from the receiver: collider/rigidbody/gameObject are the other party, otherCollider is the receiver's own.
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }
}
