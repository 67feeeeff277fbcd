using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.World
{
	/// <summary>CameraManager picks a scene's camera set, the drive cameras follow the car's
	/// camera mounts, and the cameras cycle.</summary>
	public class CameraTests : EngineTest
	{
		readonly CameraManager cm = CameraManager.Instance;
		CarLogic car;

		public CameraTests()
		{
			Profile.Instance.CreateProfile(1);
			car = TestCar.Build("CameraCar");
			Scene.AddCameraMounts(car, "Chase", "Cockpit");
			cm.SceneCameraSets = Scene.AddCams("Race:Chase,Hood-,Cockpit", "Garage:Orbit");
		}

		static GameObject Cam(string set, string name)
		{
			return GameObject.Find("Set_" + set).transform.Find(name).gameObject;
		}

		[Fact]
		public void DriveCamerasFollowTheCarFromItsMountsAndCycle()
		{
			car.transform.position = new Vector3(10, 0, 20);
			Assert.True(cm.Init("Race", CameraManager.CMMode.Drive, car));
			Assert.Equal("Race", cm.CameraSet);
			Assert.Equal("Chase", cm.ActiveCamera.name);
			Assert.True(Cam("Race", "Chase").activeSelf);
			Assert.False(Cam("Race", "Cockpit").activeSelf);
			Assert.Equal(new Vector3(10, 2, 14), cm.ActiveCamera.transform.position);

			// The car drives on; the camera stays 6 m behind it, looking at it.
			car.transform.position = new Vector3(10, 0, 70);
			EngineLoop.Step(1f / 60);
			Vector3 cam = cm.ActiveCamera.transform.position;
			Assert.Equal(10f, cam.x, 3);
			Assert.Equal(64f, cam.z, 3);
			Assert.True(Vector3.Dot(cm.ActiveCamera.transform.forward, Vector3.forward) > 0.9f);

			// The camera button skips the camera that is not cycled to, and wraps around.
			cm.NextCamButtonPressed();
			Assert.Equal("Cockpit", cm.ActiveCamera.name);
			Assert.False(Cam("Race", "Chase").activeSelf);
			Assert.Equal("Cockpit", Profile.driveCamera);
			cm.NextCamButtonPressed();
			Assert.Equal("Chase", cm.ActiveCamera.name);

			// The garage set replaces the race set.
			Assert.True(cm.Init("Garage", CameraManager.CMMode.Normal, car));
			Assert.Equal("Orbit", cm.ActiveCamera.name);
			Assert.False(Cam("Race", "Chase").activeSelf);

			// Back to the race set: its first camera follows the car again.
			Assert.True(cm.Init("Race", CameraManager.CMMode.Drive, car));
			Assert.Equal(("Chase", new Vector3(10, 2, 64)), (cm.ActiveCamera.name, cm.ActiveCamera.transform.position));
		}

		/// <summary>A car without camera mounts is refused: the drive camera goes on following the old car.</summary>
		[Fact]
		public void ACarWithoutCameraMountsLeavesTheCamerasOnTheOldCar()
		{
			car.transform.position = new Vector3(10, 0, 20);
			Assert.True(cm.Init("Race", CameraManager.CMMode.Drive, car));
			cm.ChangeCar(TestCar.Build("NoMounts"));
			Assert.Same(car, cm.Car);
			car.transform.position = new Vector3(10, 0, 70);
			EngineLoop.Step(1f / 60);
			Assert.Equal(64f, cm.ActiveCamera.transform.position.z, 3);
		}

		[Fact]
		public void DriveCamerasNeedACarAndLookWhereTheDriverLooks()
		{
			cm.ChangeCar(null);
			Assert.False(cm.Init("Race", CameraManager.CMMode.Drive));
			Assert.True(cm.Init("Race", CameraManager.CMMode.Drive, car));

			// Looking back moves the camera to the mount's Backward marker.
			cm.SetCameraDirection("Backward");
			Assert.Equal(new Vector3(0, 2, 6), cm.ActiveCamera.transform.position);
			Assert.Equal(180f, cm.ActiveCamera.transform.eulerAngles.y, 3);

			// Only the button cycles drive cameras, not an automatic advance.
			cm.NextCamera(false);
			Assert.Equal("Chase", cm.ActiveCamera.name);
		}
	}
}
