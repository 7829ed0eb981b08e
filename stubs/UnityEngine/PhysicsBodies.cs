// Stand-in for the engine's 2D physics components: UnityEngine.Rigidbody2D, Collider2D, CircleCollider2D, BoxCollider2D, PolygonCollider2D and RaycastHit2D (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's 2D rigidbody and collider components. Bodies and colliders register
    /// with PhysicsWorld as soon as they are constructed. Each collider builds a world-space
    /// Shape2D from its transform and caches it. Each body accumulates forces and torques until
    /// PhysicsWorld integrates them on a fixed step.
    /// </summary>
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    // Integrated by PhysicsWorld on each fixed step (semi-implicit Euler). The centre of mass and the rotational
    // inertia come from the attached colliders' shapes, the mass spread evenly over their area.
    public sealed class Rigidbody2D : Component
    {
        private float _mass = 1f;
        [NonSerialized] private Vector2 _velocity;
        [NonSerialized] private float _angularVelocity;
        [NonSerialized] private Vector2 _force;
        [NonSerialized] private float _torque;
        [NonSerialized] internal Vector2 LocalCenterOfMass;
        [NonSerialized] internal float Inertia;

        public Rigidbody2D()
        {
            PhysicsWorld.Register(this);
        }

        public RigidbodyType2D bodyType { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public Vector2 velocity { get => _velocity; set => _velocity = value; }

        // Degrees per second, as the engine reports it.
        public float angularVelocity { get => _angularVelocity; set => _angularVelocity = value; }

        public float mass
        {
            get => _mass;
            set => _mass = Math.Max(value, 0.0001f);
        }

        internal Vector2 WorldCenterOfMass => transform.TransformPoint(LocalCenterOfMass);

        internal float Angle
        {
            get
            {
                var right = transform.right;
                return Mathf.Atan2(right.y, right.x) * Mathf.Rad2Deg;
            }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                _velocity += force / _mass;
            }
            else
            {
                _force += force;
            }
        }

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) =>
            AddForce(transform.TransformDirection(relativeForce), mode);

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
            var arm = position - WorldCenterOfMass;
            AddTorque(arm.x * force.y - arm.y * force.x, mode);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                if (Inertia > 0f)
                {
                    _angularVelocity += torque / Inertia * Mathf.Rad2Deg;
                }
            }
            else
            {
                _torque += torque;
            }
        }

        /// <summary>
        /// Unlike the engine, no gravity is applied here, so a dynamic body moves only under added
        /// forces and impulses. The stub also has no Physics2D.gravity and no gravity scale.
        /// </summary>
        internal void Integrate(float dt)
        {
            if (bodyType == RigidbodyType2D.Static)
            {
                _velocity = Vector2.zero;
                _angularVelocity = 0f;
            }
            else if (bodyType == RigidbodyType2D.Dynamic)
            {
                _velocity += _force * (dt / _mass);
                if (Inertia > 0f)
                {
                    _angularVelocity += _torque / Inertia * dt * Mathf.Rad2Deg;
                }
                _velocity *= 1f / (1f + dt * drag);
                _angularVelocity *= 1f / (1f + dt * angularDrag);
            }
            _force = Vector2.zero;
            _torque = 0f;
            if (_velocity == Vector2.zero && _angularVelocity == 0f)
            {
                return;
            }
            var t = transform;
            var center = WorldCenterOfMass + _velocity * dt;
            if (_angularVelocity != 0f)
            {
                t.rotation = Quaternion.Euler(0f, 0f, Angle + _angularVelocity * dt);
            }
            var offset = (Vector2)(t.TransformPoint(LocalCenterOfMass) - t.position);
            t.position = new Vector3(center.x - offset.x, center.y - offset.y, t.position.z);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        /// <summary>
        /// Nothing assigns this, so it stays zero and every shape is centred on its transform. The
        /// engine's public Collider2D.offset, which this stub lacks, can shift a shape away from
        /// it.
        /// </summary>
        private Vector2 _offset;
        [NonSerialized] private bool _cached;
        [NonSerialized] private Vector3 _cachedPosition;
        [NonSerialized] private Quaternion _cachedRotation;
        [NonSerialized] private Vector3 _cachedScale;
        [NonSerialized] private Shape2D _cachedShape;

        protected Collider2D()
        {
            PhysicsWorld.Register(this);
        }

        public bool isTrigger { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; !(t is null); t = t.parent)
                {
                    var body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (!(body is null))
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal bool IsLive => !_destroyed && !(gameObject is null) && !gameObject._isPrefab && isActiveAndEnabled;

        private protected void ShapeChanged() => _cached = false;

        // The world shape is rebuilt only when the transform or the shape settings changed since the last query.
        internal Shape2D GetShape()
        {
            var t = transform;
            var position = t.position;
            var rotation = t.rotation;
            var scale = t.lossyScale;
            if (!_cached || !Same(position, _cachedPosition) || !Same(scale, _cachedScale) || rotation.x != _cachedRotation.x ||
                rotation.y != _cachedRotation.y || rotation.z != _cachedRotation.z || rotation.w != _cachedRotation.w)
            {
                _cachedShape = BuildShape(position, rotation, scale);
                _cachedPosition = position;
                _cachedRotation = rotation;
                _cachedScale = scale;
                _cached = true;
            }
            return _cachedShape;
        }

        private static bool Same(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

        private protected abstract Shape2D BuildShape(Vector3 position, Quaternion rotation, Vector3 scale);

        private protected Vector2 ToWorld(Vector2 local, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            local += _offset;
            return position + rotation * new Vector3(local.x * scale.x, local.y * scale.y, 0f);
        }

        private protected Shape2D PolygonShape(IList<Vector2> localPoints, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var points = new Vector2[localPoints.Count];
            for (var i = 0; i < points.Length; i++)
            {
                points[i] = ToWorld(localPoints[i], position, rotation, scale);
            }
            return Shape2D.Polygon(points);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        private float _radius = 0.5f;

        public float radius
        {
            get => _radius;
            set
            {
                _radius = value;
                ShapeChanged();
            }
        }

        private protected override Shape2D BuildShape(Vector3 position, Quaternion rotation, Vector3 scale) =>
            Shape2D.Circle(ToWorld(Vector2.zero, position, rotation, scale), _radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y)));
    }

    public sealed class BoxCollider2D : Collider2D
    {
        private Vector2 _size = Vector2.one;

        public Vector2 size
        {
            get => _size;
            set
            {
                _size = value;
                ShapeChanged();
            }
        }

        private protected override Shape2D BuildShape(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var h = _size * 0.5f;
            return PolygonShape(new[] { new Vector2(-h.x, -h.y), new Vector2(-h.x, h.y), new Vector2(h.x, h.y), new Vector2(h.x, -h.y) }, position, rotation, scale);
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        private Vector2[] _points = new Vector2[0];

        public Vector2[] points
        {
            get => (Vector2[])_points.Clone();
            set
            {
                _points = (Vector2[])(value ?? new Vector2[0]).Clone();
                ShapeChanged();
            }
        }

        private protected override Shape2D BuildShape(Vector3 position, Quaternion rotation, Vector3 scale) =>
            PolygonShape(_points, position, rotation, scale);
    }

    /// <summary>
    /// Carries only the collider, the point and the distance. The engine's RaycastHit2D also has
    /// normal, fraction, rigidbody and transform. It also converts implicitly to bool (true when a
    /// collider was hit), which this struct cannot do.
    /// </summary>
    public struct RaycastHit2D
    {
        private Collider2D _collider;

        internal RaycastHit2D(Collider2D collider, Vector2 point, float distance)
        {
            _collider = collider;
            this.point = point;
            this.distance = distance;
        }

        public Collider2D collider => _collider;
        public Vector2 point { get; set; }
        public float distance { get; set; }
    }
}
