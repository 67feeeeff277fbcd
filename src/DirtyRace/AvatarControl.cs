/*
 * Maps Rewired player input onto a LocoAvatar's speed and direction, but only for avatars whose
 * aiType is PLAYER. The constructor calls ResetAnimator, which binds a LocoAnimator; ProcessInput
 * does nothing until one has been bound. SetProfile swaps which action names ProcessInput reads
 * each frame.
 */
using UnityEngine;
using Rewired;
using JALVIVIK.Avatar;
using JALVIVIK.Avatar.Animation;

namespace JALVIVIK.DirtyRace {
	/// <summary>
	/// Control toolkit character avatar movement and animation
	/// </summary>
	public class AvatarControl: IControl {

		Player input;
		LocoAvatar avatar;
		LocoAnimator locoAnimator;

		string turnLeftAction = "TurnLeft";
		string turnRightAction = "TurnRight";
		string walkForwardAction = "WalkForward";
		string walkBackAction = "WalkBack";
		string runAction = "Run";
		string controlProfile = "walk";

		public AvatarControl (Player playerInput, LocoAvatar playerAvatar) {
			input = playerInput;
			avatar = playerAvatar;
			ResetAnimator ();
		}

		public void ResetAnimator () {
			if (avatar == null)
				return;
			avatar.isProcessInput = false;
			avatar.SpeedFactor = 1f;
			LocoAnimator[] locoAnimators = avatar.gameObject.GetComponents<LocoAnimator>();
			// Every enabled LocoAnimator is configured in turn, so if several are enabled the last
			// one in component order is kept; if none is enabled, locoAnimator is left unchanged.
			foreach (var a in locoAnimators) {
				if (a.enabled) {
					locoAnimator = a;
					locoAnimator.BindAnimator(a.animator);
					locoAnimator.smoothData = true;
					locoAnimator.speedSensitivity = 0.1f;
					locoAnimator.directionSensitivity = 0.1f;
					locoAnimator.strafeSensitivity = 0.05f;
					locoAnimator.directionDump = 0.01f;	
				}
			}
		}

		public void SetProfile (string name) {
			controlProfile = name;
			if (controlProfile == "steering") {
				turnLeftAction = "Steering";
				walkForwardAction = "Accelerate";
				walkBackAction = "Brake";
				runAction = "GearUP";
			} else {
				turnLeftAction = "TurnLeft";
				turnRightAction = "TurnRight";
				walkForwardAction = "WalkForward";
				walkBackAction = "WalkBack";
				runAction = "Run";
			}
		}

		public void ProcessInput () {
			if (input == null)
				return;
			if (avatar == null)
				return;
            if (avatar.gameObject.activeSelf == false)
                return;
			if (avatar.aiType != CPAvatar.AIType.PLAYER)
				return;
			if (locoAnimator == null)
				return;

			float walkBack = input.GetAxis (walkBackAction);
			float walkForward = input.GetAxis (walkForwardAction);
			float run = input.GetAxis (runAction);
			// Holding run adds 1 to any nonzero forward value: forward 0.5 becomes 1.5, and
			// forward -0.5 becomes 0.5.
			if (run > 0 && walkForward != 0) {
				walkForward++;
			}
			// Any nonzero back value replaces forward and is negated, so back 0.7 gives speed -0.7
			// even while forward and run are held.
			walkForward = walkBack == 0 ? walkForward : -walkBack;
			avatar.Speed = walkForward;
			if (controlProfile == "steering") {
				avatar.Direction = input.GetAxis (turnLeftAction);
			} else {
				avatar.Direction = input.GetAxis (turnRightAction) - input.GetAxis (turnLeftAction);
			}
		}
	}
}
