/*
 * Keeps a road sign frozen in place until a hard hit from a collider named "body" hands it to
 * physics; Reset restores the frozen setup and, when asked, the pose cached in Awake.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class RoadSign : MonoBehaviour
    {
        private Rigidbody rigidBody;
        private Quaternion origRotation;
        private Vector3    origPosition;

        private void Awake()
        {
            rigidBody = gameObject.GetComponent<Rigidbody>();
            origRotation = transform.rotation;
            origPosition = transform.position;
            Reset(false);
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Impulse divided by the fixed step gives the average force; for example, an impulse
            // of 500 over 0.02 s is 25000, above the 20000 threshold.
            Vector3 force = collision.impulse / Time.fixedDeltaTime;

            if (rigidBody != null && rigidBody.isKinematic && collision.collider.name == "body" && force.magnitude > 20000f)
            {
                rigidBody.useGravity = true;
                rigidBody.isKinematic = false;
            }
        }

        /// <summary>
        /// Awake calls this with false, so signs start kinematic and without gravity.
        /// </summary>
        public void Reset(bool reposition)
        {
            if (rigidBody)
            {
                rigidBody.mass = 10;
                rigidBody.useGravity = false;
                rigidBody.isKinematic = true;
                rigidBody.interpolation = RigidbodyInterpolation.None;
                rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }
            if (reposition)
            {
                transform.SetPositionAndRotation(origPosition, origRotation);
            }
        }
    }
}
