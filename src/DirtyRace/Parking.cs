/*
 * Runs one parking house scene. Entering shows the interior, moves the camera, builds the parking
 * UI and subscribes to UI events, and exiting undoes those steps and hides the parked cars. For
 * each slot index the car id comes from ParkingManager, and that car is placed at the matching
 * entry of positions, while unavailable slots get a copy of the blockade. While inside, each frame
 * raycasts the mouse to outline the car under it and select it on click, and the selection drives
 * which UI buttons are active. UI events move cars between this house, the garage and the player
 * before the game mode is switched. Garage, Walking and Refresh use gameCtrl, which is stored by
 * EnterParkingHouse.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace JALVIVIK.DirtyRace
{
	[SelectionBase]
	public class Parking : MonoBehaviour
	{
		public string id;
		public GameObject interior;
		public GameObject door;
		public GameObject saleBoard;
		public Transform cameraTransform;
		public float nearClipping = 1.0f;
		public float minRideHeight = 0.22f;
		private GameObject uiObj;
		public Transform driveExitPosition;
		public Transform[] positions;
        public GameObject blockade;

		/// <summary>
		/// Setting true first runs Refresh to place the cars, then every slot car found through GM
		/// is shown or hidden and put in Parking AI mode. The backing field only changes when a car
		/// is found, so the last check still records false when no slot holds a car.
		/// </summary>
		public bool VisibleCars
		{
			get
			{
				return visibleCars;
			}
			set
			{
                if (value)
                {
                    Refresh();
                }
                for (int slot = 0; slot < positions.Length; slot++)
                {
                    string parkingPlaceId = ParkingManager.Instance.GetParkingPlaceIdForIndex(id, slot);
                    string carId = ParkingManager.Instance.GetCarForPlace(parkingPlaceId);
                    if (! string.IsNullOrEmpty(carId))
                    {
                        JALVIVIK.Vehicle.CarLogic car = GM.Instance.GetCar(carId);
                        if (car != null)
                        {
                            visibleCars = value;
                            car.gameObject.SetActive(value);
                            car.AiMode = JALVIVIK.Vehicle.AIMode.Parking;
                        }
                    }
                }
                if (visibleCars != value && ! value)
                {
                    visibleCars = false;
                }
            }
		}
        private GameObject blockades;
		private bool visibleCars = false;
    	/// <summary>
    	/// The setter copies the selection to ParkingManager and raises a UI event even when no UI
    	/// exists, then sets icon colors and button states by object name. Example: no selection,
    	/// no free space, player driving a car gives a grey Garage icon with its button disabled,
    	/// Walk greyed and disabled, Drive enabled, Fuel greyed and Tow hidden.
    	/// </summary>
    	JALVIVIK.Vehicle.CarLogic SelectedCar
		{
			get
			{
				return selectedCar;
			}
			set
			{
				selectedCar = value;
                ParkingManager.Instance.selectedCar = selectedCar;
				GM.Instance.Event(GameEventType.UI,"selectedParkingCarChanged", string.Empty);

                if (uiObj == null)
                {
                    return;
                }
                Color white = Color.white;
                // White with 0.2 alpha, used for the faded look of unavailable actions.
                Color grey = new Color(1f, 1f, 1f, 0.2f);

				bool hasCar =  (selectedCar != null);
				bool noFreeSpace = ! ParkingManager.Instance.HasFreeSpaceIn(id);
				// Reads the player field, which EnterParkingHouse or Refresh sets before the
				// selection is first assigned.
				bool noDrivenCar = player.car == null;

				UnityEngine.UI.Image[] images = uiObj.GetComponentsInChildren<UnityEngine.UI.Image>();
				foreach (UnityEngine.UI.Image image in images)
				{
					if (image.name == "Image_Garage")
					{
						if (!hasCar)
						{
							if (noFreeSpace && ! noDrivenCar)
                        	{
								image.color = grey;
							}
							else
							{
								image.color = white;
							}	
						}
						else
						{
							image.color = Color.clear;
						}
					}

					if (image.name == "Image_Tow")
					{
						if (hasCar)
						{
							image.color = white;	
						}
						else
						{
							image.color = Color.clear;
						}
					}

					if (image.name == "Image_Drive")
					{
						image.color = (hasCar ||  ! noDrivenCar) ? white : grey;
					}

					if (image.name == "Image_Fuel")
					{
						image.color = hasCar ? white : grey;
					}

					if (image.name == "Image_Walk")
					{
						if (hasCar || (noFreeSpace && ! noDrivenCar))
						{
							image.color = grey;
						}
						else
						{
							image.color = white;
						}
					}
				}
				UnityEngine.UI.Button[] buttons = uiObj.GetComponentsInChildren<UnityEngine.UI.Button>();
				foreach (UnityEngine.UI.Button button in buttons)
				{
					if (button.name == "Button_Garage")
					{
						button.interactable =  ((! hasCar && noFreeSpace && ! noDrivenCar) ? false : true);
					}
					if (button.name == "Button_Drive")
					{
						button.interactable = (hasCar ||  ! noDrivenCar) ? true : false;
					}
					if (button.name == "Button_Fuel")
					{
						button.interactable = hasCar ? true : false;
					}
					if (button.name == "Button_Walk")
					{
						if (hasCar || (noFreeSpace && ! noDrivenCar))
						{
							button.interactable = false;
						}
						else
						{
							button.interactable = true;
						}
					}
				}
			}
		}
		JALVIVIK.Vehicle.CarLogic selectedCar;

		private Driver player;
		private GameController gameCtrl;

		public Transform carPosition;

		/// <summary>
		/// Gates CheckCursor, so mouse picking only runs between EnterParkingHouse and
		/// ExitParkingHouse.
		/// </summary>
		bool inParkingHouse = false;

		/// <summary>
		/// Resets the outside look: sale board shown only when the house is not available, interior
		/// hidden, door shown.
		/// </summary>
		void OnEnable()
		{
			if (ParkingManager.Instance.GetParkingHousePrice(id) > 0.0f)
			{
			}
			if (saleBoard != null)
			{
				bool isAvailable = ParkingManager.Instance.IsParkingHouseAvailable(id);
				saleBoard.SetActive(! isAvailable);
			}
			if (interior != null)
			{
				interior.SetActive(false);
			}
			if (door != null)
			{
				door.SetActive(true);
			}
			inParkingHouse = false;
		}


		
		/// <summary>
		/// Order matters: the UI handler is subscribed before the refresh_parking event is raised
		/// so that the event can reach Refresh, and inParkingHouse is set last so that picking
		/// never starts mid-setup.
		/// </summary>
		public void EnterParkingHouse(Driver player, GameController gameCtrl)
		{
			// Paired with UnregisterMenuButtonHandler in ExitParkingHouse.
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);

			this.player = player;
			this.gameCtrl = gameCtrl;

			if (interior != null)
			{
				interior.SetActive(true);
			}
			if (door != null)
			{
				door.SetActive(false);
			}
			if (saleBoard != null)
			{
				saleBoard.SetActive(false);
			}
			
			CameraManager.Instance.SetTransform(cameraTransform.position, cameraTransform.rotation);
			CameraManager.Instance.SetNearClipping(nearClipping);

            uiObj = GM.Instance.CreateUI("ParkingUI", 200, true);

			// Must be removed again in ExitParkingHouse, or a left house would keep reacting to UI
			// events.
			GM.OnUIEvent += ProcessUIEvent;

            // Handled by ProcessUIEvent as refresh_parking, which calls Refresh to place the cars
            // and blockades.
            GM.Instance.Event(GameEventType.UI, "refresh_parking", null, 0.01f);
            PlaceClosings();
            CameraManager.Instance.SetCamera("ParkingLot");

			// Assigning null runs the setter, which sets the initial button and icon states on the
			// new UI.
			SelectedCar = null;

			// Arriving from driving parks the driven car at carPosition and stops it; arriving
			// without a car calls TransferFuel for this house instead.
			if (gameCtrl.PreviousMode == GameController.Mode.DRIVE)
			{
            	JALVIVIK.Vehicle.CarLogic driven = GM.Instance.Player.car;
            	if (driven != null)
            	{
					driven.SetPosition(carPosition.position, carPosition.rotation, 0.0f);
                	GM.Instance.Player.AI = JALVIVIK.Vehicle.AIMode.Stop;
	            }
				else
				{
					ParkingManager.Instance.TransferFuel(id);
				}
			}

			inParkingHouse = true;
		}

		/// <summary>
		/// Reverses EnterParkingHouse; setting VisibleCars to false hides every slot car that can
		/// be found.
		/// </summary>
		public void ExitParkingHouse()
		{
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);

            if (uiObj != null)
            {   
				Destroy(uiObj);
			}
			GM.OnUIEvent -= ProcessUIEvent;

			if (interior != null)
			{
				interior.SetActive(false);
			}
			if (door != null)
			{
				door.SetActive(true);
			}
			VisibleCars = false;

			inParkingHouse = false;
		}

		// --------------------------------------------------------------------
		private void Update()
		{
			CheckCursor();
		}
		
		// --------------------------------------------------------------------
		void Refresh()
		{
            // Re-reads the player from GM; the whole refresh is skipped when there is none.
            player = GM.Instance.Player;
            if (player == null)
            {
                return;
            }

			if (player.NumberOfCars == 0)
			{
				GM.Instance.Dialog(player.Name, "parking_no_car", true);
			}

			// Uses gameCtrl, so this relies on EnterParkingHouse having stored it.
			if (gameCtrl.ActiveMode == GameController.Mode.PARKING)
			{
				player.AI = JALVIVIK.Vehicle.AIMode.Stop;
			}
			for (int slot = 0; slot < positions.Length; slot++)
			{
                string parkingPlaceId = ParkingManager.Instance.GetParkingPlaceIdForIndex(id, slot);
                string carId = ParkingManager.Instance.GetCarForPlace(parkingPlaceId);

                if (! string.IsNullOrEmpty(carId))
                {
                   	// Cars are looked up in the player's own list here, whereas the VisibleCars
                   	// setter asks GM; ids that do not resolve are skipped.
                   	JALVIVIK.Vehicle.CarLogic car = player.GetCar(carId);
					if (car != null)
					{
                        car.gameObject.SetActive(true);
                        car.AiMode = JALVIVIK.Vehicle.AIMode.Parking;
						visibleCars = true;
					}
                    if (car != null)
                    {
                        // Each car goes to its slot transform, raised by minRideHeight.
                        car.SetPosition(positions[slot].position, positions[slot].rotation, minRideHeight);
                    }
				}
			}
            PlaceClosings();
		}
		

		// --------------------------------------------------------------------
		void SelectCar(JALVIVIK.Vehicle.CarLogic car)
		{
			// Setting the property updates the UI. The notepad opened here reports closing with
			// notepad_hided, which clears the selection again.
			SelectedCar = car;
            GameObject notepadGO = GM.Instance.CreateUI("NotepadCarInfo", 200, true);

            NotepadCarInfo notepadInfo = notepadGO.GetComponent<NotepadCarInfo>();
            if (notepadInfo != null)
            {
                notepadInfo.Car = SelectedCar;
            }
		}


		// --------------------------------------------------------------------
		JALVIVIK.Vehicle.CarLogic		previousCar = null;
		/// <summary>
		/// buttonDown marks a press that started on the outlined car. isDrag is set once the hit
		/// point moves more than dragLimit from buttonDownPosition. previousCar is the car
		/// currently outlined.
		/// </summary>
		bool					buttonDown = false;
		bool					isDrag = false;
		Vector3					buttonDownPosition;
	    float 					dragLimit = 0.03f;

		// --------------------------------------------------------------------
		void CheckCursor()
		{
			if (! inParkingHouse)
			{
				return;
			}
			if (player == null || player.CarList == null || player.CarList.Count == 0 || CameraManager.Instance.ActiveCamera == null)
            {
                return;
            }

		    if (!GM.Instance.IsValidClick) return;

		    // Only colliders on the Component and Outline layers are hit, within 100 units.
		    int dealerMask = 0;
		    dealerMask |= (1 << LayerMask.NameToLayer("Component"));
		    dealerMask |= (1 << LayerMask.NameToLayer("Outline"));

		    RaycastHit hit;
		    Ray ray = CameraManager.Instance.ActiveCamera.ScreenPointToRay(Input.mousePosition);
		    if (!Physics.Raycast(ray, out hit, 100, dealerMask))
		    {
		        // Pointing at nothing removes the outline and drops any pending press.
		        if (previousCar != null)
		        {
		            previousCar.UseOutline = false;
		            previousCar = null;
		            buttonDown = false;
		        }
		        return;
		    }

		    Transform node = hit.collider.transform;

		    // Example: a press hits (0,0,0) and a later frame hits (0.05,0,0); the distance of
		    // 0.05 exceeds 0.03, so it counts as a drag.
		    if (buttonDown && !isDrag)
		    {
		        float d = Vector3.Distance(buttonDownPosition, hit.point);
		        if (d > dragLimit)
		        {
		            isDrag = true;
		        }
		    }

		    // Looked up through the parents, so any child collider of a car selects that car.
		    JALVIVIK.Vehicle.CarLogic car = node.GetComponentInParent<JALVIVIK.Vehicle.CarLogic>();
		    
			// Hits that are not on a car leave the hover and press state unchanged.
			if (car == null)
			{
				return;
			}

		    // A newly hovered car is only outlined in this frame, so a click takes effect from the
		    // next frame.
		    if (car != null && previousCar == null)
		    {
		        previousCar = car;
		        previousCar.UseOutline = true;
		        buttonDown = false;
		        return;
		    }

		    if (car == previousCar)
		    {
		        // A press on the outlined car selects it at once and removes the outline.
		        if (!buttonDown && Input.GetMouseButtonDown(0))
		        {
		            if (car.UseOutline)
		            {
		                buttonDown = true;
		                buttonDownPosition = hit.point;
		                car.UseOutline = false;
                        SelectCar(car);
		            }
		        }
		        else if (Input.GetMouseButtonUp(0))
		        {
		            // A release without a drag forgets the car, so it is outlined again the next
		            // time it is hovered.
		            if (buttonDown && !isDrag)
		            {
		                car.UseOutline = false;
		                previousCar = null;
		            }
		            buttonDown = false;
		            isDrag = false;
		        }
		    }
		    else
		    {
		        if (Input.GetMouseButtonUp(0))
		        {
		            buttonDown = false;
		            isDrag = false;
		        }

		        // While a press is held, moving onto another car keeps the old hover. Otherwise
		        // the old outline is removed, and the new car is outlined next frame by the branch
		        // above.
		        if (buttonDown)
		        {
		            return;
		        }

		        previousCar.UseOutline = false;
		        previousCar = null;
		        buttonDown = false;
		    }
		}



		
		// --------------------------------------------------------------------
		void ProcessUIEvent(string eventName, string data)
		{
			// Unknown event names are ignored.
			switch (eventName)
			{
                case "garage":
                    Garage();
                    break;
                case "walk":
                    Walking();
                    break;
				case "refresh_parking":
					Refresh();
					break;
				case "drive_selected":
					Driving();
					break;
				case "notepad_hided":
					SelectedCar = null;
					break;
			}
		}


		/// <summary>
		/// Does nothing while the player is busy. When the selected car is the driven one it goes
		/// to the garage. When they differ, the selected car goes to the garage and the driven car
		/// is parked here, removed from the player and saved. Without a driven car only the
		/// selected car moves. With no selection, a driven car is parked here. Every non-busy path
		/// ends in GARAGE mode.
		/// </summary>
		void Garage()
		{
			if (! player.Busy)
			{
				if (SelectedCar != null)
				{
                    
                    if (player.car != null)
                    {
                        if (player.car == SelectedCar)
                        {
							// Selected car move to garage
                            ParkingManager.Instance.MoveCarToGarage(player.car.name);
						}
						else
						{
							// Selected car move to garage
                        	ParkingManager.Instance.MoveCarToGarage(SelectedCar.name);

							// Driven car move to parking place
                            ParkingManager.Instance.MoveCar(player.car.name, id);
							player.RemoveCar();
                            Profile.Instance.Save();
						}
                    }
                    else
                    {
                        ParkingManager.Instance.MoveCarToGarage(SelectedCar.name);
                    }
                    GM.Instance.Event(GameEventType.UI, "hide_notepad");
				}
				else if (player.car != null)
				{
					ParkingManager.Instance.MoveCar(player.car.name, id);
					player.RemoveCar();
					Profile.Instance.Save();
				}
				gameCtrl.SwitchMode(GameController.Mode.GARAGE, true);				
			}
		}

		/// <summary>
		/// A selected car other than the driven one leaves parking, the driven car is parked here,
		/// and the selected car becomes the active car. driven is then re-read, and it is placed at
		/// driveExitPosition before switching to DRIVE mode. Nothing happens when no car results.
		/// </summary>
		void Driving()
		{
			if (player != null)
			{
				JALVIVIK.Vehicle.CarLogic driven = player.car;
				if (SelectedCar != null && SelectedCar != driven)
				{
					ParkingManager.Instance.RemoveCar(selectedCar.name);

					if (driven != null)
					{
						ParkingManager.Instance.MoveCar(driven.name, id);
					}
					player.SetActiveCar(selectedCar.name, false, new Vector3(0, 0, 0), new Quaternion(), true);
					driven = player.car;
				}


				if (driven != null)
				{
					GM.Instance.Event(GameEventType.UI, "hide_notepad");
            		driven.SetPosition(driveExitPosition.position, driveExitPosition.rotation, 0.0f);

                	GM.Instance.Player.AI = JALVIVIK.Vehicle.AIMode.Player;
	                gameCtrl.SwitchMode(GameController.Mode.DRIVE, true);				
				}
			}
		}

		/// <summary>
		/// Parks any driven car here and removes it from the player, then switches to DRIVE mode.
		/// </summary>
		void Walking()
		{
			if (! player.Busy)
			{
				if (player.car != null)
				{
					ParkingManager.Instance.MoveCar(player.car.name, id);
					player.RemoveCar();
					Profile.Instance.Save();
				}
				gameCtrl.SwitchMode(GameController.Mode.DRIVE, true);				
			}
		}

        
        /// <summary>
        /// Skipped without a blockade prefab. The Blockades container is created once under this
        /// object, then emptied and refilled with one copy per unavailable slot.
        /// </summary>
        void PlaceClosings()
        {
            if (blockade == null)
            {
                return;
            }

            if (blockades == null)
            {
                blockades = new GameObject("Blockades");
                blockades.transform.SetParent(gameObject.transform, false);
            }
            ClearBlockades();

            for (int slot = 0; slot < positions.Length; slot++)
            {
                string parkingPlaceId = ParkingManager.Instance.GetParkingPlaceIdForIndex(id, slot);
                bool isAvailable = ParkingManager.Instance.GetPlaceIsAvailable(parkingPlaceId);

                if (! isAvailable)
                {
                    BlockPosition(slot);
                }
            }
        }
        
        void ClearBlockades()
        {
            // Unity's Destroy takes effect at the end of the frame, so old fences still exist
            // while the new ones are added.
            foreach(Transform child in blockades.transform)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// The copy is parented without keeping its world transform, then moved onto the slot's
        /// world pose. It is activated in case the prefab itself is inactive.
        /// </summary>
        void BlockPosition(int pos)
        {
            GameObject fence = (GameObject)Instantiate(blockade);
            fence.transform.SetParent(blockades.transform, false);

            fence.transform.position = positions[pos].position;
            fence.transform.rotation = positions[pos].rotation;

            fence.SetActive(true);
        }


		/// <summary>
		/// The menu button drives when there is a car to drive, selected or driven, and walks out
		/// otherwise.
		/// </summary>
		void OnMenuButtonDown()
		{
			if (SelectedCar != null || (player != null && player.car != null))
			{
				Driving();
			}
			else
			{
				Walking();
			}
		}
	}
}
