/*
 * Runs the tutorial step where the player swaps the engine, fits a matching exhaust manifold and
 * midpipe, and replaces both filters, answering UI and car events with dialogs and flashing
 * buttons. Progress is kept in two places: the has/installed flags, which event handlers set as
 * parts are bought and fitted, and the mission's named semaphores engineswap, enginedone,
 * exhaustdone and filtersdone. CheckStatus rebuilds the flags from the car's root slots and the
 * inventory and updates the newspaper ad marks. It also sets isComplete once the filters, the
 * exhaust and a sound V6 are in place with the lift down. In the garage, OnEnter calls RefreshUI,
 * which runs CheckStatus and then Help to show the next hint.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Asentaa moottorin autoon ja ostaa tarvittavat osat
	/// </summary>
	public class TutorialEngine : MissionState
	{
		public TutorialEngine(Mission mission, int id) : base(mission, id)
		{
		}

		/// <summary>
		/// One-shot guards. Each is true on entry and is cleared the first time its event is
		/// handled, so the matching prompt plays only once per entry.
		/// </summary>
		bool firstStoreClose;
		bool firstRemove;
		bool firstExhaustRemove;

		/// <summary>
		/// Ownership flags: a part counts whether it is on the car or in the inventory. Purchase
		/// events set them and CheckStatus recomputes them, and HasEverything needs all five.
		/// </summary>
		bool hasMotor;
		bool hasManifold;
		bool hasExhaust;
		bool hasAir;
		bool hasOil;

		/// <summary>
		/// True while a correct manifold or midpipe is fitted on the car. The install handler needs
		/// both before it sets exhaustdone.
		/// </summary>
		bool installedManifold;
		bool installedExhaust;

		/// <summary>
		/// True while a filter in good condition is fitted. When both are true, IsFiltersDone
		/// reports done.
		/// </summary>
		bool installedAirFilter;
		bool installedOilFilter;

		bool liftUp; //onko auto nostettu ylös

		/// <summary>
		/// These gate Help's hints. motorRemoved lets the hints move past replacing the engine, and
		/// exhaustRemoved lets them move past removing the exhaust.
		/// </summary>
		bool motorRemoved;
		bool exhaustRemoved;

		/// <summary>
		/// Clears the progress flags and re-arms the one-shot guards. Only garage mode is accepted,
		/// and there RefreshUI replaces the cleared flags with the real state read from the car and
		/// inventory.
		/// </summary>
		public override bool OnEnter(GameController.Mode mode)
		{
			motorRemoved = false;

			installedAirFilter = false;
			installedOilFilter = false;

			installedManifold = false;
			installedExhaust = false;
			
			hasMotor = false;
			hasManifold = false;
			hasExhaust = false;
			hasOil = false;
			hasAir = false;

			firstRemove = true;
			firstExhaustRemove = true;
			firstStoreClose = true;
			isComplete = false;

			// The lift is assumed to start up; the lift's position events keep it current.
			liftUp = true;

			if (mode == GameController.Mode.GARAGE)
			{
				RefreshUI();
				return true;
			}

			return false;
		}

		public override void OnEvent(GameEventType type, string eventName, string data)
		{
			if (type == GameEventType.UI)
			{
				switch (eventName)
				{
					case "Show":
						if (data == "Newspaper")
						{
							mission.Dialog("tutorial_newspaper", true);
						}
						break;

					case "newspaper_randomize":
						// Queues a recheck_progress event after a 0.2 delay. The case below
						// handles it with CheckStatus, so ownership is re-read once the randomized
						// ads have settled.
						GM.Instance.Event(GameEventType.UI, "recheck_progress", string.Empty, 0.2f);
						break;

					case "recheck_progress":
						CheckStatus();
						break;

					case "store_close":
						// The first store close points the player at the newspaper to buy the
						// engine; later closes do nothing.
						if (firstStoreClose)
						{
							mission.DisableGarageButtons();

							mission.FlashButton("ServiceIconNewspaper", 1f);	
							mission.Dialog("tutorial_buy_engine", true);

							firstStoreClose = false;
						}
						break;

					case "newspaper_ad_bought":
						// data names the ad that was bought. Ads not listed here leave the state
						// unchanged.
						switch (data)
						{
							case "newspaper_walea.Motor_SV6_Walea_complete":
								mission.DisableGarageButtons();
								
								mission.Dialog("tutorial_install_engine", true);

								hasMotor = true;
								break;

							case "newspaper_walea.Exhaust_Walea_V_single":
								hasExhaust = true;

								//katsoo onko motorin vaihto valmis
								if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
								{
									if (hasManifold)
									{
										mission.DisableGarageButtons();

										if (!installedManifold)
										{
											mission.Dialog("tutorial_install_manifold", true);
										}
										else
										{
											mission.Dialog("tutorial_install_exhaust", true);
										}								
									}
									else
									{
										mission.Dialog("tutorial_buy_manifold", true);
									}
								}
								break;

							// Used and new manifolds are handled the same way.
							case "newspaper_walea.ExhaustManifold_V6_Walea_used":
							case "newspaper_walea.ExhaustManifold_V6_Walea_new":
								hasManifold = true;

								//katsoo onko motorin vaihto valmis
								if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
								{
									if (hasExhaust)
									{
										mission.DisableGarageButtons();

										mission.Dialog("tutorial_install_manifold", true);
									}
									else
									{
										mission.Dialog("tutorial_buy_exhaust_midpipe", true);
									}
								}
								break;

							case "newspaper_walea.Airfilter_Walea_new":
								mission.DisableGarageButtons();

								hasAir = true;

								// The newspaper keeps flashing while any of the five required
								// parts is still unowned.
								if (!HasEverything())
								{
									mission.FlashButton("ServiceIconNewspaper", 1f);
								}
								break;

							case "newspaper_walea.OilFilter_Walea_new":
								mission.DisableGarageButtons();

								hasOil = true;

								if (!HasEverything())
								{
									mission.FlashButton("ServiceIconNewspaper", 1f);
								}
								break;
						}
						break;

					case "install_component":
						try
						{
							// data is the part id as a decimal string, and comp.Id picks the
							// handling by component kind. A parse failure or any other exception
							// thrown inside is caught below, which ends handling of this event
							// with no prompt.
							VComp comp = VFactory.Instance.GetPart(int.Parse(data));
							if (comp != null)
							{
								switch (comp.Id)
								{
									case VComponent.Motor:
										Motor motor = (Motor)comp;
										// Any V6 motor counts as the swap whatever its condition.
										// enginedone comes later, from the ComponentChanged event
										// or from CheckStatus.
										if (motor.distribution == Motor.Distributions.V6)
										{
											mission.SetSemaphoreValue("engineswap", Mission.TaskState.DONE);

											mission.DisableGarageButtons();
											GM.Instance.Dialog("Charlie", "tutorial_engine_installed", true);
										}
										else
										{
											mission.DisableGarageButtons();											
											GM.Instance.Dialog("Charlie", "tutorial_engine_wrong", true);
										}

										//Tässä olisi sopiva kohta pyytää vaihtamaan suodattimet
										if (hasOil)
										{
											mission.Dialog("tutorial_filter_install_oil", true);
										}
										else if(hasAir)
										{
											mission.Dialog("tutorial_filter_install_air", true);
										}
										
										break;

									case VComponent.ExhaustManifold:
										ExhaustManifold manifold = (ExhaustManifold)comp;

										//jos motorinvaihto ei ole valmis, ei pakosarjalla ole väliä
										if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
										{
											if (manifold.Brand == Brand.Walea && manifold.distribution == Motor.Distributions.V6)
											{
												installedManifold = true;

												if (hasExhaust)
												{
													mission.DisableGarageButtons();

													if (installedExhaust)
													{
														// With both exhaust halves fitted, the exhaust step
														// is done and the player is sent to buy filters.
														mission.SetSemaphoreValue("exhaustdone", Mission.TaskState.DONE);

														mission.FlashButton("ServiceIconNewspaper", 1f);
														GM.Instance.Dialog("Charlie", "tutorial_filters", true);
													}
													else
													{
														GM.Instance.Dialog("Charlie", "tutorial_install_exhaust", true);
													}													
												}
												else
												{
													mission.FlashButton("ServiceIconNewspaper", 1f);

													GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust_midpipe", true);
												}
											}
											else
											{
												mission.DisableGarageButtons();
												GM.Instance.Dialog("Charlie", "tutorial_manifold_wrong", true);												
											}
										}
										break;

									case VComponent.ExhaustMidpipe:
										ExhaustMidpipe midpipe = (ExhaustMidpipe)comp;

										//jos motorinvaihto ei ole valmis, ei pakoväliputkella ole väliä
										if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
										{
											// The midpipe must be the required brand, made for V
											// engines, a single pipe and without a side-skirt tip.
											// Any other midpipe gets the wrong-part dialog.
											if (midpipe.Brand == Brand.Walea && midpipe.forV && !midpipe.twin && !midpipe.sideSkirtTip)
											{
												//pakoväliputki oikean mallinen V-moottorille

												installedExhaust = true;

												if (hasManifold)
												{
													mission.DisableGarageButtons();

													if (installedManifold)
													{
														mission.SetSemaphoreValue("exhaustdone", Mission.TaskState.DONE);

														mission.FlashButton("ServiceIconNewspaper", 1f);
														GM.Instance.Dialog("Charlie", "tutorial_filters", true);
													}
													else
													{
														GM.Instance.Dialog("Charlie", "tutorial_install_manifold", true);
													}
												}
												else
												{
													mission.FlashButton("ServiceIconNewspaper", 1f);
													
													GM.Instance.Dialog("Charlie", "tutorial_buy_manifold", true);
												}												
											}
											else
											{
												GM.Instance.Dialog("Charlie", "tutorial_exhaust_wrong", true);
											}
										}
										break;

									case VComponent.AirFilter:
										AirFilter airfilter = (AirFilter)comp;
										if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE && airfilter != null)
										{
											mission.DisableGarageButtons();

											// Only a Modifier of exactly 1 counts here.
											// CheckStatus is looser and accepts a fitted filter
											// above 0.98.
											if (airfilter.Modifier == 1f)
											{												
												installedAirFilter = true;

												GM.Instance.Dialog("Charlie", "tutorial_filter_air_installed", true);
											}
											else
											{
												GM.Instance.Dialog("Charlie", "tutorial_filter_air_wrong", true);
											}

											// Prompts for the other filter while it is not fitted
											// yet; the oil branch below mirrors this.
											if (!installedOilFilter)
											{
												mission.Dialog("tutorial_filter_install_oil", true);
											}

											if (!HasEverything())
											{
												mission.FlashButton("ServiceIconNewspaper", 1f);
											}
										}												
										break;

									case VComponent.OilFilter:
										OilFilter oilfilter = (OilFilter)comp;
										if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE && oilfilter != null)
										{
											mission.DisableGarageButtons();

											if (oilfilter.Modifier == 1f)
											{												
												installedOilFilter = true;

												GM.Instance.Dialog("Charlie", "tutorial_filter_oil_installed", true);
											}
											else
											{
												GM.Instance.Dialog("Charlie", "tutorial_filter_oil_wrong", true);												
											}

											if (!installedAirFilter)
											{
												mission.Dialog("tutorial_filter_install_air", true);
											}

											if (!HasEverything())
											{
												mission.FlashButton("ServiceIconNewspaper", 1f);
											}
										}
										break;
								}

								// Runs after every resolved part. IsFiltersDone also sets
								// filtersdone, so with the engine done the lift is flashed;
								// otherwise the player is told the engine is unfinished.
								if (IsFiltersDone())
								{
									mission.DisableGarageButtons();

									if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
									{
										mission.SetSemaphoreValue("filtersdone", Mission.TaskState.DONE);

										mission.FlashButton("ServiceIconLift", 1f);
										mission.Dialog("tutorial_engine_done", true);
									}
									else
									{
										mission.Dialog("tutorial_engine_notdone", true);
									}
									
								}
							}														
						}
						catch(System.Exception)
						{
						}
						break;

					case "ComponentChanged":
						mission.DisableGarageButtons();

						if (data == "Motor")
						{
							// Any motor change sets enginedone regardless of the motor's type or
							// condition. Semaphores in this class are only ever set to DONE, never
							// cleared.
							mission.SetSemaphoreValue("enginedone", Mission.TaskState.DONE);
							mission.DisableGarageButtons();
							
							if (exhaustRemoved)
							{
								mission.DisableGarageButtons();

								// The buy prompt names the missing pieces: both, the manifold only
								// or the midpipe only. With both owned, the prompt is to install
								// the manifold.
								if (!hasManifold && !hasExhaust)
								{
									GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust", true);
									mission.FlashButton("ServiceIconNewspaper", 1f);
								}
								else if (!hasManifold)
								{
									GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust_manifold", true);
									mission.FlashButton("ServiceIconNewspaper", 1f);
								}
								else if (!hasExhaust)
								{
									GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust_midpipe", true);
									mission.FlashButton("ServiceIconNewspaper", 1f);
								}
								else
								{
									GM.Instance.Dialog("Charlie", "tutorial_install_manifold", true);
								}
							}
							else
							{
								GM.Instance.Dialog("Charlie", "tutorial_remove_exhaust", true);
							}
						}
						break;

					case "carlift_position_up":
						liftUp = true;
						break;

					case "carlift_position_down":
						mission.DisableGarageButtons();

						liftUp = false;
						// Lowering the lift ends this step only once the required work is done.
						CheckStatus();
						break;
				}
			}
			else if (type == GameEventType.CAR)
			{
				switch (eventName)
				{
					case "remove_part":
						// data names the removed part type. Only the first motor removal and the
						// first midpipe removal produce prompts.
						if (firstRemove && data == "Motor")
						{
							firstRemove = false;
							motorRemoved = true;

							mission.DisableGarageButtons();

							mission.FlashButton("ServiceIconStorage", 1f);
							GM.Instance.Dialog("Charlie", "tutorial_engine_removed", true);
						}
						else if (firstExhaustRemove && data == "ExhaustMidpipe")
						{
							firstExhaustRemove = false;
							exhaustRemoved = true;

							// Buying advice waits for enginedone. Before that, only exhaustRemoved
							// is recorded.
							if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
							{
								mission.DisableGarageButtons();

								if (!hasManifold && !hasExhaust)
								{
									GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust", true);
									mission.FlashButton("ServiceIconNewspaper", 1f);
								}
								else if (!hasManifold)
								{
									GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust_manifold", true);
									mission.FlashButton("ServiceIconNewspaper", 1f);
								}
								else if (!hasExhaust)
								{
									GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust_midpipe", true);
									mission.FlashButton("ServiceIconNewspaper", 1f);
								}
								else
								{
									GM.Instance.Dialog("Charlie", "tutorial_install_manifold", true);
								}
							}
						}						

						// Called for its side effect of setting filtersdone when both filters are
						// fitted.
						if (IsFiltersDone())
						{
							mission.DisableGarageButtons();
						}
						break;
				}
			}
		}

		/// <summary>
		/// Recomputes every progress flag from the car's root slots and the inventory, sets
		/// semaphores as conditions are met and updates the newspaper ad marks. Returns without
		/// changing anything when the player has no car.
		/// </summary>
		void CheckStatus()
		{
			// Always true; compared against the midpipe's forV below.
			bool isTrue = true;

			if (player.car == null)
			{
				return;
			}

			// Condition threshold for a motor or a fitted filter: Modifier must exceed 0.98, so
			// 0.99 passes and 0.98 fails.
			var epsilon = 0.98f;

			//tarkistaa onko auto-attribuutin root rakenteessa mikä tahansa motori
			JALVIVIK.Vehicle.Motor carMotor = (JALVIVIK.Vehicle.Motor)player.car.Get("Motor", "Root");
			bool carHasV6 = false;

			if (carMotor != null && carMotor.distribution == JALVIVIK.Vehicle.Motor.Distributions.V6)
			{
				carHasV6 = true;
				mission.SetSemaphoreValue("engineswap", Mission.TaskState.DONE);
			}

			//tarkistaa onko auto-attribuutin root rakenteessa v6 motori joka on ok-kunnossa (modifier yli 98%)
			bool carMotorIsDone = (carMotor != null && carMotor.distribution == Motor.Distributions.V6 && carMotor.Modifier > epsilon);

			if (carMotorIsDone)
			{
				mission.SetSemaphoreValue("enginedone", Mission.TaskState.DONE);
			}

			hasMotor = carHasV6;
			// motorRemoved starts equal to carHasV6. The inventory loop below also sets it when a
			// V8 motor is found there.
			motorRemoved = carHasV6;

			// The inventory is searched only when the car lacks a V6. A V6 found there makes
			// hasMotor true.
			if (!hasMotor)
			{
                VComp[] comps = player.GetFromInventory("Motor");

				foreach (VComp comp in comps)
				{
					Motor compMotor = (Motor)comp;

					if (compMotor != null)
					{
						if (compMotor.distribution == Motor.Distributions.V6)
						{
							hasMotor = true;
						}
						else if (compMotor.distribution == Motor.Distributions.V8)
						{
							motorRemoved = true;
						}
					}
				}
			}

			// Ad indices used by this method are 0 motor, 1 air filter, 2 oil filter, 3 midpipe
			// and 4 manifold. The second argument is true while that part is still unowned.
			mission.MarkNewspaperAd(mission.requiredParts[0], !hasMotor);

			//tarkistaa onko auto-attribuutin root rakenteessa jokin pakosarja
			ExhaustManifold carRootManifold = (ExhaustManifold)player.car.Get("ExhaustManifold", "Root");
			//tarkistaa onko auto-attribuutin root rakenteessa pakosarja joka on V6
			bool carManifoldOK = (carRootManifold != null && carRootManifold.distribution == JALVIVIK.Vehicle.Motor.Distributions.V6);
			// Fitted state comes from the car alone, while ownership below may also come from the
			// inventory.
			installedManifold = carManifoldOK;
			
			hasManifold = carManifoldOK;
			// The inventory is scanned when the car does not already hold a V6 manifold, so a V6
			// manifold lying in the inventory also sets hasManifold here.
			if (!hasManifold)
			{
                VComp[] comps = player.GetFromInventory("ExhaustManifold");

				foreach (VComp comp in comps)
				{
					ExhaustManifold manifold = (ExhaustManifold)comp;

					if (manifold != null)
					{
						if (manifold.distribution == Motor.Distributions.V6)
						{
							hasManifold = true;
						}
						else if (manifold.distribution == Motor.Distributions.V8)
						{
							// A V8 manifold in the inventory counts as the exhaust having been
							// taken off.
							exhaustRemoved = true;
						}
					}
				}
			}

			mission.MarkNewspaperAd(mission.requiredParts[4], !hasManifold);

			//tarkistaa onko auto-attribuutin root rakenteessa pakoväliputki
			ExhaustMidpipe carRootMidpipe = (ExhaustMidpipe)player.car.Get("ExhaustMidpipe", "Root");
			//tarkistaa onko auto-attribuutin root rakenteessa pakoväliputki joka on walea, oikean mallinen ja oikean suuntainen väliputki v6 moottorille
			bool carMidpipeOK = (carRootMidpipe != null && carRootMidpipe.Brand == Brand.Walea && carRootMidpipe.forV == isTrue);

			// The fitted check needs the brand and forV only; unlike the install handler, twin and
			// side-skirt tip are not checked here.
			installedExhaust = carMidpipeOK;

			hasExhaust = carMidpipeOK;
			// Same pattern as the manifold: the inventory adds to hasExhaust or
			// exhaustRemoved when no matching midpipe is on the car.
			if (!hasExhaust)
			{
                VComp[] comps = player.GetFromInventory("ExhaustMidpipe");

				foreach (VComp comp in comps)
				{
					ExhaustMidpipe midpipe = (ExhaustMidpipe)comp;

					if (midpipe != null)
					{
						if (midpipe.Brand == Brand.Walea && midpipe.forV)
						{
							hasExhaust = true;
						}
						else if (midpipe.Brand == Brand.Walea && !midpipe.forV)
						{
							exhaustRemoved = true; //jos välipäähän vaihdettiin joku muu väliputki on onnistuttu purkamaan pakoputkisto
						}
					}
				}
			}

			mission.MarkNewspaperAd(mission.requiredParts[3], !hasExhaust);
			

			//Onko ilmansuodatin autossa tai invissä?
			AirFilter carAirFilter = (AirFilter)player.car.Get("AirFilter", "Root");
			// A fitted filter needs Modifier above 0.98, while CheckFilterInventory accepts 0.98
			// or more; so a 0.98 filter counts as owned but not installed.
			installedAirFilter = carAirFilter != null && carAirFilter.Modifier > epsilon;
						
			//Onko ilmansuodatin autossa tai invissä?
			hasAir = installedAirFilter;
			if (!hasAir)
			{
				hasAir = CheckFilterInventory("AirFilter"); //tarkastaa onko inventory ok-kuntoisen ilmansuodattimen
			}

			mission.MarkNewspaperAd(mission.requiredParts[1], !hasAir);

			//Onko öljynsuodatin autossa tai invissä?
			OilFilter carOilFilter = (OilFilter)player.car.Get("OilFilter", "Root");
			//Onko öljynsuodatin autossa?
			installedOilFilter = carOilFilter != null && carOilFilter.Modifier > epsilon;

			hasOil = installedOilFilter;

			if (!hasOil)
			{
				hasOil = CheckFilterInventory("OilFilter");  //tarkastaa onko inventory ok-kuntoisen öljynsuodattimen
			}

			mission.MarkNewspaperAd(mission.requiredParts[2], !hasOil);

			// This is the only place that sets isComplete true. It also needs the lift down, which
			// the carlift_position_down event triggers by calling this method.
			if (IsFiltersDone() && mission.GetSemaphoreValue("exhaustdone") == Mission.TaskState.DONE && carMotorIsDone && !liftUp)
			{
				isComplete = true;
			}
		}

		/// <summary>
		/// Returns true at the first inventory item of the given type whose Modifier is at least
		/// 0.98. Returns false when there are no such items.
		/// </summary>
		bool CheckFilterInventory(string compId)
		{
            VComp[] components = player.GetFromInventory(compId);

			foreach (VComp comp in components)
			{
				if (comp.Modifier >= 0.98f)
				{
					return true;
				}
			}

			return false;
		}

		bool HasEverything()
		{
			return hasMotor && hasManifold && hasExhaust && hasAir && hasOil;
		}

		/// <summary>
		/// Besides answering, sets filtersdone whenever both filters are fitted, so callers that
		/// only test the result still advance that semaphore.
		/// </summary>
		bool IsFiltersDone()
		{
			if (installedAirFilter && installedOilFilter)
			{
				mission.SetSemaphoreValue("filtersdone", Mission.TaskState.DONE);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same pattern as IsFiltersDone, setting exhaustdone when the manifold and midpipe are
		/// both fitted.
		/// </summary>
		bool IsExhaustDone()
		{
			if (installedManifold && installedExhaust)
			{
				mission.SetSemaphoreValue("exhaustdone", Mission.TaskState.DONE);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Re-derives the state, then chooses one of three paths: flash the lift while it is up,
		/// show the done dialog and stop when everything including the exhaust is done with the
		/// lift down, or enable repair and fall through to Help.
		/// </summary>
		void RefreshUI()
		{
			CheckStatus();

			mission.DisableGarageButtons(0.1f);

			if (IsFiltersDone() && mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
			{
				if (liftUp)
				{
					mission.FlashButton("ServiceIconLift", 1f);
				}
				else
				{
					if (mission.GetSemaphoreValue("exhaustdone") == Mission.TaskState.DONE)
					{
						mission.Dialog("tutorial_engine_done", true);

						return;
					}
				}
			}

			mission.EnableButton("MainIcon_Repair", 1f);
			Help();
		}

		/// <summary>
		/// Re-checks the state and shows the hint for the first unmet step, in the order of the
		/// chain below. For example, with the engine done but no exhaust removed, it asks to remove
		/// the exhaust.
		/// </summary>
		public override void Help()
		{
			CheckStatus();

			//tutoriaali olisi poissa kokonaan tässä kun lift on ylhäällä ja suodattimet on vaihdettu
			if (IsFiltersDone() && mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
			{
				if (liftUp)
				{
					mission.FlashButton("ServiceIconLift", 1f);
				}

				mission.Dialog("mission_nohelp", true);
			}
			else if (!liftUp) //onko auto työntavassa ja lift nostettuna
			{
				mission.FlashButton("ServiceIconLift", 1f);
				mission.Dialog("tutorial_move_lift_up", true);
			}
			else if(!motorRemoved) //onko auto-attribuutin root rakenteessa V8-moottori
			{
				mission.FlashButton("ServiceIconStorage", 0f);
				mission.Dialog("tutorial_replace_motor", true);
			}
			else if (!hasMotor) //onko pelaajalla hallussaan V6-moottori inventorysta
			{
				mission.Dialog("tutorial_buy_engine", true);
				mission.FlashButton("ServiceIconNewspaper", 1f);
			}
			else if (mission.GetSemaphoreValue("engineswap") != Mission.TaskState.DONE) //onko auto-attribuutin root rakenteessa V6-moottori
			{
				mission.Dialog("tutorial_install_engine", true);

			}
			else if (mission.GetSemaphoreValue("enginedone") != Mission.TaskState.DONE) //onko v6 moottori ok-kunnossa?
			{
				mission.Dialog("tutorial_engine_installed", true);

			}
			else if (!exhaustRemoved)
			{
				mission.Dialog("tutorial_remove_exhaust", true);

			}
			else if (!hasExhaust || !hasManifold) //onko inventorysta löytynyt V6-pakosarjaa ja pakoväliputkea?
			{
				mission.Dialog("tutorial_buy_exhaust", true);
				mission.FlashButton("ServiceIconNewspaper", 1f);

			}
			else if (!installedManifold) //onko V6-pakosarja auto-attribuutin root rakenteessa?
			{
				mission.Dialog("tutorial_install_manifold", true);
			}
			else if (!installedExhaust) //onko pakoväliputki V-pakosarjaan oikean mallinen auto-attribuutin root rakenteessa?
			{
				mission.Dialog("tutorial_install_exhaust", true);
			}
			else if(!hasAir || !hasOil)
			{
				mission.Dialog("tutorial_filters", true);
				mission.FlashButton("ServiceIconNewspaper", 1f);
			}
			else
			{
				mission.Dialog("mission_nohelp", true);
			}
		}

		public override bool HasHelp()
		{
			return true;
		}
	}
}
