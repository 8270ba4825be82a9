// Stand-in for Unity's UnityEngine.CharacterController: an upright capsule that SimpleMove slides along the ground plane (no gravity, no contacts); it sends trigger enter and exit messages.
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 velocity { get; private set; }

        // The triggers the capsule stood in at the last physics step.
        private readonly List<Collider> _inside = new List<Collider>();

        /// <summary>Moves by speed (y ignored) for this frame; true as the character stands on the ground.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            Vector3 move = new Vector3(speed.x, 0f, speed.z);
            transform.position += move * Time.deltaTime;
            velocity = move;
            return true;
        }

        /// <summary>
        /// Each physics step, as Unity does for a character controller, sends OnTriggerEnter / OnTriggerExit to a
        /// trigger the capsule came into or left and to the controller's object (the other collider as argument).
        /// </summary>
        internal override void NativeFixedUpdate()
        {
            List<Collider> now = Physics.Triggers().FindAll(t => t != this && _Overlaps(t));
            foreach (Collider left in _inside.FindAll(t => !now.Contains(t)))
            {
                _inside.Remove(left);
                if (left == null || left._destroyed || !left._live) continue;
                left.gameObject.SendMessage("OnTriggerExit", this, SendMessageOptions.DontRequireReceiver);
                gameObject.SendMessage("OnTriggerExit", left, SendMessageOptions.DontRequireReceiver);
            }
            foreach (Collider entered in now.FindAll(t => !_inside.Contains(t)))
            {
                _inside.Add(entered);
                entered.gameObject.SendMessage("OnTriggerEnter", this, SendMessageOptions.DontRequireReceiver);
                gameObject.SendMessage("OnTriggerEnter", entered, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>The shapes touch: alternate nearest points between them (both convex) meet.</summary>
        private bool _Overlaps(Collider other)
        {
            Vector3 p = other.bounds.center, q = p;
            for (int i = 0; i < 8; i++)
            {
                q = Closest(p);
                p = other.Closest(q);
            }
            return (p - q).magnitude <= 1e-3f;
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Shapes.Capsule(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
            return Shapes.ClosestOnCapsule(p, a, b, r);
        }
        internal override Bounds WorldBounds()
        {
            Shapes.Capsule(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
            return Shapes.CapsuleBounds(a, b, r);
        }
        internal override bool Cast(Vector3 origin, Vector3 dir, float inflate, out float t, out Vector3 normal)
        {
            Shapes.Capsule(transform, center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
            return Shapes.RayCapsule(origin, dir, a, b, r + inflate, out t, out normal);
        }
    }
}
