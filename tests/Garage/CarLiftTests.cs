/*
 * Builds a car lift in the test world and drives it only through GM events. Each test checks the
 * animator's "Up" flag, the lift's two audio sources and the event names that World records. The
 * lift goes up, reports its position and goes down again, and it refuses a switch while moving.
 * The other tests cover a lift built without its sounds and the garage's raise and lower calls.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.GarageJobs
{
	/// <summary>The car lift and the garage's lift buttons.</summary>
	public class CarLiftTests : WorldTest
	{
		readonly GameObject liftObject;
		readonly CarLift lift;
		readonly Animator animator;

		public CarLiftTests()
		{
			// The object stays inactive while its animator and audio sources are attached and
			// assigned, so the lift's scripts first wake with all of them in place.
			liftObject = new GameObject("CarLift");
			liftObject.SetActive(false);
			liftObject.transform.SetParent(world.root.transform);
			animator = liftObject.AddComponent<Animator>();
			lift = liftObject.AddComponent<CarLift>();
			lift.carliftSFX = liftObject.AddComponent<AudioSource>();
			lift.carliftLockSFX = liftObject.AddComponent<AudioSource>();
			liftObject.SetActive(true);
			// One step lets the lift start, and clearing the events drops what setup raised, so
			// the asserts see only this test's events.
			EngineLoop.Step(0.02f);
			world.events.Clear();
		}

		[Fact]
		public void SwitchMovesTheLiftThroughItsStatesAndRaisesItsEvents()
		{
			GM.Instance.Event(GameEventType.UI, "carlift_switch");
			Assert.True(animator.GetBool("Up"));
			Assert.True(lift.carliftSFX.isPlaying);
			// With no data, World records the name, a space and an empty string, so the entry is
			// "carlift_moving_up ".
			Assert.Contains("carlift_moving_up ", world.events);

			// Moving: a switch is refused with a warning, up and down are ignored.
			string warning = null;
			GM.GameEvent onError = (name, data) => warning = name;
			GM.OnErrorEvent += onError;
			GM.Instance.Event(GameEventType.UI, "carlift_switch");
			GM.Instance.Event(GameEventType.UI, "carlift_down");
			GM.OnErrorEvent -= onError;
			Assert.Equal("carlift_warning_moving", warning);
			Assert.True(animator.GetBool("Up"));

			// This position report marks the end of the movement: it stops the moving sound and
			// starts the lock sound.
			GM.Instance.Event(GameEventType.UI, "carlift_position_changed", "up");
			Assert.Contains("carlift_position_up ", world.events);
			Assert.False(lift.carliftSFX.isPlaying);
			Assert.True(lift.carliftLockSFX.isPlaying);

			// The lift is already up, so "carlift_up" starts nothing and raises no moving-down
			// event.
			GM.Instance.Event(GameEventType.UI, "carlift_up");
			Assert.DoesNotContain("carlift_moving_down ", world.events);
			GM.Instance.Event(GameEventType.UI, "carlift_down");
			Assert.False(animator.GetBool("Up"));
			Assert.Contains("carlift_moving_down ", world.events);
			GM.Instance.Event(GameEventType.UI, "carlift_position_changed", "down");
			Assert.Contains("carlift_position_down ", world.events);

			GM.Instance.Event(GameEventType.UI, "carlift_up");
			Assert.True(animator.GetBool("Up"));
		}

		[Fact]
		public void ALiftWithoutItsSoundsReportsAnInitError()
		{
			string error = null;
			GM.GameEvent onError = (name, data) => error = name + " " + data;
			GM.OnErrorEvent += onError;
			// The finally removes the handler even if the step throws.
			try
			{
				GameObject bare = new GameObject("BareLift");
				bare.AddComponent<Animator>();
				bare.AddComponent<CarLift>();
				EngineLoop.Step(0.02f);
			}
			finally
			{
				GM.OnErrorEvent -= onError;
			}
			Assert.Equal("error_lift_init no_animator", error);
		}

		[Fact]
		public void TheGaragesLiftButtonsReachTheLift()
		{
			CarLogic car = world.CarInGarage();
			world.garage.RaiseCarLift();
			Assert.True(animator.GetBool("Up"));
			// The car is in Editing mode only once the lift has reported that it is up.
			GM.Instance.Event(GameEventType.UI, "carlift_position_changed", "up");
			Assert.Equal(CarLogic.MechanicMode.Editing, car.EditMode);

			world.garage.LowerCarLift();
			Assert.False(animator.GetBool("Up"));
			Assert.Equal(CarLogic.MechanicMode.Normal, car.EditMode);
		}
	}
}
