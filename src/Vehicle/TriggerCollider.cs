/*
 * Reports contacts on a trigger zone to the enclosing CarLogic and plays a collision sound.
 * Entering a non-trigger collider calls AddCollision with this zone's subsystem, component and
 * modifier and arms the sound. Update plays the sound once CollisionVelocity is positive.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class TriggerCollider : MonoBehaviour
    {
        public float modifier;
        public VComponent component;
        public SubSystem subsystem;

        public AudioSource collisionSFX;
        private AudioClip sfx;

        private CarLogic car;
        private bool sfxTrigger;

        private void Start()
        {
            //// Find car component in parent
            car = VFactory.FindComponentUp("CarLogic", transform, false) as CarLogic;

            // Setup SFX
            if (collisionSFX != null)
            {
                // The clip is cached for PlayOneShot, and the source is set to full 3D with linear
                // falloff to 80 units.
                sfx = collisionSFX.clip;
                collisionSFX.spatialBlend = 1;
                collisionSFX.maxDistance = 80;
                collisionSFX.rolloffMode = AudioRolloffMode.Linear;
            }
        }

        private void Update()
        {
            // The flag is cleared after one play, so each trigger entry gives at most one sound.
            // While CollisionVelocity stays at zero, the flag waits.
            if (sfxTrigger && car.CollisionVelocity > 0)
            {
                sfxTrigger = false;

                // Example: velocity 10 gives 0.5, so pitch is 1.5 at half volume; velocities of 20
                // and above clamp to 1, giving pitch 2.
                var pitch = Mathf.Clamp(car.CollisionVelocity * 0.05f, 0.01f, 1f);
                collisionSFX.pitch = 1.0f + pitch;
                collisionSFX.PlayOneShot(sfx, VComp.SFXVolume * pitch * collisionSFX.volume);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Retries the lookup in case Start did not find the car.
            if (car == null)
            {
                //// Find car component in parent
                car = VFactory.FindComponentUp("CarLogic", transform, false) as CarLogic;
            }

            // Contacts with other trigger colliders are ignored.
            if (car != null && !other.isTrigger)
            {
                car.AddCollision(subsystem, component, modifier);

                if (sfx != null)
                {
                    sfxTrigger = true;
                }
            }
        }
    } 
}
