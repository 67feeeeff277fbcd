/*
 * Drives a car lift through a small state machine. UI events ask the lift to go up, go down or
 * switch. SetState then sets the Animator's "Up" bool, starts a looping motor sound and marks the
 * lift as moving. A later "carlift_position_changed" UI event with "up" or "down" settles the
 * resting state and stops the loop. Awake must run before OnEnable, which reads the animator.
 * Start then applies per-source volume scaling, which game "SFXVolume" events keep up to date.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class CarLift : MonoBehaviour
    {
        /// <summary>
        /// DOWN and UP are resting positions; the MOVING values last from a successful request
        /// until the position-changed event, and NONE is what GetAnimationState returns for a
        /// missing animator or an unknown clip.
        /// </summary>
        public enum LiftState
        {
            NONE,
            DOWN,
            MOVING_UP,
            UP,
            MOVING_DOWN
        }

        public AudioSource carliftSFX;
        public AudioSource carliftLockSFX;

        /// <summary>
        /// Per-source multipliers applied on top of the global SFX volume in Start and on SFXVolume
        /// events; for example, a global 0.8 and 0.5 here give 0.4.
        /// </summary>
        public float carliftSFXOwnVolume = 0.5f;
        public float carliftLockSFXOwnVolume = 0.5f;

        private Animator animator;
        /// <summary>
        /// Snapshot of animator layer 0 taken in OnEnable, which GetAnimationState compares against
        /// clip names.
        /// </summary>
        private AnimatorStateInfo stateInfo;
        /// <summary>
        /// Lift position as tracked by this script: OnEnable resets it to DOWN, SetState moves it
        /// to a MOVING value, and the position-changed event sets UP or DOWN.
        /// </summary>
        private LiftState state;

        /// <summary>
        /// Unity awake method
        /// </summary>
        private void Awake()
        {
            // Get animator
            animator = gameObject.GetComponent<Animator>();
            // Without an Animator, Awake leaves the sound sources unconfigured; Start sets them up
            // on its own.
            if (animator == null)
            {
                return;
            }

            // This is the unscaled global SFX level; Start later multiplies in the per-source
            // factors.
            float audioSfxVolume = AudioManager.Instance.SFXVolume;

            // setting sounds
            if (carliftSFX != null)
            {
                // The motor sound loops for as long as the lift moves, while the lock sound plays
                // once on arrival at the top.
                carliftSFX.loop = true;
                carliftSFX.volume = audioSfxVolume;
            }

            if (carliftLockSFX != null)
            {
                carliftLockSFX.loop = false;
                carliftLockSFX.volume = audioSfxVolume;
            }
        }

        /// <summary>
        /// Unity enable method
        /// </summary>
        private void OnEnable()
        {
            // Ui events
            GM.OnUIEvent += new GM.GameEvent(ProcessUIEvent);
            // Both handlers are subscribed here and removed in OnDisable, so a disabled lift
            // ignores lift requests and volume changes.
            GM.OnGameEvent += new GM.GameEvent(ProcessGameEvent);

            // Get default state
            stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            // Every enable resets the lift to its down position, in both the Animator parameter
            // and the state field, whatever it was when disabled.
            animator.SetBool("Up", false);
            state = LiftState.DOWN;
        }

        /// <summary>
        /// Unity disable method
        /// </summary>
        private void OnDisable()
        {
            // Ui events
            GM.OnUIEvent -= new GM.GameEvent(ProcessUIEvent);
            // Removing a newly built delegate works because delegates compare equal by target and
            // method.
            GM.OnGameEvent -= new GM.GameEvent(ProcessGameEvent);
        }

        /// <summary>
        /// Unity start method
        /// </summary>
        private void Start()
        {
            // Start runs after Awake and OnEnable, so these values replace the unscaled volumes
            // Awake set.
            float audioSfxVolume = AudioManager.Instance.SFXVolume;

            // setting sounds
            if (carliftSFX != null)
            {
                carliftSFX.loop = true;
                carliftSFX.volume = audioSfxVolume * carliftSFXOwnVolume;
            }
            else
            {

                // sound finding error
                GM.Error("error_lift_init", "no_animator");
                // Returning here skips the lock-sound setup and the animator lookup below.
                return;
            }

            if (carliftLockSFX != null)
            {
                // A lock sound already playing at startup is stopped before it is reconfigured.
                if (carliftLockSFX.isPlaying)
                {
                    carliftLockSFX.Stop();
                }
                carliftLockSFX.loop = false;
                carliftLockSFX.volume = audioSfxVolume * carliftLockSFXOwnVolume;
            }
            else
            {

                // sound finding error
                GM.Error("error_lift_init", "no_animator");
                return;

            }

            //get the Animator, should be here if we got the sounds
            animator = gameObject.GetComponent<Animator>();

            // A missing animator is reported here; after that, SetState returns false for any
            // actual move.
            if (animator == null)
            {
                GM.Error("error_lift_init", "no_animator");
                return;
            }
        }

        /// <summary>
        /// Process a UI event
        /// </summary>
        /// <param name="eventName">Event name</param>
        /// <param name="data">Event data</param>
        private void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "carlift_switch":
                    {
                        if (state != LiftState.UP || state != LiftState.DOWN)
                        {
                            // Switch returns false while the lift is moving or in NONE, and that
                            // is reported as a moving warning.
                            if (!Switch())
                            {
                                // Moving
                                GM.Error("carlift_warning_moving", string.Empty);
                            }
                        }
                    }
                    break;

                case "carlift_up":
                    {
                        // Up is tried only from DOWN, so requests made while up or moving are
                        // dropped without a warning.
                        if (state == LiftState.DOWN && !Up())
                        {
                            // Moving
                            GM.Error("carlift_warning_moving", string.Empty);
                        }
                    }
                    break;

                case "carlift_down":
                    {
                        // Mirrors carlift_up: Down is tried only from UP.
                        if (state == LiftState.UP && !Down())
                        {
                            // Moving
                            GM.Error("carlift_warning_moving", string.Empty);
                        }
                    }
                    break;

                // This event ends a move: it fixes the resting state and stops the motor loop, and
                // only arrival at the top also plays the lock sound.
                case "carlift_position_changed":
                    {
                        // movement complete, report status and analytics
                        if (data == "up")
                        {
                            state = LiftState.UP;
                            PlaySound(carliftSFX, false);
                            PlaySound(carliftLockSFX, true);

                            // analytics
                            GM.Instance.Event(GameEventType.UI, "carlift_position_up", string.Empty, 0f);
                        }
                        else if (data == "down")
                        {
                            state = LiftState.DOWN;
                            PlaySound(carliftSFX, false);

                            // analytics
                            GM.Instance.Event(GameEventType.UI, "carlift_position_down", string.Empty, 0f);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Process a game event
        /// </summary>
        /// <param name="eventName">Event name</param>
        /// <param name="data">Event data</param>
        private void ProcessGameEvent(string eventName, string data)
        {
            // data carries the new global volume as text. float.Parse throws on non-numeric text
            // and follows the current culture's decimal separator. For example, "0.6" with an own
            // volume of 0.5 gives 0.3.
            if (eventName == "SFXVolume")
            {
                // adjust sound levels dynamically
                if (carliftSFX != null)
                    carliftSFX.volume = carliftSFXOwnVolume * float.Parse(data);


                if (carliftLockSFX != null)
                    carliftLockSFX.volume = carliftLockSFXOwnVolume * float.Parse(data);
            }
        }

        /// <summary>
        /// Get the current animation state
        /// </summary>
        /// <returns>Current animation state</returns>
        private LiftState GetAnimationState()
        {
            // Maps the layer-0 snapshot to a LiftState by clip name; a missing animator or any
            // unlisted name yields NONE.
            if (animator == null)
            {
                return LiftState.NONE;
            }

            if (stateInfo.IsName("CarLifter_Down"))
            {
                return LiftState.DOWN;
            }
            else if (stateInfo.IsName("CarLifter_Up"))
            {
                return LiftState.UP;
            }
            else if (stateInfo.IsName("CarLifter_MovingUp"))
            {
                return LiftState.MOVING_UP;
            }
            else if (stateInfo.IsName("CarLifter_MovingDown"))
            {
                return LiftState.MOVING_DOWN;
            }

            return LiftState.NONE;
        }

        /// <summary>
        /// Set the new state
        /// </summary>
        /// <param name="newState">High state</param>
        /// <returns>Flag indicating the state was set</returns>
        private bool SetState(LiftState newState)
        {
            // Asking for the current state counts as success without touching the animator or
            // sounds, so Up() while already up returns true.
            if (state == newState)
            {
                return true;
            }

            // Past that check, a missing animator blocks every change.
            if (animator == null)
            {
                return false;
            }

            // Flag
            bool changed = false;

            // Only DOWN to MOVING_UP and UP to MOVING_DOWN transitions exist; any other pairing,
            // including asking for a MOVING state directly, leaves changed false. Example: state
            // DOWN and newState UP sets MOVING_UP, raises the Up bool, starts the motor loop and
            // returns true.
            switch (newState)
            {
                case LiftState.DOWN:
                    if (state == LiftState.UP)
                    {
                        // The resting target is not stored here; the position-changed event sets
                        // it on arrival.
                        state = LiftState.MOVING_DOWN;
                        animator.SetBool("Up", false);
                        PlaySound(carliftSFX, true);
                        changed = true;

                        // analytics
                        GM.Instance.Event(GameEventType.UI, "carlift_moving_down", string.Empty, 0f);
                    }
                    break;

                case LiftState.UP:
                    if (state == LiftState.DOWN)
                    {
                        state = LiftState.MOVING_UP;
                        animator.SetBool("Up", true);
                        PlaySound(carliftSFX, true);
                        changed = true;

                        // analytics
                        GM.Instance.Event(GameEventType.UI, "carlift_moving_up", string.Empty, 0f);
                    }
                    break;

                case LiftState.MOVING_UP:
                case LiftState.MOVING_DOWN:
                    changed = false;
                    break;
            }

            return changed;
        }

        /// <summary>
        /// Move lift up
        /// </summary>
        public bool Up()
        {
            // True when already up or when a move up starts; false from MOVING or NONE states.
            return SetState(LiftState.UP);
        }

        /// <summary>
        /// Move lift down
        /// </summary>
        public bool Down()
        {
            return SetState(LiftState.DOWN);
        }

        /// <summary>
        /// Switch lift position
        /// </summary>
        public bool Switch()
        {
            // Toggles only between resting positions; while moving or in NONE it returns false
            // without calling SetState.
            if (state == LiftState.UP)
            {
                return SetState(LiftState.DOWN);
            }
            else if (state == LiftState.DOWN)
            {
                return SetState(LiftState.UP);
            }

            return false;
        }

        /// <summary>
        /// Play a sound
        /// </summary>
        /// <param name="source">Sound source</param>
        /// <param name="flag">Start or stop the sound</param>
        private void PlaySound(AudioSource source, bool flag)
        {
            // A null source is ignored, so calls for missing sounds have no effect.
            if (source != null)
            {
                if (flag)
                {
                    source.Play();
                }
                else
                {
                    source.Stop();
                }
            }
        }
    }
}
