// Stand-in for UnityEngine's Physics2D: gravity, the fixed step (integration, solid contacts kept apart, trigger and collision messages) and shape queries.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Colliders and bodies register themselves on enable, and queries filter them by layer,
    /// trigger setting and simulation. Simulate moves every body, rebuilds the set of touching
    /// pairs, pushes dynamic bodies out of solid colliders, and then sends the queued messages.
    /// </summary>
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;

        // Active-and-enabled colliders and active bodies, kept by the Component enable/disable hooks.
        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();

        internal static void Register(Collider2D c) { if (!colliders.Contains(c)) colliders.Add(c); }

        // A collider that stops being active-and-enabled ends its contacts; trigger exits go out at the next step.
        internal static void Unregister(Collider2D c)
        {
            colliders.Remove(c);
            for (int i = touching.Count - 1; i >= 0; i--)
            {
                var p = touching[i];
                if (!ReferenceEquals(p.a, c) && !ReferenceEquals(p.b, c)) continue;
                touching.RemoveAt(i);
                touchingSet.Remove(p);
                if (p.trigger) pendingExits.Add(p);
            }
        }
        internal static void Register(Rigidbody2D b) { if (!bodies.Contains(b)) bodies.Add(b); }
        internal static void Unregister(Rigidbody2D b) => bodies.Remove(b);

        static bool Live(Collider2D c) => c && c.isActiveAndEnabled;

        // A collider takes part unless its body is switched out of the simulation.
        static bool Simulated(Collider2D c, out Rigidbody2D body)
        {
            body = c.attachedRigidbody;
            return body == null || body.simulated;
        }

        static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        static bool QueryCandidate(Collider2D c, int layerMask)
            => Live(c) && InMask(c, layerMask) && (queriesHitTriggers || !c.isTrigger) && Simulated(c, out _);

        // ---------------------------------------------------------------- queries

        // When several colliders overlap, the one with the lowest z (as Unity documents).
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Collider2D best = null;
            foreach (var c in colliders)
                if (OverlapsCircle(c, point, radius, layerMask)) best = LowerZ(best, c);
            return best;
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            int n = 0;
            foreach (var c in colliders)
            {
                if (n >= results.Length) break;
                if (OverlapsCircle(c, point, radius, layerMask)) results[n++] = c;
            }
            return n;
        }

        static bool OverlapsCircle(Collider2D c, Vector2 point, float radius, int layerMask)
        {
            if (!QueryCandidate(c, layerMask)) return false;
            var s = c.GetShape();
            var probe = Shape2D.Circle(point, radius);
            return s.BoundsOverlap(probe, 0f) && Shape2D.Distance(probe, s).distance <= 0f;
        }

        static Collider2D LowerZ(Collider2D best, Collider2D c)
            => best == null || c.transform.position.z < best.transform.position.z ? c : best;

        // Hits sorted by distance. Normals point from the hit surface toward the caster; a cast that
        // starts overlapping a collider reports distance 0 and the normal opposite the direction.
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Cast(origin, radius, direction, distance, layerMask);
            int n = Math.Min(results.Length, castHits.Count);
            for (int i = 0; i < n; i++) results[i] = castHits[i];
            return n;
        }

        static readonly List<RaycastHit2D> castHits = new List<RaycastHit2D>();

        static void Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            castHits.Clear();
            var dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            float maxDist = distance < 0f || float.IsNaN(distance) ? 0f : distance;
            var sweep = Shape2D.Circle(origin, radius);
            if (dir.sqrMagnitude > 0f && !float.IsInfinity(maxDist))
            {
                // Bounds of the whole sweep, for a quick reject.
                var end = origin + dir * maxDist;
                sweep = Shape2D.Circle((origin + end) * 0.5f, radius);
                sweep.ext = new Vector2(radius + Math.Abs(end.x - origin.x) * 0.5f, radius + Math.Abs(end.y - origin.y) * 0.5f);
            }
            bool infinite = float.IsInfinity(maxDist) && dir.sqrMagnitude > 0f;
            foreach (var c in colliders)
            {
                if (!QueryCandidate(c, layerMask)) continue;
                var s = c.GetShape();
                if (!infinite && !s.BoundsOverlap(sweep, 1e-4f)) continue;
                if (!s.Cast(origin, radius, dir, maxDist, out float t, out var point, out var normal)) continue;
                var hit = new RaycastHit2D
                {
                    collider = c, point = point, normal = normal, centroid = origin + dir * t, distance = t,
                    fraction = maxDist > 0f && !float.IsInfinity(maxDist) ? t / maxDist : 0f,
                };
                int at = castHits.Count;
                while (at > 0 && castHits[at - 1].distance > t) at--;
                castHits.Insert(at, hit);
            }
        }

        // ---------------------------------------------------------------- simulation

        struct Pair
        {
            public Collider2D a, b;
            public bool trigger;
        }

        sealed class PairComparer : IEqualityComparer<Pair>
        {
            public bool Equals(Pair x, Pair y)
                => (ReferenceEquals(x.a, y.a) && ReferenceEquals(x.b, y.b)) || (ReferenceEquals(x.a, y.b) && ReferenceEquals(x.b, y.a));
            public int GetHashCode(Pair p) => RuntimeHelpers.GetHashCode(p.a) ^ RuntimeHelpers.GetHashCode(p.b);
        }

        static List<Pair> touching = new List<Pair>(), nextTouching = new List<Pair>();
        static HashSet<Pair> touchingSet = new HashSet<Pair>(new PairComparer()), nextTouchingSet = new HashSet<Pair>(new PairComparer());
        static readonly List<Rigidbody2D> stepBodies = new List<Rigidbody2D>();
        static readonly List<Collider2D> stepColliders = new List<Collider2D>();
        static readonly List<Shape2D> stepShapes = new List<Shape2D>();
        static readonly List<Rigidbody2D> stepOwners = new List<Rigidbody2D>();

        public static bool Simulate(float step)
        {
            colliders.RemoveAll(c => !c);
            bodies.RemoveAll(b => !b);

            stepBodies.Clear();
            stepBodies.AddRange(bodies);
            foreach (var b in stepBodies)
                if (b && b.gameObject.activeInHierarchy) b.Step(step);

            // Shapes after the move; a collider counts as moving when its body is not static.
            stepColliders.Clear(); stepShapes.Clear(); stepOwners.Clear();
            foreach (var c in colliders)
            {
                if (!Live(c) || !Simulated(c, out var body)) continue;
                stepColliders.Add(c);
                stepShapes.Add(c.GetShape());
                stepOwners.Add(body != null && body.bodyType != RigidbodyType2D.Static ? body : null);
            }

            nextTouching.Clear();
            nextTouchingSet.Clear();
            int n = stepColliders.Count;
            for (int i = 0; i < n; i++)
            {
                var bi = stepOwners[i];
                if (bi == null) continue;
                var si = stepShapes[i];
                for (int j = 0; j < n; j++)
                {
                    var bj = stepOwners[j];
                    if (j == i || (bj != null && j < i) || ReferenceEquals(bi, bj)) continue;
                    var sj = stepShapes[j];
                    if (!si.BoundsOverlap(sj, 0f)) continue;
                    var ci = stepColliders[i];
                    var cj = stepColliders[j];
                    bool trigger = ci.isTrigger || cj.isTrigger;
                    // Contacts are not filtered by the layer collision matrix here, unlike Unity,
                    // where colliders on layers set to ignore each other never touch.
                    if (!trigger && bi.bodyType != RigidbodyType2D.Dynamic && (bj == null || bj.bodyType != RigidbodyType2D.Dynamic)) continue;
                    if (Shape2D.Distance(si, sj).distance > 0f) continue;
                    var p = new Pair { a = ci, b = cj, trigger = trigger };
                    if (nextTouchingSet.Add(p)) nextTouching.Add(p);
                }
            }

            (touching, nextTouching) = (nextTouching, touching);
            (touchingSet, nextTouchingSet) = (nextTouchingSet, touchingSet);
            // Now "touching" holds this step's pairs and "nextTouching" the previous step's.

            events.Clear();
            foreach (var p in pendingExits) AddExit(p);
            pendingExits.Clear();
            foreach (var p in nextTouching)
                if (p.trigger && !touchingSet.Contains(p)) AddExit(p);
            foreach (var p in touching)
            {
                bool wasTouching = nextTouchingSet.Contains(p);
                if (p.trigger)
                {
                    string msg = wasTouching ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                    events.Add(new Message { target = p.a, name = msg, arg = p.b });
                    events.Add(new Message { target = p.b, name = msg, arg = p.a });
                }
                else if (!wasTouching)
                {
                    // Solid pairs only ever get OnCollisionEnter2D here, unlike Unity, which also
                    // sends OnCollisionStay2D while they keep touching and OnCollisionExit2D when
                    // they part.
                    events.Add(new Message { target = p.a, name = "OnCollisionEnter2D", arg = MakeCollision(p.a, p.b) });
                    events.Add(new Message { target = p.b, name = "OnCollisionEnter2D", arg = MakeCollision(p.b, p.a) });
                }
            }
            Separate();
            // Handlers may switch colliders off or destroy them; the list is fixed before sending.
            foreach (var m in events)
                if (m.target) m.target.gameObject.SendMessage(m.name, m.arg);
            events.Clear();
            return true;
        }

        // A dynamic body is kept out of the solid colliders it moves into: set back to touching, each dynamic
        // body of the pair by its share of the inverse masses (static and kinematic ones do not move), and two
        // dynamic bodies exchange speed along the normal, with the larger bounciness of their colliders'
        // materials. A body that is still (or moving away) is left where it is. Three passes, as the engine's
        // default position iterations.
        static void Separate()
        {
            int n = stepColliders.Count;
            for (int pass = 0; pass < 3; pass++)
                for (int i = 0; i < n; i++)
                {
                    var bi = stepOwners[i];
                    var ci = stepColliders[i];
                    if (bi == null || bi.bodyType != RigidbodyType2D.Dynamic || ci.isTrigger) continue;
                    var si = ci.GetShape(); // only bi's moves below change it
                    for (int j = 0; j < n; j++)
                    {
                        var bj = stepOwners[j];
                        var cj = stepColliders[j];
                        bool dynamic = bj != null && bj.bodyType == RigidbodyType2D.Dynamic;
                        if (j == i || (dynamic && j < i) || ReferenceEquals(bi, bj) || cj.isTrigger) continue;
                        var sj = cj.GetShape();
                        if (!si.BoundsOverlap(sj, 0f)) continue;
                        var d = Shape2D.Distance(si, sj);
                        // Bodies are only moved and given speed along the contact normal, with no
                        // friction and no turning, unlike Unity, which applies both at contacts.
                        float closing = Vector2.Dot(bi.velocity - (dynamic ? bj.velocity : Vector2.zero), d.normal);
                        if (d.distance >= 0f || closing <= 0f) continue;
                        float wi = 1f / bi.Mass, wj = dynamic ? 1f / bj.Mass : 0f;
                        bi.position += d.normal * (d.distance * wi / (wi + wj));
                        si = ci.GetShape();
                        if (!dynamic) continue;
                        bj.position -= d.normal * (d.distance * wj / (wi + wj));
                        float e = Math.Max(Bounciness(ci), Bounciness(cj));
                        var impulse = d.normal * ((1f + e) * closing / (wi + wj));
                        bi.velocity -= impulse * wi;
                        bj.velocity += impulse * wj;
                    }
                }
        }

        static float Bounciness(Collider2D c) => c.sharedMaterial != null ? c.sharedMaterial.bounciness : 0f;

        struct Message
        {
            public Collider2D target;
            public string name;
            public object arg;
        }

        static readonly List<Message> events = new List<Message>();
        static readonly List<Pair> pendingExits = new List<Pair>();

        static void AddExit(Pair p)
        {
            events.Add(new Message { target = p.a, name = "OnTriggerExit2D", arg = p.b });
            events.Add(new Message { target = p.b, name = "OnTriggerExit2D", arg = p.a });
        }

        static Collision2D MakeCollision(Collider2D self, Collider2D other)
        {
            var selfBody = self ? self.attachedRigidbody : null;
            var otherBody = other ? other.attachedRigidbody : null;
            var vs = selfBody != null ? selfBody.velocity : Vector2.zero;
            var vo = otherBody != null ? otherBody.velocity : Vector2.zero;
            // Only colliders, bodies and relative velocity are set here, unlike Unity, whose
            // Collision2D also carries the contact points.
            return new Collision2D { collider = other, otherCollider = self, rigidbody = otherBody, otherRigidbody = selfBody, relativeVelocity = vo - vs };
        }
    }
}
