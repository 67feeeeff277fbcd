/*
 * Base component for a game mode that GameController turns on and off. StartGame records the
 * player, subscribes to GM events, runs InitGame once per instance and marks the mode active;
 * ExitGame unsubscribes and clears the active flag. ProcessGameEvent turns named GM events into
 * GameController.SwitchMode calls or small actions on the parking mode and the player's car.
 * Several switches are ignored while RaceManager reports a race in progress.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
	public class Game : MonoBehaviour
	{
		[HideInInspector] public GameController gameCtrl;
		[HideInInspector] public PlayerController playerCtrl;			
		public Transform carPosition;	                                // initial car position
		[HideInInspector] public Driver player;

		private bool inited;
		private bool active;

		static Dictionary<string, int> bp;

//-----------------
		public bool Inited
		{
			get {return inited;}
		}

		public bool Active
		{
			get {return active;}
		}

		/// <summary>
		/// Overrides run their setup here; StartGame calls this only while inited is false, so it
		/// runs on the first start and not on restarts.
		/// </summary>
		public virtual bool InitGame () 
		{
			inited = true;
			return inited;
		}

		/// <summary>
		/// Subscribes to GM events before init so mode switches are handled from the first frame;
		/// ExitGame, or the mode's destruction with its scene, unsubscribes.
		/// </summary>
		public virtual void StartGame () 
		{
			player = GM.Instance.Player;

			GM.OnGameEvent += ProcessGameEvent;

			if (!inited)
				InitGame ();

			active = true;
		}

		public virtual void ExitGame () 
		{
			GM.OnGameEvent -= ProcessGameEvent;

			active = false;
		}

		/// <summary>
		/// Removing a handler that is not subscribed has no effect, so this does nothing extra
		/// after ExitGame has already unsubscribed.
		/// </summary>
		void OnDestroy ()
		{
			GM.OnGameEvent -= ProcessGameEvent;
		}

		/// <summary>
		/// Garage, Parking, ShopMode and HomeMode are ignored while racing; Race and Drive switch
		/// at any time, and unknown names fall through without effect.
		/// </summary>
		public virtual void ProcessGameEvent (string eventName, string data) 
		{
				switch (eventName)
				{
						case "Garage":
							if (!RaceManager.Instance.IsRacing)
								gameCtrl.SwitchMode (GameController.Mode.GARAGE);
							break;
						case "Race":
							// The track name is stored on GM before the switch; the RACE branch of
							// SwitchMode itself loads raceMode.currentTrackID.
							GM.Instance.travelToTrack = data;
							gameCtrl.SwitchMode (GameController.Mode.RACE);
							break;
						case "Drive":
							gameCtrl.SwitchMode (GameController.Mode.DRIVE);
							break;
						case "Parking":
							if (!RaceManager.Instance.IsRacing)
								gameCtrl.SwitchMode (GameController.Mode.PARKING, false);
							break;
						case "ShopMode":
							if (!RaceManager.Instance.IsRacing)
								gameCtrl.SwitchMode (GameController.Mode.SHOP, false, data);
							break;
						case "HomeMode":
							if (!RaceManager.Instance.IsRacing)
								gameCtrl.SwitchMode (GameController.Mode.HOME, false, data);
							break;
						case "LoadTrack":
							if (!RaceManager.Instance.LoadTrack(data))
								GM.Instance.Message("message.cannot_load_track");
							break;
						case "visible_parking_cars":
							if (data == "show")
								gameCtrl.parkingMode.VisibleCars = true;
							else 
							if (data == "hide")
								gameCtrl.parkingMode.VisibleCars = false;
							break;
						case "STOPME":
							// Only a car moving faster than 20 in its own speed units has its
							// forces removed.
							if (player.car != null && player.car.speed > 20) {
								player.car.RemoveForces ();
							}

							break;
				}
		}
	}
}
