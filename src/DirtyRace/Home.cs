/*
 * Controls the player's home. Enter parks or picks up the car, sets the home camera, builds the
 * home UI and subscribes to UI and menu events. Exit places the car at the exit point and
 * unsubscribes, so each Enter must be paired with an Exit. Sleeping is a state machine driven by
 * Update: a 0.8 s camera move to the bed view, a timed run of the game clock to a wake-up time,
 * then a 0.8 s move back. startTime and endTime are shared by every phase and reset by SetState.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class Home : MonoBehaviour
	{
		/// <summary>
		/// This is the parking place id of the home, and its first slot is looked up as id + "_0".
		/// </summary>
		public string id;
		public Transform exitPosition;
		public Transform cameraSleepPosition;
		public GameObject[] lights;

		private GameObject uiObj;
		private GameObject uiSleep;

		/// <summary>
		/// IDLE waits for UI input, and Update moves each of the other three states on once
		/// Time.time passes endTime.
		/// </summary>
		private enum State { IDLE, PREPARE_SLEEPING, SLEEPING, FINISH_SLEEPING }
		private State state;

		/// <summary>
		/// The home camera pose captured in Enter is both the start and the end of the sleep camera
		/// moves.
		/// </summary>
		private Vector3 cameraPosition;
		private Quaternion cameraRotation;

		private float startTime;
		private float endTime;

		/// <summary>
		/// These are the Profile.time values at the start and end of sleep, interpolated while
		/// SLEEPING.
		/// </summary>
		private float startClock;
		private float endClock;

		private GameController gameCtrl;
		private Driver player;

		public void Enter( Driver player, GameController gameCtrl )
		{
			this.gameCtrl = gameCtrl;
			this.player = player;

			GM.OnUIEvent += ProcessUIEvent;
			GM.Instance.RegisterMenuButtonHandler( OnMenuButtonDown );

			// Restore car to it's previous state and switch on the player
			CarLogic car = player.car;
			// A car the player arrives in is set to parking AI and moved into this home; on foot,
			// a car already parked in the first slot becomes the active car.
			if( car != null )
			{
				car.GetAI().Mode = JALVIVIK.Vehicle.AIMode.Parking;
				ParkingManager.Instance.MoveCar( car.name, id );
			}
			else
			{
				string carName = ParkingManager.Instance.GetCarForPlace( id + "_0" );
				if( !String.IsNullOrEmpty( carName ) )
				{
					player.SetActiveCar( carName );
				}
			}

			CameraManager.Instance.SetCamera( "Home", false );
			cameraPosition = CameraManager.Instance.ActiveCamera.transform.position;
			cameraRotation = CameraManager.Instance.ActiveCamera.transform.rotation;

			uiObj = GM.Instance.CreateUI( "HomeUI" );

			// Make sure the UI reflects the true state
			Image[] images = uiObj.GetComponentsInChildren<Image>();
			foreach( var image in images )
			{
				if( image.name == "Image_Walk" )
				{
					// The walk and drive icons follow whether there is an active car after the
					// lookup above.
					image.enabled = player.car == null;
				}
				else if( image.name == "Image_Drive" )
				{
					image.enabled = player.car != null;
				}
			}

			state = State.IDLE;
		}

		public void Exit()
		{

			if( player != null )
			{
				CarLogic car = player.car;
				if( car != null )
				{
					ParkingManager.Instance.RemoveCar( car.name );
					// The car is taken out of parking, placed at exitPosition and put under player
					// control.
					car.SetPosition( exitPosition.position, exitPosition.rotation );
					player.AI = JALVIVIK.Vehicle.AIMode.Player;
				}
			}

			if( uiObj != null )
				Destroy( uiObj );

			GM.OnUIEvent -= ProcessUIEvent;
			GM.Instance.UnregisterMenuButtonHandler( OnMenuButtonDown );
		}

		public void Update()
		{
			if( state == State.PREPARE_SLEEPING )
			{
				// Camera transition
				float delta = Mathf.SmoothStep( 0, 1, (Time.time - startTime) / (endTime - startTime) );
				Vector3 pos = Vector3.Lerp( cameraPosition, cameraSleepPosition.position, delta );
				Quaternion rot = Quaternion.Slerp( cameraRotation, cameraSleepPosition.rotation, delta );
				CameraManager.Instance.SetTransform( pos, rot );

				if( Time.time > endTime )
					SetState( State.SLEEPING );
			}
			else if( state == State.SLEEPING )
			{
				// The clock advances linearly, and Mathf.Lerp clamps at 1, so it stops at
				// endClock.
				float delta = (Time.time - startTime) / (endTime - startTime);
				Profile.time = Mathf.Lerp( startClock, endClock, delta );

				if( Time.time > endTime )
					SetState( State.FINISH_SLEEPING );
			}
			else if( state == State.FINISH_SLEEPING )
			{
				// Camera transition
				float delta = Mathf.SmoothStep( 0, 1, (Time.time - startTime) / (endTime - startTime) );
				Vector3 pos = Vector3.Lerp( cameraSleepPosition.position, cameraPosition, delta );
				Quaternion rot = Quaternion.Slerp( cameraSleepPosition.rotation, cameraRotation, delta );
				CameraManager.Instance.SetTransform( pos, rot );

				if( Time.time > endTime )
					SetState( State.IDLE );
			}
		}

		private void SetState( State newState )
		{
			state = newState;

			switch( state )
			{
				case State.IDLE:
					if( uiObj != null )
						uiObj.SetActive( true );
					if( uiSleep != null )
						Destroy( uiSleep );

					break;

				case State.PREPARE_SLEEPING:
					if( uiObj != null )
						uiObj.SetActive( false );

					startTime = Time.time;
					endTime = startTime + 0.8f;

					uiSleep = GM.Instance.CreateUI( "ProgressSleep" );

					break;

				case State.SLEEPING:
					foreach( GameObject light in lights )
						light.SetActive( false );

					startClock = Profile.time;

					// One game day is 3600 clock units, which makes an hour 150.
					double dayLength = 3600;
					double hourLength = dayLength / 24;

					// Wake up time depends on when the player went to bed
					float clock = GM.Instance.Clock;
					// Clock in [3,8) rounds startClock up to a multiple of 3600 and adds 900;
					// [8,9) rounds down and adds 900; [9,15) rounds down and adds 1800; any other
					// clock rounds up to the multiple.
					if( clock >= 3 && clock < 8 )
						endClock = (float)( Math.Ceiling( startClock / dayLength ) * dayLength + 6 * hourLength );
					else if( clock >= 8 && clock < 9 )
						endClock = (float)( Math.Floor( startClock / dayLength ) * dayLength + 6 * hourLength );
					else if( clock >= 9 && clock < 15 )
						endClock = (float)( Math.Floor( startClock / dayLength ) * dayLength + 12 * hourLength );
					else
						endClock = (float)( Math.Ceiling( startClock / dayLength ) * dayLength );

					// Apply scaling from game time to real time
					float sleepTime = (float)(( endClock - startClock ) / dayLength * 24.0 );
					// For example, startClock 6600 at clock 20 gives endClock 7200: 600 units is 4
					// game hours, which halved is 2 s of real time.
					sleepTime *= 0.5f;

					startTime = Time.time;
					endTime = startTime + sleepTime;

					// This event is paired with TOD_DisableRealTimeMode, which is sent when
					// FINISH_SLEEPING begins.
					GM.Instance.Event( GameEventType.UI, "TOD_EnableRealTimeMode", string.Empty );

					break;

				case State.FINISH_SLEEPING:
					foreach( GameObject light in lights )
						light.SetActive( true );

					startTime = Time.time;
					endTime = startTime + 0.8f;

					GM.Instance.Event( GameEventType.UI, "TOD_DisableRealTimeMode", string.Empty );

					break;
			}
		}

		public void ProcessUIEvent( string eventName, string data )
		{
			switch( eventName )
			{
				case "sleep":
					// A sleep request starts the sequence at PREPARE_SLEEPING, which hides the
					// home UI until SetState returns to IDLE.
					SetState( State.PREPARE_SLEEPING );
					break;

				case "leave_home":
					gameCtrl.SwitchMode( GameController.Mode.DRIVE );
					break;
			}
		}


		private void OnMenuButtonDown()
		{
			GM.Instance.ShowWindow( "MainMenu" );
		}
	}
}
