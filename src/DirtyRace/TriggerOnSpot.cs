/*
 * Raises a GM event when a collider named collideWith enters, stays in or leaves this trigger,
 * depending on mode. A force flag fires for any such collider. Otherwise it fires only for the
 * player's car, optionally below 0.5 speed, or for the player's avatar collider, optionally while
 * idle. The sent latch allows one event until an exit, a re-entry check or a re-enable clears it.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace {
	public class TriggerOnSpot : MonoBehaviour {
		public string collideWith = "body";
		public GameEventType eventType = GameEventType.UI;
		public Mode mode;
		public string command, data;
		public bool requiredCar;
		[UnityEngine.Serialization.FormerlySerializedAs("requiredCarStop")]
		public bool requiredStop;
		public bool force;
		public bool debugOn;

		/// <summary>
		/// Latch that blocks repeat events until it is cleared.
		/// </summary>
		private bool sent;

		private void OnEnable() {
			sent = false;
		}

		void OnTriggerEnter(Collider other) {
			if (mode != Mode.OnEnter) {
				// In OnStay and OnExit modes, a matching entry clears the latch when requiredCar
				// is set.
				if (requiredCar && other.name == collideWith)
					sent = false;
			}
			if (mode == Mode.OnEnter)
				Trigger(other);
		}

		void OnTriggerStay(Collider other) {
			if (mode == Mode.OnStay) {
				Trigger(other);
			}
		}

		void OnTriggerExit(Collider other) {
			if (mode == Mode.OnExit) {
				// In the other modes, leaving clears the latch so the next visit can fire again.
				Trigger(other);
			} else if (other.name == collideWith) {
				sent = false;
			}
		}

		void Trigger(Collider other) {
			if (sent || other.name != collideWith)
				return;

			if (force) {
				sent = true;
				GM.Instance.Event(eventType, command, data);
				return;
			}

			var car = other.GetComponentInParent<Vehicle.CarLogic>();
			if (car != null) {
				if (car.Driver != null && car.Driver.isPlayer) {
					// With requiredStop, the car must be slower than 0.5; otherwise any speed
					// fires.
					if (!requiredStop || car.speed < 0.5f) {
						sent = true;
						GM.Instance.Event(eventType, command, data);
					}
				}
			} else if (other.gameObject == GM.Instance.Player.AvatarCollider) {
				var avatar = GM.Instance.Player.Avatar;
				if (avatar != null) {
					if ((avatar.Idle && requiredStop) || !requiredStop) {
						sent = true;
						GM.Instance.Event(eventType, command, data);
					}
				}
			}
		}

		public enum Mode {
			OnEnter = 0,
			OnStay = 1,
			OnExit = 2,
		}
	}
}
