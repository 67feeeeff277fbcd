/*
 * Runs a lap race between the player and NPC opponents. OnEnable gathers the opponents from the
 * active race mission or from RaceManager, and InitRace puts the player in the last grid slot.
 * NewLap times every lap until a driver has numberOfLaps, then records that driver's place and the
 * player's prize. StartDialog offers three bets read from localized text, and SetMode turns the
 * chosen one into bet.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK
{
	namespace DirtyRace
	{
		/// <summary>
		/// #Race sınıfından türetilmiştir. 
		/// Bu sınıf rakip sürücülerle birlikte sizin sürücü dahil 
		/// belirli sayıda tur atılan yarış modudur.
		/// </summary>
		public class RaceLap : Race
		{
			private float money1st = 0f;
			private float money2nd = 0f;
			private float money3rd = 0f;

          	/// <summary>
          	/// Field size including the player; RaceManager picks numberOfRacers - 1 opponents, so
          	/// 5 gives four NPCs.
          	/// </summary>
          	public int numberOfRacers = 5;

			protected override void OnEnable()
			{
				base.OnEnable();
				this.mode = Mode.RACE;
				this.player.result.mode = this.mode;

				Driver[] opponents = new Driver[5];
				if (IsRaceMission())
				{
					RaceMission rm = (RaceMission) MissionControl.Instance.Mission;
					opponents = rm.opponents;
					this.carType = rm.carTypeForEvent;
				}
				else
				{
					opponents = RaceManager.Instance.GetOpponent(this, null);
				}
				string[] ids = new string[opponents.Length];
				for (int i = 0; i < opponents.Length; i++)
				{
					ids[i] = opponents[i].Id;
				}
				InitParkingMode(ids);
			}

			private Skill GetDriverSkill()
			{
				return this.driverSkill;
			}

			protected override void InitRace()
			{
				if (this.raceHUD == null)
				{
					this.raceHUD = GM.Instance.AddHud("RaceInfo");
				}

				this.raceHUD.SetActive(true);

				// Slot max is kept for the player: NPCs take 1, 2, 3 in sorted order and idx skips
				// max if it reaches it, so with five drivers the four NPCs get 1 to 4 and the
				// player gets 5.
				this.drivers.Sort(new NpcComparer());
				int max = this.drivers.Count;
				int idx = 1;
				foreach (Driver driver in this.drivers)
				{
					if (idx == max)
					{
						idx++;
					}
					if (!driver.isPlayer)
					{
						InitDriver(idx++, driver);
					}
				}

				InitDriver(max, this.player);
			}

			protected override void NewLap(Driver driver)
			{
				// A zero start time means this crossing only starts the first lap's timer.
				if (driver.laptimeStart == 0f)
				{
					driver.laptimeStart = GM.Instance.Time;
				}
				else
				{
					// The first recorded lap is measured from the race start time, not from
					// laptimeStart.
					float laptime = (driver.result.laps.Count == 0 ? (GM.Instance.Time - this.startTime) : driver.Laptime);
					driver.result.time += laptime;
					driver.result.AddLap(laptime);
					driver.result.mode = Mode.RACE;
					if (driver.result.laps.Count == numberOfLaps)
					{
						driver.AI = AIMode.Finish;
						// Place is one plus the other drivers already in Finish mode, so the first
						// to finish gets 1.
						int counter = 1;
						foreach (Driver d in drivers)
						{
							if (d != driver)
							{
								if (d.AI == AIMode.Finish)
								{
									counter++;
								}
							}
						}
						driver.result.position = counter;
						driver.result.finished = true;

						if (driver == player)
						{
							player.result.bet = bet;
							// toplam ödül

							float totalPrize = bet * drivers.Count;
							// para dağıtım
							float moneyFirst = 0f;
							float moneySecond = 0f;
							float moneyThird = 0f;
							// With a bet of 100 and five drivers the pot is 500; 400 remains
							// without the player's stake, so first gets 250, second 150 and third
							// the stake of 100 back. With two drivers the winner takes 200. With
							// three or four, every share stays zero.
							if (drivers.Count >= 5)
							{
								moneyFirst = (totalPrize - bet)*0.625f;
								moneySecond = (totalPrize - bet)*0.375f;
								moneyThird = bet;
							}
							else if (drivers.Count == 2)
							{
								moneyFirst = totalPrize;
							}
							else
							{
								// olmadık para
							}
							// odül atama
							if (player.result.position == 1)
							{
								player.result.money = moneyFirst;
							}
							else if (player.result.position == 2)
							{
								player.result.money = moneySecond;
							}
							else if (player.result.position == 3)
							{
								player.result.money = moneyThird;
							}
						}
						else if (driver.result.position == 1)
						{
							GM.Instance.MessageWithParam("message.winner_is", driver.Name);
						}

						if (driver == player)
						{
							GM.Instance.Event(GameEventType.RACE, "Stop", null, 1f);
						}
					}
					driver.laptimeStart = GM.Instance.Time;
				}
			}

			protected override void StartDialog()
			{
				GM.Instance.Player.AI = AIMode.Stop;
				// Parsed with the invariant culture, so a dot is the decimal separator in any
				// locale; float.Parse throws on text that is not a number.
				string prefix = string.Format("events.{0}_{1}", RaceManager.Instance.TrackID, gameObject.name);
				string tmp = I18nExtension.i18n(prefix + ".bet_high");
				money1st = float.Parse(tmp, System.Globalization.CultureInfo.InvariantCulture);
				tmp = I18nExtension.i18n(prefix + ".bet_med");
				money2nd = float.Parse(tmp, System.Globalization.CultureInfo.InvariantCulture);
				tmp = I18nExtension.i18n(prefix + ".bet_low");
				money3rd = float.Parse(tmp, System.Globalization.CultureInfo.InvariantCulture);

				string dialogKey = "dialog." + RaceManager.Instance.TrackID + ".race_bet";
				// SetMode matches these action event names to pick the bet.
				I18n.Instance.Set(dialogKey + ".action_event1", "accept_bet_high");
				I18n.Instance.Set(dialogKey + ".action_event2", "accept_bet_med");
				I18n.Instance.Set(dialogKey + ".action_event3", "accept_bet_low");

				I18n.Instance.Set(dialogKey + ".action_text1", I18n.Currency(money1st));
				I18n.Instance.Set(dialogKey + ".action_text2", I18n.Currency(money2nd));
				I18n.Instance.Set(dialogKey + ".action_text3", I18n.Currency(money3rd));

				
				GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".race_bet", true);
			}

			protected override bool SetMode(string mode)
			{
				// Any other action name returns false and leaves bet unchanged.
				switch (mode)
				{
					case "accept_bet_high":
						this.bet = money1st;
						return true;
					case "accept_bet_med":
						this.bet = money2nd;
						return true;
					case "accept_bet_low":
						this.bet = money3rd;
						return true;
				}
				return false;
			}
		}
	}
}
