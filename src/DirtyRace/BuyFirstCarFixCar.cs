/*
 * Runs the state in which the player repairs the first car. It turns garage UI and car events into
 * semaphore values on the mission, then calls CheckProgress to mark newspaper ads and decide
 * completion. The garage is locked on entry and unlocked only the first time the mission info is
 * closed. Tire work is checked indirectly: install, remove and air events raise delayed
 * tires_changed or tire_pressure_changed events, which then inspect all four wheels.
 */
using System;
using UnityEngine;
using JALVIVIK.Vehicle;
using TaskState = JALVIVIK.DirtyRace.Mission.TaskState;

namespace JALVIVIK.DirtyRace
{
	public class BuyFirstCarFixCar : MissionState
	{
		/// <summary>
		/// These flags are set when an ad for requiredParts[0] or requiredParts[1], new or used, is
		/// bought. They steer ad marking and hints but play no part in completion, and they live
		/// only in this state object.
		/// </summary>
		private bool hasTire = false;
		private bool hasAntiroll = false;
		/// <summary>
		/// This guard makes the missioninfo_close branch unlock the garage and show its dialog once
		/// per state instance.
		/// </summary>
		private bool missionInfoClosed = false;

		public BuyFirstCarFixCar( Mission mission, int id )
			: base( mission, id )
		{ }

		public override bool OnEnter( GameController.Mode newMode )
		{
			mission.DisableGarageButtons();
			mission.FlashButton( "Button_Mission" );
			mission.Dialog( "buyfirstcar_checkmission" );

			return true;
		}

		public override void OnEvent( GameEventType type, string eventName, string data )
		{
			switch( type )
			{
				case GameEventType.GAME:
				{
					switch( eventName )
					{
						case "ChangeGameMode":
						{
							if( data == "GARAGE" )
							{
								// Move car back to garage
								if( player.car == null && mission.missionCar != null )
								{
									ParkingManager.Instance.MoveCarToGarage( mission.missionCar );
									player.SetActiveCar( mission.missionCar );
								}

								mission.LoadCarState( player.car );
							}
							else if( data != "PARKING" && GM.Instance.gameController.PreviousMode == GameController.Mode.GARAGE )
							{
								mission.SaveCarState( player.car );
							}
							break;
						}
					}
					break;
				}
				case GameEventType.UI:
				{
					switch( eventName )
					{
						case "Show":
						{
							if( data == "Newspaper" )
							{
								mission.Dialog( "tutorial_newspaper" );
							}
							break;
						}
						case "newspaper_randomize":
						{
							// Progress is rechecked through a delayed recheck_progress event
							// rather than directly, so CheckProgress re-marks the ads after the
							// newspaper has been randomized.
							GM.Instance.Event( GameEventType.UI, "recheck_progress", "", 0.2f );
							break;
						}
						case "recheck_progress":
						{
							CheckProgress();
							break;
						}
						case "newspaper_ad_bought":
						{
							// Used parts are accepted by replacing every "new" in the required
							// name with "used" and comparing that as well.
							if( data == mission.requiredParts[0] || data == mission.requiredParts[0].Replace( "new", "used" ) )
								hasTire = true;
							else if( data == mission.requiredParts[1] || data == mission.requiredParts[1].Replace( "new", "used" ) )
								hasAntiroll = true;
							break;
						}
						// The mission info is closed to enable building controls
						case "missioninfo_close":
						{
							if( !missionInfoClosed )
							{
								missionInfoClosed = true;
								mission.EnableGarageButtons();
								mission.SetButton( "button_enable", "MainIcon_Newspaper" );
								mission.SetButton( "button_enable", "MainIcon_Repair" );
								mission.Dialog( "buyfirstcar_doyourtasks" );
							}
							break;
						}
						case "install_component":
						{
							try
							{
								// data carries the part id; a non-numeric value makes int.Parse
								// throw, and the empty catch turns that, or a failing cast, into
								// ignoring the event.
								VComp part = VFactory.Instance.GetPart( int.Parse( data ) );

								if( part != null )
								{
									switch( part.Id )
									{
										// Tires are not judged here; the delayed tires_changed car
										// event makes UpdateTires inspect all four mounts.
										case VComponent.Tire:
											GM.Instance.Event( GameEventType.CAR, "tires_changed", string.Empty, 0.1f );
											break;

										case VComponent.AntiRollBar:
											AntiRollBar antiroll = (AntiRollBar)part;
											// Only a front bar with antiRollValue 2 completes the
											// task; any other value or a rear bar leaves the
											// semaphore unchanged.
											if( antiroll.antiRollValue == 2 && antiroll.isFront )
											{
												mission.SetSemaphoreValue( "antirollchanged", TaskState.DONE );
												CheckProgress();
											}
											break;
									}
								}
							}
							catch( Exception )
							{
							}
							break;
						}
						case "remove_component":
						{
							try
							{
								VComp part = VFactory.Instance.GetPart( int.Parse( data ) );

								if( part != null )
								{
									switch( part.Id )
									{
										case VComponent.Tire:
											GM.Instance.Event( GameEventType.CAR, "tires_changed", string.Empty, 0.1f );
											break;
										case VComponent.AntiRollBar:
											AntiRollBar antiroll = (AntiRollBar)part;
											if( antiroll.isFront )
											{
												// Removing a front bar undoes the task: DONE becomes
												// FAILED, and any other state becomes UNFINISHED.
												mission.SetSemaphoreValue( "antirollchanged", (mission.GetSemaphoreValue( "antirollchanged" ) == TaskState.DONE) ? TaskState.FAILED : TaskState.UNFINISHED );
											}
											break;
									}
								}
							}
							catch( Exception )
							{
							}
							break;
						}
						case "ComponentChanged":
						{
							// The engine and carburetor tasks are set DONE on a change of that
							// component and are never reverted in this state.
							if( data == "Motor" )
							{
								mission.SetSemaphoreValue( "enginefix", TaskState.DONE );
								CheckProgress();
							}
							else if( data == "Carburetor" )
							{
								mission.SetSemaphoreValue( "carbfix", TaskState.DONE );
								CheckProgress();
							}
							break;
						}
					}
					break;
				}
				case GameEventType.CAR:
				{
					switch( eventName )
					{
						case "add_air_car":
						case "remove_air_car":
						{
							// Both air events funnel into one delayed tire_pressure_changed event,
							// so pressure is rechecked in one place.
							GM.Instance.Event( GameEventType.CAR, "tire_pressure_changed", string.Empty, 0.1f );
							break;
						}
						case "ignition_timing_car":
						{
							// The timing must be exactly 1.0, and any other value turns DONE into
							// FAILED while leaving UNFINISHED alone; non-numeric data makes
							// float.Parse throw, with no catch here.
							float spark = float.Parse( data );
							if( spark == 1.0f )
							{
								mission.SetSemaphoreValue( "ignitionfix", TaskState.DONE );
								CheckProgress();
							}
							else if( mission.GetSemaphoreValue( "ignitionfix" ) == TaskState.DONE )
							{
								mission.SetSemaphoreValue( "ignitionfix", TaskState.FAILED );
							}
							break;
						}

						case "tires_changed":
						{
							UpdateTires();
							break;
						}
						case "tire_pressure_changed":
						{
							UpdateTires( true );
							break;
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// With pressure true, all four tires must be offroad and between 2.2 and 2.8 inclusive for
		/// tirepressurefix; otherwise offroad tires on every mount are enough for tirechanged.
		/// Either task that falls out of spec after being DONE becomes FAILED.
		/// </summary>
		private void UpdateTires( bool pressure = false )
		{
			if( pressure )
			{
				if( CheckTires( true, 2.2f, 2.8f ) )
					mission.SetSemaphoreValue( "tirepressurefix", TaskState.DONE );
				else if( mission.GetSemaphoreValue( "tirepressurefix" ) == TaskState.DONE )
				{
					mission.SetSemaphoreValue( "tirepressurefix", TaskState.FAILED );
				}
				CheckProgress();
			}
			else
			{
				if( CheckTires() )
					mission.SetSemaphoreValue( "tirechanged", TaskState.DONE );
				else if( mission.GetSemaphoreValue( "tirechanged" ) == TaskState.DONE )
					mission.SetSemaphoreValue( "tirechanged", TaskState.FAILED );
			}
			CheckProgress();
		}

		/// <summary>
		/// Ads are hinted in the order of the work: the tire ad once engine and carburetor are
		/// done, then the anti-roll ad once tires are also changed. A part already bought is marked
		/// with false instead.
		/// </summary>
		private void CheckProgress()
		{
			bool engineDone = mission.GetSemaphoreValue( "enginefix" ) == TaskState.DONE;
			bool tiresChanged = mission.GetSemaphoreValue( "tirechanged" ) == TaskState.DONE;
			bool pressureDone = mission.GetSemaphoreValue( "tirepressurefix" ) == TaskState.DONE;
			bool antirollDone = mission.GetSemaphoreValue( "antirollchanged" ) == TaskState.DONE;
			bool spark = mission.GetSemaphoreValue( "ignitionfix" ) == TaskState.DONE;
			bool carb = mission.GetSemaphoreValue( "carbfix" ) == TaskState.DONE;

			if( hasTire )
				mission.MarkNewspaperAd( mission.requiredParts[0], false );
			else if( engineDone && carb )
				mission.MarkNewspaperAd( mission.requiredParts[0] );

			if( hasAntiroll )
				mission.MarkNewspaperAd( mission.requiredParts[1], false );
			else if( engineDone && carb && tiresChanged )
				mission.MarkNewspaperAd( mission.requiredParts[1] );

			// All done?
			if( engineDone && pressureDone && antirollDone && spark && carb )
			{
				// Completion checks engine, carburetor, pressure, anti-roll and ignition but not
				// tirechanged; a passing pressure check already needs offroad tires on all four
				// mounts.
				GM.Instance.HideWindow( "NotepadIteminfo" );
				isComplete = true;
			}
		}

		private bool CheckTires( bool pressurecheck = false, float minLimit = 0, float maxLimit = 0 )
		{
			// The four mounts cover every wheel position, and a missing tire on any of them fails
			// the check.
			string[] tires = { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };
			foreach( string key in tires )
			{
				Tire t = (Tire)player.car.Get( "Tire", key );
				// For example, a tire at 2.9 fails the pressure check, while one at 2.2 passes
				// because the limits are inclusive.
				if( t == null || t.Type != Tire.TireType.offroad || (pressurecheck && (t.AirPressure < minLimit || t.AirPressure > maxLimit)) )
				{
					return false;
				}
			}

			return true;
		}


		public override void Help()
		{
			// Hints follow the order of the work and show only the first step not yet done; when
			// every step is done, no dialog is shown.
			if( mission.GetSemaphoreValue( "enginefix" ) != TaskState.DONE )
				mission.Dialog( "buyfirstcar_hint_engine" );
			else if( mission.GetSemaphoreValue( "carbfix" ) != TaskState.DONE )
				mission.Dialog( "buyfirstcar_hint_carb" );
			else if( !hasTire )
				mission.Dialog( "buyfirstcar_hint_buytire" );
			else if( mission.GetSemaphoreValue( "tirechanged" ) != TaskState.DONE )
				mission.Dialog( "buyfirstcar_hint_mounttire" );
			else if( !hasAntiroll )
				mission.Dialog( "buyfirstcar_hint_buyantiroll" );
			else if( mission.GetSemaphoreValue( "antirollchanged" ) != TaskState.DONE )
				mission.Dialog( "buyfirstcar_hint_mountantiroll" );
			else if( mission.GetSemaphoreValue( "tirepressurefix" ) != TaskState.DONE )
				mission.Dialog( "buyfirstcar_hint_tirepressure" );
			else if( mission.GetSemaphoreValue( "ignitionfix" ) != TaskState.DONE )
				mission.Dialog( "buyfirstcar_hint_ignitionfix" );
		}

		public override bool HasHelp()
		{
			return true;
		}
	}
}
