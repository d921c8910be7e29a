// Stand-in for Unity's 2D physics (Rigidbody2D, Collider2D, FixedJoint2D, Physics2D): a plain physics
// of axis-aligned boxes with gravity, blocking, trigger and collision messages, and queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezeRotation = 4 }

    public enum ForceMode2D { Impulse = 1 }

    public enum CapsuleDirection2D { Vertical, Horizontal }

    /// <summary>
    /// A body moved by the physics step: Dynamic falls and is blocked, Kinematic only moves, Static stays.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }

        /// <summary>
        /// An impulse on a body of mass 1 adds straight to its velocity.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode) => linearVelocity += force;
    }

    /// <summary>
    /// A collision shape, counted as its box; it counts only while enabled on an active object.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        internal virtual Vector2 Size => Vector2.zero;

        /// <summary>
        /// The world box: position plus offset times the absolute scale, size times the absolute scale.
        /// </summary>
        internal Box Box
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                float sx = Mathf.Abs(scale.x), sy = Mathf.Abs(scale.y);
                Vector3 position = transform.position;
                float cx = position.x + offset.x * sx, cy = position.y + offset.y * sy;
                float hx = Size.x * sx / 2f, hy = Size.y * sy / 2f;
                return new Box(cx - hx, cy - hy, cx + hx, cy + hy);
            }
        }

        internal Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// A box collider.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Vector2 Size => size;
    }

    /// <summary>
    /// A capsule collider, counted as the box of its size.
    /// </summary>
    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(0.5f, 1f);
        public CapsuleDirection2D direction { get; set; }

        internal override Vector2 Size => size;
    }

    /// <summary>
    /// Keeps its body at the offset to connectedBody that it had when connected.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class FixedJoint2D : Behaviour
    {
        private Rigidbody2D connected;
        internal Vector3 offset;

        public Rigidbody2D connectedBody
        {
            get { return connected; }
            set
            {
                connected = value;
                // The joined body is then snapped to exactly this offset and given the connected
                // body's velocity each step, without the spring, angle or break force of Unity's
                // joint.
                if (value) offset = transform.position - value.transform.position;
            }
        }
    }

    /// <summary>
    /// What OnCollisionEnter2D receives: the other collider.
    /// </summary>
    public class Collision2D
    {
        internal Collision2D(Collider2D collider) => this.collider = collider;

        public Collider2D collider { get; }
    }

    /// <summary>
    /// The nearest hit of a cast; collider is null when nothing was hit.
    /// </summary>
    public struct RaycastHit2D
    {
        internal RaycastHit2D(Collider2D collider, Vector2 point)
        {
            this.collider = collider;
            this.point = point;
        }

        public Collider2D collider { get; }
        public Vector2 point { get; }
    }

    /// <summary>
    /// Which layers a query takes.
    /// </summary>
    public struct ContactFilter2D
    {
        internal int layerMask;
        public bool useLayerMask;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }
    }

    /// <summary>
    /// An axis-aligned box.
    /// </summary>
    internal readonly struct Box
    {
        public readonly float minX, minY, maxX, maxY;

        public Box(float minX, float minY, float maxX, float maxY)
        {
            this.minX = minX;
            this.minY = minY;
            this.maxX = maxX;
            this.maxY = maxY;
        }

        public float Min(int axis) => axis == 0 ? minX : minY;

        public float Max(int axis) => axis == 0 ? maxX : maxY;

        public bool Overlaps(Box o) => minX < o.maxX && maxX > o.minX && minY < o.maxY && maxY > o.minY;

        public Vector2 Closest(Vector2 p) => new Vector2(Mathf.Clamp(p.x, minX, maxX), Mathf.Clamp(p.y, minY, maxY));
    }

    /// <summary>
    /// The physics step, run once a frame after FixedUpdate, and the queries against the colliders.
    /// </summary>
    public static class Physics2D
    {
        private const float Gravity = -9.81f;
        private const float Skin = 1e-4f;
        private static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        private static Dictionary<(int, int), (Collider2D, Collider2D)> triggerPairs = new Dictionary<(int, int), (Collider2D, Collider2D)>();
        private static Dictionary<(int, int), (Collider2D, Collider2D)> contactPairs = new Dictionary<(int, int), (Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (ignore) ignored.Add(Key(collider1, collider2));
            else ignored.Remove(Key(collider1, collider2));
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, Vector2.zero, direction, distance, layerMask);
        }

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            // The angle is ignored, so the box is always cast axis-aligned, unlike Unity, which
            // rotates it by angle degrees.
            return Cast(origin, size * 0.5f, direction, distance, layerMask);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Colliders(layerMask).Where(c => Vector2.Distance(c.Box.Closest(point), point) <= radius).ToArray();
        }

        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, Collider2D[] results)
        {
            // The angle is ignored here too, and each collider counts as an unrotated box even on
            // a rotated transform, unlike Unity.
            var area = new Box(point.x - size.x / 2f, point.y - size.y / 2f, point.x + size.x / 2f, point.y + size.y / 2f);
            int count = 0;
            foreach (Collider2D c in Colliders(contactFilter.useLayerMask ? contactFilter.layerMask : ~0))
            {
                if (count < results.Length && c.Box.Overlaps(area)) results[count++] = c;
            }
            return count;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            return Colliders(layerMask).FirstOrDefault(c => Vector2.Distance(c.Box.Closest(point), point) == 0f);
        }

        internal static void Clear()
        {
            ignored.Clear();
            triggerPairs.Clear();
            contactPairs.Clear();
        }

        internal static void Simulate(float dt)
        {
            List<Collider2D> colliders = Colliders(~0).ToList();
            var bodyOf = colliders.ToDictionary(c => c.id, c => c.attachedRigidbody);
            var contacts = new Dictionary<(int, int), (Collider2D, Collider2D)>();
            List<Rigidbody2D> bodies = Host.FindAll<Rigidbody2D>();
            var joined = new List<(Rigidbody2D body, FixedJoint2D joint)>();
            foreach (Rigidbody2D body in bodies)
            {
                FixedJoint2D joint = body.GetComponent<FixedJoint2D>();
                if (joint != null && joint.enabled && joint.connectedBody) joined.Add((body, joint));
            }
            void Follow()
            {
                foreach (var (body, joint) in joined)
                {
                    body.transform.position = joint.connectedBody.transform.position + joint.offset;
                    body.linearVelocity = joint.connectedBody.linearVelocity;
                }
            }
            foreach (Rigidbody2D body in bodies)
            {
                if (joined.Any(j => j.body == body)) continue;
                if (body.bodyType == RigidbodyType2D.Static) continue;
                Vector2 velocity = body.linearVelocity;
                // Gravity is fixed here, while Unity uses Physics2D.gravity times the body's
                // gravityScale, which default to the same values.
                if (body.bodyType == RigidbodyType2D.Dynamic) velocity.y += Gravity * dt;
                if ((body.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) velocity.x = 0f;
                body.linearVelocity = velocity;
                if (body.bodyType == RigidbodyType2D.Kinematic)
                {
                    body.transform.position += (Vector3)(velocity * dt);
                    continue;
                }
                // Bodies joined to this one move with it as one, and are stopped with it.
                List<Collider2D> own = colliders.Where(c => !c.isTrigger && (bodyOf[c.id] == body
                    || joined.Any(j => j.body == bodyOf[c.id] && j.joint.connectedBody == body))).ToList();
                List<Collider2D> others = colliders.Where(c => !c.isTrigger && !own.Contains(c)).ToList();
                // Moving along x, then along y, each clipped at the first solid collider, stands
                // in for Unity's solver. There is no bounce, friction or mass, and the body that
                // is hit is never pushed, even a Dynamic one.
                Move(body, own, others, 0, velocity.x * dt, contacts);
                Follow();
                Move(body, own, others, 1, velocity.y * dt, contacts);
                Follow();
                PushOut(body, own, others);
            }
            Follow();

            var touching = new Dictionary<(int, int), (Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D bodyA = bodyOf[a.id], bodyB = bodyOf[b.id];
                    if (!a.isTrigger && !b.isTrigger || bodyA == bodyB || Ignored(a, b)) continue;
                    if (a.Box.Overlaps(b.Box)) touching[Key(a, b)] = (a, b);
                }
            }
            var entered = touching.Where(p => !triggerPairs.ContainsKey(p.Key)).Select(p => p.Value).ToList();
            var exited = triggerPairs.Where(p => !touching.ContainsKey(p.Key)).Select(p => p.Value).ToList();
            // Only OnTriggerEnter2D, OnTriggerExit2D and OnCollisionEnter2D are sent, while Unity
            // also sends OnTriggerStay2D, OnCollisionStay2D and OnCollisionExit2D.
            var collided = contacts.Where(p => !contactPairs.ContainsKey(p.Key)).Select(p => p.Value).ToList();
            triggerPairs = touching;
            contactPairs = contacts;
            foreach (var (a, b) in entered) Notify("OnTriggerEnter2D", a, b, false);
            foreach (var (a, b) in exited) Notify("OnTriggerExit2D", a, b, false);
            foreach (var (a, b) in collided) Notify("OnCollisionEnter2D", a, b, true);
        }

        private static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            return Host.FindAll<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        private static (int, int) Key(Collider2D a, Collider2D b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

        private static bool Ignored(Collider2D a, Collider2D b) => ignored.Contains(Key(a, b));

        /// <summary>
        /// Moves the body along one axis up to the first solid collider in its way; a blocked move
        /// zeroes that part of the velocity and records the contact.
        /// </summary>
        private static void Move(Rigidbody2D body, List<Collider2D> own, List<Collider2D> others, int axis, float distance, Dictionary<(int, int), (Collider2D, Collider2D)> contacts)
        {
            if (distance == 0f) return;
            float direction = Mathf.Sign(distance), reach = Mathf.Abs(distance), travel = reach;
            int side = 1 - axis;
            var hits = new List<(Collider2D mine, Collider2D other, float gap)>();
            foreach (Collider2D mine in own)
            {
                Box a = mine.Box;
                foreach (Collider2D other in others.Where(o => !Ignored(mine, o)))
                {
                    Box b = other.Box;
                    if (a.Min(side) >= b.Max(side) - Skin || a.Max(side) <= b.Min(side) + Skin) continue;
                    float gap = direction > 0f ? b.Min(axis) - a.Max(axis) : a.Min(axis) - b.Max(axis);
                    if (gap < -Skin || gap >= reach) continue;
                    hits.Add((mine, other, gap));
                    travel = Mathf.Min(travel, Mathf.Max(0f, gap));
                }
            }
            Vector3 position = body.transform.position;
            Vector2 velocity = body.linearVelocity;
            if (axis == 0) position.x += direction * travel;
            else position.y += direction * travel;
            body.transform.position = position;
            if (hits.Count == 0) return;
            if (axis == 0) velocity.x = 0f;
            else velocity.y = 0f;
            body.linearVelocity = velocity;
            foreach (var hit in hits.Where(h => h.gap <= travel + Skin)) contacts[Key(hit.mine, hit.other)] = (hit.mine, hit.other);
        }

        /// <summary>
        /// Pushes a body that ended up inside a solid collider out along the shallower axis.
        /// </summary>
        private static void PushOut(Rigidbody2D body, List<Collider2D> own, List<Collider2D> others)
        {
            foreach (Collider2D mine in own)
            {
                foreach (Collider2D other in others.Where(o => !Ignored(mine, o)))
                {
                    Box a = mine.Box, b = other.Box;
                    float depthX = Mathf.Min(a.maxX - b.minX, b.maxX - a.minX);
                    float depthY = Mathf.Min(a.maxY - b.minY, b.maxY - a.minY);
                    if (depthX <= Skin || depthY <= Skin) continue;
                    Vector3 position = body.transform.position;
                    if (depthX < depthY) position.x += a.minX + a.maxX < b.minX + b.maxX ? -depthX : depthX;
                    else position.y += a.minY + a.maxY < b.minY + b.maxY ? -depthY : depthY;
                    body.transform.position = position;
                }
            }
        }

        private static RaycastHit2D Cast(Vector2 origin, Vector2 half, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction * (1f / Vector2.Distance(direction, Vector2.zero));
            var best = new RaycastHit2D();
            float bestDistance = float.MaxValue;
            foreach (Collider2D c in Colliders(layerMask))
            {
                Box box = c.Box;
                float enter = 0f, exit = distance;
                bool hit = Slab(origin.x, d.x, box.minX - half.x, box.maxX + half.x, ref enter, ref exit)
                    && Slab(origin.y, d.y, box.minY - half.y, box.maxY + half.y, ref enter, ref exit);
                if (!hit || enter >= bestDistance) continue;
                bestDistance = enter;
                best = new RaycastHit2D(c, box.Closest(origin + d * enter));
            }
            return best;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float enter, ref float exit)
        {
            if (Mathf.Abs(direction) < 1e-9f) return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            enter = Mathf.Max(enter, Mathf.Min(t1, t2));
            exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            return enter <= exit;
        }

        private static void Notify(string message, Collider2D a, Collider2D b, bool collision)
        {
            Deliver(message, a, b, collision);
            Deliver(message, b, a, collision);
        }

        /// <summary>
        /// Sends the message to the collider's object and to its body's object, as Unity does.
        /// </summary>
        private static void Deliver(string message, Collider2D to, Collider2D other, bool collision)
        {
            if (!to) return;
            var targets = new List<GameObject> { to.gameObject };
            Rigidbody2D body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) targets.Add(body.gameObject);
            object argument = collision ? new Collision2D(other) : (object)other;
            foreach (MonoBehaviour behaviour in targets.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
            {
                if (Host.Receives(behaviour)) Host.Send(behaviour, message, argument);
            }
        }
    }
}
