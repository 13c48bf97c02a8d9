// Stand-in for UnityEngine's Collider2D, CircleCollider2D, BoxCollider2D and PhysicsMaterial2D: world-space circles and rotated boxes.
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;

        public Rigidbody2D attachedRigidbody => go?.GetComponentInParent<Rigidbody2D>(true);

        public Bounds bounds
        {
            get
            {
                var s = GetShape();
                var z = transform.position.z;
                return new Bounds(new Vector3(s.c.x, s.c.y, z), new Vector3(s.ext.x * 2f, s.ext.y * 2f, 0f));
            }
        }

        // pointA lies on this collider, pointB on the other; the normal points from A toward B.
        public ColliderDistance2D Distance(Collider2D collider) => Shape2D.Distance(GetShape(), collider.GetShape());

        internal virtual Shape2D GetShape() => default;

        internal override void OnEngineEnable() => Physics2D.Register(this);
        internal override void OnEngineDisable() => Physics2D.Unregister(this);
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape2D GetShape()
        {
            var m = transform.localToWorldMatrix;
            var c = m.MultiplyPoint3x4(new Vector3(offset.x, offset.y, 0f));
            var ls = transform.lossyScale;
            float r = Math.Abs(radius) * Math.Max(Math.Abs(ls.x), Math.Abs(ls.y));
            return Shape2D.Circle(new Vector2(c.x, c.y), r);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Shape2D GetShape()
        {
            var m = transform.localToWorldMatrix;
            var c = m.MultiplyPoint3x4(new Vector3(offset.x, offset.y, 0f));
            Vector2 vx = m.MultiplyVector(new Vector3(1f, 0f, 0f));
            Vector2 vy = m.MultiplyVector(new Vector3(0f, 1f, 0f));
            float sx = vx.magnitude, sy = vy.magnitude;
            Vector2 ax = sx > 1e-12f ? vx / sx : new Vector2(1f, 0f);
            // Keep the axes square (a skewed parent scale is flattened); y follows the x axis's handedness.
            Vector2 ay = new Vector2(-ax.y, ax.x);
            return Shape2D.Box(new Vector2(c.x, c.y), ax, ay, new Vector2(Math.Abs(size.x) * 0.5f * sx, Math.Abs(size.y) * 0.5f * sy));
        }
    }

    // A world-space circle (box == false) or rotated box; the maths behind queries, casts and contacts.
    internal struct Shape2D
    {
        public bool box;
        public Vector2 c;       // centre
        public float r;         // circle radius
        public Vector2 ax, ay;  // box unit axes
        public Vector2 h;       // box half extents
        public Vector2 ext;     // half size of the axis-aligned bounds

        const float Eps = 1e-5f;

        public static Shape2D Circle(Vector2 c, float r) => new Shape2D { c = c, r = r, ext = new Vector2(r, r) };

        public static Shape2D Box(Vector2 c, Vector2 ax, Vector2 ay, Vector2 h) => new Shape2D
        {
            box = true, c = c, ax = ax, ay = ay, h = h,
            ext = new Vector2(Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y, Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y),
        };

        public bool BoundsOverlap(in Shape2D o, float margin)
            => Math.Abs(c.x - o.c.x) <= ext.x + o.ext.x + margin && Math.Abs(c.y - o.c.y) <= ext.y + o.ext.y + margin;

        Vector2 ToLocal(Vector2 p) { var d = p - c; return new Vector2(Vector2.Dot(d, ax), Vector2.Dot(d, ay)); }
        Vector2 LocalDir(Vector2 d) => new Vector2(Vector2.Dot(d, ax), Vector2.Dot(d, ay));
        Vector2 WorldDir(Vector2 l) => ax * l.x + ay * l.y;

        // Signed distance from p to the surface (negative inside), the closest surface point and the outward normal there.
        public float PointDistance(Vector2 p, out Vector2 closest, out Vector2 normal)
        {
            if (!box)
            {
                var v = p - c;
                float len = v.magnitude;
                normal = len > 1e-12f ? v / len : new Vector2(0f, 1f);
                closest = c + normal * r;
                return len - r;
            }
            var q = ToLocal(p);
            var cl = new Vector2(Math.Clamp(q.x, -h.x, h.x), Math.Clamp(q.y, -h.y, h.y));
            var dq = q - cl;
            float dl = dq.magnitude;
            if (dl > 0f)
            {
                normal = WorldDir(dq / dl);
                closest = c + WorldDir(cl);
                return dl;
            }
            float fx = h.x - Math.Abs(q.x), fy = h.y - Math.Abs(q.y);
            Vector2 nl;
            if (fx <= fy) { nl = new Vector2(q.x < 0f ? -1f : 1f, 0f); cl = new Vector2(nl.x * h.x, q.y); }
            else { nl = new Vector2(0f, q.y < 0f ? -1f : 1f); cl = new Vector2(q.x, nl.y * h.y); }
            normal = WorldDir(nl);
            closest = c + WorldDir(cl);
            return -Math.Min(fx, fy);
        }

        Vector2 Corner(int i) => c + ax * (i == 0 || i == 3 ? h.x : -h.x) + ay * (i < 2 ? h.y : -h.y);

        // Signed distance between two shapes; pointA on a, pointB on b, normal from a toward b.
        public static ColliderDistance2D Distance(in Shape2D a, in Shape2D b)
        {
            var d = new ColliderDistance2D { isValid = true };
            if (!a.box && !b.box)
            {
                var v = b.c - a.c;
                float len = v.magnitude;
                var n = len > 1e-12f ? v / len : new Vector2(0f, 1f);
                d.distance = len - a.r - b.r;
                d.pointA = a.c + n * a.r;
                d.pointB = b.c - n * b.r;
                d.normal = n;
            }
            else if (!a.box || !b.box)
            {
                bool circleIsA = !a.box;
                var circle = circleIsA ? a : b;
                var bx = circleIsA ? b : a;
                float sd = bx.PointDistance(circle.c, out var q, out var nb);
                d.distance = sd - circle.r;
                var onCircle = circle.c - nb * circle.r;
                if (circleIsA) { d.pointA = onCircle; d.pointB = q; d.normal = -nb; }
                else { d.pointA = q; d.pointB = onCircle; d.normal = nb; }
            }
            else
            {
                BoxBox(a, b, ref d);
            }
            d.isOverlapped = d.distance < 0f;
            return d;
        }

        static void BoxBox(in Shape2D a, in Shape2D b, ref ColliderDistance2D d)
        {
            // Separating-axis test on the four face normals.
            float minPen = float.MaxValue;
            Vector2 minAxis = Vector2.zero;
            bool separated = false;
            var ab = b.c - a.c;
            for (int i = 0; i < 4; i++)
            {
                var axis = i == 0 ? a.ax : i == 1 ? a.ay : i == 2 ? b.ax : b.ay;
                float ra = a.h.x * Math.Abs(Vector2.Dot(a.ax, axis)) + a.h.y * Math.Abs(Vector2.Dot(a.ay, axis));
                float rb = b.h.x * Math.Abs(Vector2.Dot(b.ax, axis)) + b.h.y * Math.Abs(Vector2.Dot(b.ay, axis));
                float dist = Vector2.Dot(ab, axis);
                float pen = ra + rb - Math.Abs(dist);
                if (pen < 0f) { separated = true; break; }
                if (pen < minPen) { minPen = pen; minAxis = dist < 0f ? -axis : axis; }
            }
            if (!separated)
            {
                // pointB: the corner of b deepest along -normal; pointA: back out along the normal.
                Vector2 deepest = b.Corner(0);
                for (int i = 1; i < 4; i++)
                    if (Vector2.Dot(b.Corner(i), minAxis) < Vector2.Dot(deepest, minAxis)) deepest = b.Corner(i);
                d.distance = -minPen;
                d.normal = minAxis;
                d.pointB = deepest;
                d.pointA = deepest + minAxis * minPen;
                return;
            }
            // Disjoint convex polygons: the closest pair always includes a corner of one of them.
            d.distance = float.MaxValue;
            for (int i = 0; i < 4; i++)
            {
                var ca = a.Corner(i);
                float s = b.PointDistance(ca, out var q, out _);
                if (s < d.distance) { d.distance = s; d.pointA = ca; d.pointB = q; }
                var cb = b.Corner(i);
                s = a.PointDistance(cb, out q, out _);
                if (s < d.distance) { d.distance = s; d.pointA = q; d.pointB = cb; }
            }
            var v = d.pointB - d.pointA;
            d.normal = v.magnitude > 1e-12f ? v.normalized : (ab.magnitude > 1e-12f ? ab.normalized : new Vector2(0f, 1f));
        }

        // Sweeps a circle of radius rad from o along the unit direction dir up to maxDist.
        // Returns false when it misses. A start overlap reports t = 0 and the normal opposite dir
        // (the shape's outward normal when dir is zero); point is the origin if it lies inside the
        // shape, otherwise the closest point on the shape.
        public bool Cast(Vector2 o, float rad, Vector2 dir, float maxDist, out float t, out Vector2 point, out Vector2 normal)
        {
            t = 0f;
            float sd = PointDistance(o, out var cl, out var outward);
            if (sd - rad < -Eps)
            {
                normal = dir.sqrMagnitude > 0f ? -dir : outward;
                point = sd <= 0f ? o : cl;
                return true;
            }
            point = normal = Vector2.zero;
            if (dir.sqrMagnitude == 0f) return false;
            float best = float.MaxValue;
            Vector2 bestN = Vector2.zero;
            if (!box)
            {
                if (RayCircle(o, dir, c, r + rad, out float tc)) { best = tc; bestN = (o + dir * tc - c).normalized; }
            }
            else
            {
                var lo = ToLocal(o);
                var ld = LocalDir(dir);
                for (int axis = 0; axis < 2; axis++)
                {
                    float oi = axis == 0 ? lo.x : lo.y, di = axis == 0 ? ld.x : ld.y;
                    float oj = axis == 0 ? lo.y : lo.x, dj = axis == 0 ? ld.y : ld.x;
                    float hi = axis == 0 ? h.x : h.y, hj = axis == 0 ? h.y : h.x;
                    for (int s = -1; s <= 1; s += 2)
                    {
                        if (di * s >= 0f) continue; // not moving toward this face
                        float tf = (s * (hi + rad) - oi) / di;
                        if (tf < -Eps || tf >= best) continue;
                        float pj = oj + dj * Math.Max(tf, 0f);
                        if (Math.Abs(pj) > hj + Eps) continue;
                        best = tf;
                        bestN = WorldDir(axis == 0 ? new Vector2(s, 0f) : new Vector2(0f, s));
                    }
                }
                if (rad > 0f)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        var k = Corner(i);
                        if (RayCircle(o, dir, k, rad, out float tk) && tk < best) { best = tk; bestN = (o + dir * tk - k).normalized; }
                    }
                }
            }
            if (best == float.MaxValue || best > maxDist)
            {
                // A sweep that ends touching the shape (as a body kept apart from it does) hits it there.
                if (float.IsInfinity(maxDist) || PointDistance(o + dir * maxDist, out _, out bestN) - rad > Eps) return false;
                best = maxDist;
            }
            t = Math.Max(best, 0f);
            normal = bestN;
            point = o + dir * t - bestN * rad;
            return true;
        }

        // Entry distance of a ray into a circle; false if it starts inside-and-leaving or misses.
        static bool RayCircle(Vector2 o, Vector2 dir, Vector2 cc, float rr, out float t)
        {
            t = 0f;
            var m = o - cc;
            float b = Vector2.Dot(m, dir);
            float cq = Vector2.Dot(m, m) - rr * rr;
            if (b >= 0f) return false; // moving away (or tangentially) from the centre
            float disc = b * b - cq;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= -Eps;
        }
    }
}
