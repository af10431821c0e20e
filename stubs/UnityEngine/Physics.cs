// Stand-in for the Unity engine's 2-D physics: bodies move by their velocity and slow by their drag;
// colliders answer point queries. Contacts are not found: the host sends OnCollisionEnter2D and
// OnTriggerEnter2D as Unity would.
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float drag;

        // An impulse on a body of mass 1, the only push the game gives.
        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += force;

        internal void Simulate(float dt)
        {
            transform.position += (Vector3)(velocity * dt);
            velocity *= 1 / (1 + dt * drag);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public abstract bool OverlapPoint(Vector2 point);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public override bool OverlapPoint(Vector2 point) => Vector2.Distance((Vector2)transform.position + offset, point) <= radius;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public override bool OverlapPoint(Vector2 point)
        {
            var d = point - ((Vector2)transform.position + offset);
            return Mathf.Abs(d.x) <= size.x / 2 && Mathf.Abs(d.y) <= size.y / 2;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }

    public class Collision2D
    {
        public Collider2D collider;
        public ContactPoint2D[] contacts;
        public Collision2D(Collider2D collider, Vector2 point)
        {
            this.collider = collider;
            contacts = new[] { new ContactPoint2D { point = point } };
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
    }

    public static class Physics2D
    {
        /// <summary>The enabled colliders of active objects under the ray's origin.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) =>
            Engine.Find<Collider2D>().Where(c => c.enabled && c.OverlapPoint(origin))
                .Select(c => new RaycastHit2D { collider = c, point = origin }).ToArray();
    }
}
