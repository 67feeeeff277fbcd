using System.Diagnostics;
using System.Threading;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Collisions through the damage zones wear the hit parts and dent their models;
	/// repairs restore them at a cost and time that follow the wear.</summary>
	public class DamageTests : EngineTest
	{
		/// <summary>
		/// Front right top corner of the test body's box. The hits land 0.05 ahead of it, and the
		/// saved-dent test expects this corner's vertex to move.
		/// </summary>
		static readonly Vector3 FrontCorner = new Vector3(0.9f, 1.2f, 2f);

		/// <summary>A wall hit at the body's front right top corner, as the physics reports it: the
		/// damage zone's trigger first, then the car's collision.</summary>
		static void HitWall(CarLogic car, float impulse, string tag = "Untagged")
		{
			Collider wall = new GameObject("Wall").AddComponent<BoxCollider>();
			wall.gameObject.tag = tag;
			TriggerCollider zone = car.body.GetComponentInChildren<TriggerCollider>(true);
			// The damage zone stays inactive until the car is in Player mode and a step has run.
			// An inactive zone must get no trigger, as in the physics.
			if (zone.gameObject.activeInHierarchy) zone.gameObject.SendMessage("OnTriggerEnter", wall);
			Collision collision = new Collision();
			collision.collider = wall;
			// Contact normal points back along -z into the car, as in a head-on wall hit.
			collision.contacts = new[] { new ContactPoint { point = FrontCorner + new Vector3(0f, 0f, 0.05f), normal = new Vector3(0f, 0f, -1f), thisCollider = zone.GetComponent<Collider>(), otherCollider = wall } };
			collision.impulse = new Vector3(0f, 0f, -impulse);
			collision.relativeVelocity = new Vector3(0f, 0f, -20f);
			car.gameObject.SendMessage("OnCollisionEnter", collision);
		}

		/// <summary>The player's car, driven: only the player's and racers' collisions do damage.</summary>
		static CarLogic PlayerCar()
		{
			CarLogic car = TestCar.Build();
			GM.Instance.Player.car = car;
			car.Driver = GM.Instance.Player;
			car.AiMode = AIMode.Player;
			// One step lets the Player mode take effect, which activates the damage zone.
			EngineLoop.Step(0.02f);
			return car;
		}

		[Fact]
		public void WallHitWearsAndDentsTheBodyAndRepairRestoresIt()
		{
			CarLogic car = PlayerCar();
			Stats stats = (Stats)car.Get("Stats");
			HitWall(car, 10000f);

			// An impulse of 10000 takes about 1% off the body, between 0.875% and 1.25%. The
			// frame, which was not hit, keeps 1.
			Assert.InRange(car.body.Modifier, 1f - 0.0125f, 1f - 0.00875f);
			Assert.Equal(1f, car.Get("Frame").Modifier);
			Assert.Equal(0.0025f, stats.Wear, 6);
			Stopwatch wait = Stopwatch.StartNew();
			while (!car.body.IsDamaged() && wait.ElapsedMilliseconds < 2000) Thread.Sleep(5);
			Assert.True(car.body.IsDamaged());

			// FixComponent restores the wear; Repair then restores the dented model.
			car.FixComponent(VComponent.Body);
			car.body.Repair();
			Assert.Equal(1f, car.body.Modifier);
			Assert.False(car.body.IsDamaged());
		}
	
		[Fact]
		public void CollisionDamageIsCappedAndSkippedWhenStoppedOrTheOtherSideIsNoDamage()
		{
			CarLogic car = PlayerCar();
			// An impulse of 1e6 is capped: the body loses at most 0.35, at least 0.245, and
			// Stats.Wear gets 0.07.
			HitWall(car, 1e6f);
			Assert.InRange(car.body.Modifier, 1f - 0.35f, 1f - 0.245f);
			Assert.Equal(0.07f, ((Stats)car.Get("Stats")).Wear, 6);

			// Restore the body first so that any damage from the next hits would show.
			car.FixComponent(VComponent.Body);
			HitWall(car, 1e6f, "nodamage");
			Assert.Equal(1f, car.body.Modifier);
			car.AiMode = AIMode.Stop;
			HitWall(car, 1e6f);
			Assert.Equal(1f, car.body.Modifier);
		}

		[Fact]
		public void RepairCostAndTimeFollowTheWear()
		{
			CarLogic car = TestCar.Build();
			// 30% wear: cost 2000 * 0.3 * 0.5 = 300, time 15 * 0.3 = 4.5.
			car.body.Modifier = 0.7f;
			Assert.Equal(2000f * 0.3f * 0.5f, car.body.RepairCost, 3);
			Assert.Equal(15f * 0.3f, car.body.RepairTime, 4);
			car.motor.Modifier = 0.7f;
			Assert.Equal(3000f * 0.3f * 0.6f, car.motor.RepairCost, 3);
			// At 60% wear the cost no longer scales: 2000 * 0.6 * 0.5 would be 600, yet it is
			// 1000. The time is the full 15.
			car.body.Modifier = 0.4f;
			Assert.Equal(1000f, car.body.RepairCost);
			Assert.Equal(15f, car.body.RepairTime);
			// FixComponent also takes the component's name.
			car.FixComponent("Body");
			Assert.Equal(0f, car.body.RepairCost);
			Assert.Equal(0f, car.body.RepairTime);
		}

		[Fact]
		public void SavedDentIsMadeAgainWhenTheCarLoads()
		{
			Assert.NotNull(Profile.Instance);
			CarLogic car = TestCar.Build("Dented");
			car.body.AddDamage(FrontCorner + new Vector3(0.1f, 0f, 0f), 1f);
			VFactory.Instance.Save(car);
			// Remove the car and step so that the next build starts from the save alone.
			GM.Instance.RemoveCar("Dented");
			EngineLoop.Step(0.02f);

			car = TestCar.Build("Dented");
			Vector3[] box = car.body.GetComponentInChildren<MeshFilter>().mesh.vertices;
			// Vertex 0, the far corner, is untouched; vertex 7 near the hit moved more than 0.3.
			Assert.Equal(new Vector3(-0.9f, 0f, -2f), box[0]);
			Assert.True(Vector3.Distance(FrontCorner, box[7]) > 0.3f);
			Assert.True(car.body.IsDamaged());
		}
	}
}
