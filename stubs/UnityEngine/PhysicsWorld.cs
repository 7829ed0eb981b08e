// Stand-in for the engine's 2D physics world: UnityEngine.Physics2D queries, the fixed-step integration and trigger messages (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Handles ray and circle casts and drives the simulation that those queries see. Physics2D
    /// tests every live, layer-accepted collider's cached world shape and returns the hits sorted
    /// by distance. PhysicsWorld shares the registered collider list with Physics2D. On each
    /// physics step it drops destroyed bodies and colliders and recomputes each body's centre of
    /// mass and inertia from the shapes attached to it. It then integrates the body and finds
    /// overlapping trigger pairs with a sweep over the x bounds. Enter, stay and exit messages are
    /// worked out against the previous step's pairs. Shape2D and Geometry2D supply the geometry
    /// that both classes use.
    /// </summary>
    public static class Physics2D
    {
        private const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool queriesHitTriggers { get; set; } = true;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, direction, -1f, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default;
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, -1f, distance, layerMask).ToArray();

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Fill(Cast(origin, direction, -1f, distance, layerMask), results);

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Fill(Cast(origin, direction, Math.Max(0f, radius), distance, layerMask), results);

        // A 3D ray meets each collider in the plane z = collider z; a ray lying in the xy plane is cast in 2D.
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var direction = ray.direction;
            if (Math.Abs(direction.z) < 1e-6f)
            {
                return Fill(Cast(ray.origin, direction, -1f, distance, layerMask), results);
            }
            var hits = new List<RaycastHit2D>();
            foreach (var collider in PhysicsWorld.Colliders())
            {
                if (!Accepts(collider, layerMask))
                {
                    continue;
                }
                var along = (collider.transform.position.z - ray.origin.z) / direction.z;
                if (along < 0f || along > distance)
                {
                    continue;
                }
                Vector2 point = ray.GetPoint(along);
                if (Geometry2D.Contains(collider.GetShape(), point))
                {
                    hits.Add(new RaycastHit2D(collider, point, along));
                }
            }
            return Fill(hits.OrderBy(h => h.distance).ToList(), results);
        }

        private static bool Accepts(Collider2D collider, int layerMask) =>
            ((1 << collider.gameObject.layer) & layerMask) != 0 && (!collider.isTrigger || queriesHitTriggers);

        // radius < 0 casts a ray; otherwise a circle of that radius is swept. A zero direction tests the start only.
        private static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float radius, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            var length = direction.magnitude;
            var unit = length > 1e-6f ? direction / length : Vector2.zero;
            var maxDistance = length > 1e-6f ? Math.Max(0f, distance) : 0f;
            var end = origin + unit * (float.IsInfinity(maxDistance) ? 0f : maxDistance);
            var reach = Math.Max(0f, radius);
            var bounded = !float.IsInfinity(maxDistance);
            foreach (var collider in PhysicsWorld.Colliders())
            {
                if (!Accepts(collider, layerMask))
                {
                    continue;
                }
                var shape = collider.GetShape();
                if (bounded && (shape.MaxX < Math.Min(origin.x, end.x) - reach || shape.MinX > Math.Max(origin.x, end.x) + reach ||
                    shape.MaxY < Math.Min(origin.y, end.y) - reach || shape.MinY > Math.Max(origin.y, end.y) + reach))
                {
                    continue;
                }
                bool hit;
                float t;
                Vector2 point;
                if (radius < 0f)
                {
                    hit = Geometry2D.RayCast(shape, origin, unit, maxDistance, out t);
                    point = origin + unit * t;
                }
                else
                {
                    hit = Geometry2D.CircleCast(shape, origin, radius, unit, maxDistance, out t, out point);
                }
                if (hit)
                {
                    hits.Add(new RaycastHit2D(collider, point, t));
                }
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        private static int Fill(List<RaycastHit2D> hits, RaycastHit2D[] results)
        {
            var count = Math.Min(hits.Count, results.Length);
            for (var i = 0; i < count; i++)
            {
                results[i] = hits[i];
            }
            return count;
        }
    }

    internal static class PhysicsWorld
    {
        private static readonly List<Collider2D> _colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
        private static Dictionary<(int, int), (Collider2D, Collider2D)> _contacts = new Dictionary<(int, int), (Collider2D, Collider2D)>();
        private static bool _hooked;

        internal static void Register(Collider2D collider)
        {
            Hook();
            _colliders.Add(collider);
        }

        internal static void Register(Rigidbody2D body)
        {
            Hook();
            _bodies.Add(body);
        }

        private static void Hook()
        {
            if (_hooked)
            {
                return;
            }
            _hooked = true;
            EngineLoop.PhysicsStep += Step;
        }

        internal static List<Collider2D> Colliders()
        {
            _colliders.RemoveAll(c => c._destroyed);
            return _colliders.Where(c => c.IsLive).ToList();
        }

        /// <summary>
        /// Unlike the engine, solid colliders are never pushed apart and no OnCollision*2D messages
        /// are sent. Overlapping bodies pass through each other, and only overlaps involving a
        /// trigger produce messages.
        /// </summary>
        private static void Step()
        {
            var colliders = Colliders();
            var owners = colliders.Select(c => c.attachedRigidbody).ToArray();
            _bodies.RemoveAll(b => b._destroyed);
            foreach (var body in _bodies.ToArray())
            {
                if (body._destroyed || body.gameObject is null || body.gameObject._isPrefab || !body.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var attached = new List<Shape2D>();
                for (var i = 0; i < colliders.Count; i++)
                {
                    if (ReferenceEquals(owners[i], body))
                    {
                        attached.Add(colliders[i].GetShape());
                    }
                }
                UpdateMass(body, attached);
                body.Integrate(Time.fixedDeltaTime);
            }
            UpdateTriggers(colliders, owners);
        }

        // Centre of mass and rotational inertia of the attached shapes, the body's mass spread evenly over their area.
        private static void UpdateMass(Rigidbody2D body, List<Shape2D> shapes)
        {
            var origin = (Vector2)body.transform.position;
            float area = 0f, moment = 0f;
            var weighted = Vector2.zero;
            foreach (var shape in shapes)
            {
                Geometry2D.MassData(shape, origin, out var a, out var centroid, out var j);
                area += a;
                weighted += centroid * a;
                moment += j;
            }
            if (area <= 1e-9f)
            {
                body.LocalCenterOfMass = Vector2.zero;
                body.Inertia = 0f;
                return;
            }
            var center = weighted / area;
            body.Inertia = (moment - area * center.sqrMagnitude) * (body.mass / area);
            body.LocalCenterOfMass = body.transform.InverseTransformPoint(center + origin);
        }

        private static void UpdateTriggers(List<Collider2D> colliders, Rigidbody2D[] owners)
        {
            var shapes = colliders.Select(c => c.GetShape()).ToArray();
            var order = Enumerable.Range(0, colliders.Count).Where(i => !shapes[i].IsEmpty).OrderBy(i => shapes[i].MinX).ToArray();
            var current = new Dictionary<(int, int), (Collider2D, Collider2D)>();
            for (var n = 0; n < order.Length; n++)
            {
                var i = order[n];
                for (var m = n + 1; m < order.Length && shapes[order[m]].MinX <= shapes[i].MaxX; m++)
                {
                    var j = order[m];
                    var a = colliders[i];
                    var b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger || owners[i] is null && owners[j] is null || ReferenceEquals(owners[i], owners[j]))
                    {
                        continue;
                    }
                    if (shapes[i].MinY > shapes[j].MaxY || shapes[j].MinY > shapes[i].MaxY || !Geometry2D.Overlap(shapes[i], shapes[j]))
                    {
                        continue;
                    }
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
                    current[key] = (a, b);
                }
            }
            var events = new List<(string, Collider2D, Collider2D)>();
            foreach (var pair in current)
            {
                events.Add((_contacts.ContainsKey(pair.Key) ? "OnTriggerStay2D" : "OnTriggerEnter2D", pair.Value.Item1, pair.Value.Item2));
            }
            foreach (var pair in _contacts)
            {
                if (!current.ContainsKey(pair.Key))
                {
                    events.Add(("OnTriggerExit2D", pair.Value.Item1, pair.Value.Item2));
                }
            }
            _contacts = current;
            foreach (var (message, a, b) in events)
            {
                if (a._destroyed || b._destroyed)
                {
                    continue;
                }
                Send(a, message, b);
                Send(b, message, a);
            }
        }

        // The collider's own object and its rigidbody's object hear about it, disabled scripts included.
        private static void Send(Collider2D self, string message, Collider2D other)
        {
            var target = self.gameObject;
            SendTo(target, message, other);
            var body = self.attachedRigidbody;
            if (!(body is null) && !ReferenceEquals(body.gameObject, target))
            {
                SendTo(body.gameObject, message, other);
            }
        }

        private static void SendTo(GameObject target, string message, Collider2D other)
        {
            if (target is null || target._destroyed)
            {
                return;
            }
            foreach (var behaviour in target.GetComponents<MonoBehaviour>())
            {
                if (!behaviour._destroyed)
                {
                    EngineLoop.CallMessage(behaviour, message, other);
                }
            }
        }
    }

    // A collider's shape in world space: a circle, or a simple polygon (convex or not).
    internal struct Shape2D
    {
        public Vector2 Center;
        public float Radius;
        public Vector2[] Points;
        public float MinX, MinY, MaxX, MaxY;

        public bool IsCircle => Points is null;
        public bool IsEmpty => !IsCircle && Points.Length < 3;

        public static Shape2D Circle(Vector2 center, float radius) => new Shape2D
        {
            Center = center,
            Radius = radius,
            MinX = center.x - radius,
            MaxX = center.x + radius,
            MinY = center.y - radius,
            MaxY = center.y + radius
        };

        public static Shape2D Polygon(Vector2[] points)
        {
            var shape = new Shape2D { Points = points, MinX = float.MaxValue, MinY = float.MaxValue, MaxX = float.MinValue, MaxY = float.MinValue };
            foreach (var p in points)
            {
                shape.MinX = Math.Min(shape.MinX, p.x);
                shape.MinY = Math.Min(shape.MinY, p.y);
                shape.MaxX = Math.Max(shape.MaxX, p.x);
                shape.MaxY = Math.Max(shape.MaxY, p.y);
            }
            return shape;
        }
    }

    internal static class Geometry2D
    {
        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        public static bool Contains(Shape2D shape, Vector2 p)
        {
            if (shape.IsCircle)
            {
                return (p - shape.Center).sqrMagnitude <= shape.Radius * shape.Radius;
            }
            if (shape.IsEmpty || p.x < shape.MinX || p.x > shape.MaxX || p.y < shape.MinY || p.y > shape.MaxY)
            {
                return false;
            }
            var points = shape.Points;
            var inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                if (points[i].y > p.y != points[j].y > p.y &&
                    p.x < (points[j].x - points[i].x) * (p.y - points[i].y) / (points[j].y - points[i].y) + points[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        private static float SegmentDistanceSq(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            var lengthSq = ab.sqrMagnitude;
            var t = lengthSq > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / lengthSq) : 0f;
            return (a + ab * t - p).sqrMagnitude;
        }

        private static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            var r = b - a;
            var s = d - c;
            var denom = Cross(r, s);
            if (Math.Abs(denom) < 1e-12f)
            {
                return false;
            }
            var t = Cross(c - a, s) / denom;
            var u = Cross(c - a, r) / denom;
            return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
        }

        public static bool Overlap(Shape2D a, Shape2D b)
        {
            if (a.IsEmpty || b.IsEmpty)
            {
                return false;
            }
            if (a.IsCircle && b.IsCircle)
            {
                var r = a.Radius + b.Radius;
                return (a.Center - b.Center).sqrMagnitude <= r * r;
            }
            if (a.IsCircle || b.IsCircle)
            {
                var circle = a.IsCircle ? a : b;
                var polygon = a.IsCircle ? b : a;
                if (Contains(polygon, circle.Center))
                {
                    return true;
                }
                var points = polygon.Points;
                for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
                {
                    if (SegmentDistanceSq(circle.Center, points[j], points[i]) <= circle.Radius * circle.Radius)
                    {
                        return true;
                    }
                }
                return false;
            }
            if (Contains(a, b.Points[0]) || Contains(b, a.Points[0]))
            {
                return true;
            }
            for (int i = 0, j = a.Points.Length - 1; i < a.Points.Length; j = i++)
            {
                for (int k = 0, l = b.Points.Length - 1; k < b.Points.Length; l = k++)
                {
                    if (SegmentsIntersect(a.Points[j], a.Points[i], b.Points[l], b.Points[k]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Distance along a unit direction to where the ray enters the shape; 0 when it starts inside.
        public static bool RayCast(Shape2D shape, Vector2 origin, Vector2 dir, float maxDistance, out float distance)
        {
            distance = 0f;
            if (shape.IsEmpty)
            {
                return false;
            }
            if (Contains(shape, origin))
            {
                return true;
            }
            if (dir == Vector2.zero)
            {
                return false;
            }
            if (shape.IsCircle)
            {
                return RayCircle(origin, dir, shape.Center, shape.Radius, maxDistance, out distance);
            }
            var best = float.MaxValue;
            var points = shape.Points;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                if (RaySegment(origin, dir, points[j], points[i], out var t) && t <= maxDistance && t < best)
                {
                    best = t;
                }
            }
            distance = best;
            return best < float.MaxValue;
        }

        // A circle swept along a unit direction: the ray against the shape grown by the radius.
        public static bool CircleCast(Shape2D shape, Vector2 origin, float radius, Vector2 dir, float maxDistance, out float distance, out Vector2 point)
        {
            distance = 0f;
            point = origin;
            if (shape.IsEmpty)
            {
                return false;
            }
            if (Overlap(shape, Shape2D.Circle(origin, radius)))
            {
                point = shape.IsCircle ? shape.Center + (origin - shape.Center).normalized * shape.Radius : origin;
                return true;
            }
            if (dir == Vector2.zero)
            {
                return false;
            }
            if (shape.IsCircle)
            {
                if (!RayCircle(origin, dir, shape.Center, shape.Radius + radius, maxDistance, out distance))
                {
                    return false;
                }
                point = shape.Center + (origin + dir * distance - shape.Center).normalized * shape.Radius;
                return true;
            }
            var best = float.MaxValue;
            var points = shape.Points;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                var a = points[j];
                var b = points[i];
                var n = EdgeNormal(a, b, dir);
                if (RaySegment(origin, dir, a + n * radius, b + n * radius, out var t) && t <= maxDistance && t < best)
                {
                    best = t;
                    point = origin + dir * t - n * radius;
                }
                if (RayCircle(origin, dir, a, radius, maxDistance, out t) && t < best)
                {
                    best = t;
                    point = a;
                }
            }
            distance = best;
            return best < float.MaxValue;
        }

        private static Vector2 EdgeNormal(Vector2 a, Vector2 b, Vector2 dir)
        {
            var edge = b - a;
            var n = new Vector2(edge.y, -edge.x).normalized;
            return Vector2.Dot(n, dir) > 0f ? -n : n;
        }

        private static bool RaySegment(Vector2 origin, Vector2 dir, Vector2 a, Vector2 b, out float t)
        {
            t = 0f;
            var edge = b - a;
            var denom = Cross(dir, edge);
            if (Math.Abs(denom) < 1e-12f)
            {
                return false;
            }
            t = Cross(a - origin, edge) / denom;
            var u = Cross(a - origin, dir) / denom;
            return t >= 0f && u >= 0f && u <= 1f;
        }

        private static bool RayCircle(Vector2 origin, Vector2 dir, Vector2 center, float radius, float maxDistance, out float t)
        {
            var m = origin - center;
            var b = Vector2.Dot(m, dir);
            var c = m.sqrMagnitude - radius * radius;
            var disc = b * b - c;
            t = 0f;
            if (disc < 0f)
            {
                return false;
            }
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f && t <= maxDistance;
        }

        // Area, centroid and second moment of area about `origin` (per unit density).
        public static void MassData(Shape2D shape, Vector2 origin, out float area, out Vector2 centroid, out float moment)
        {
            if (shape.IsCircle)
            {
                area = Mathf.PI * shape.Radius * shape.Radius;
                centroid = shape.Center - origin;
                moment = area * (0.5f * shape.Radius * shape.Radius + centroid.sqrMagnitude);
                return;
            }
            area = 0f;
            moment = 0f;
            centroid = Vector2.zero;
            if (shape.IsEmpty)
            {
                return;
            }
            var points = shape.Points;
            var sum = Vector2.zero;
            for (var i = 0; i < points.Length; i++)
            {
                var e1 = points[i] - origin;
                var e2 = points[(i + 1) % points.Length] - origin;
                var d = Cross(e1, e2);
                area += 0.5f * d;
                sum += (e1 + e2) * (d / 6f);
                moment += d / 12f * (e1.x * e1.x + e1.x * e2.x + e2.x * e2.x + e1.y * e1.y + e1.y * e2.y + e2.y * e2.y);
            }
            if (Math.Abs(area) < 1e-12f)
            {
                area = 0f;
                moment = 0f;
                return;
            }
            centroid = sum / area;
            if (area < 0f)
            {
                area = -area;
                moment = -moment;
            }
        }
    }
}
