using System;
using System.Collections.Generic;

namespace JALVIVIK
{
	namespace DirtyRace
	{
		/// <summary>
		/// Bir yarışın sonucunu tutar: hangi yarış,
		/// hangi pist, hangi sürücü ve hangi araçla
		/// yapıldığını, sürücünün sırasını, süresini
		/// ve tur sürelerini tutar.
		/// </summary>
		public class RaceResult
		{
			/// <summary>
			/// Yapılan yarışın adı.
			/// </summary>
			public string race;
			/// <summary>
			/// Yapılan yarışın hangi modda
			/// olduğuna dair bilginin tutulduğu alan.
			/// </summary>
			public Race.Mode mode;
			
			/// <summary>
			/// Yarışta sürücunun geçirdiği süreyi tutar.
			/// </summary>
			public float time;
			/// <summary>
			/// Yarışta sürücünün arabasının en
			/// yüksek hız değerini tutar.
			/// </summary>
			public float topSpeed;
			/// <summary>
			/// Yarışın yapıldığı tarihi tutar.
			/// </summary>
			public float date;
			/// <summary>
			/// Yarışın yapıldığı pist ismini tutar.
			/// </summary>
			public string trackID;
			/// <summary>
			/// Yarıslan sürücünün ismini tutar
			/// </summary>
			public string driver;
			/// <summary>
			/// Yarışı bitirebilmiş sürücünün yarışı 
			/// bitirdiği sırayı tutar.
			/// </summary>
			public int position;
			/// <summary>
			/// Sürücünün yarışı bitirdiği sırayı tutar.
			/// </summary> 
			public float realPosition;
			/// <summary>
			/// Yarışa yatırılan miktarı tutar.
			/// </summary>
			public float bet;
			/// <summary>
			/// Kazanılan miktar.
			/// </summary>
			public float money;
			/// <summary>
			/// Yarışta karşılaşılan rakibin araç bilgisini tutar.
			/// </summary>
			public string otherCar;
			/// <summary>
			/// Yarışta karşılaşılan npc sürücünün bilgilerini tutar.
			/// </summary>
			public string otherDriver;
			/// <summary>
			/// Yarıstaki tur sayısı tutulur.
			/// </summary>
			public int numberOfLaps;
			/// <summary>
			/// Sürücünün kullandığı aracın adının tutulduğu alan.
			/// </summary>
			public string carName;
			/// <summary>
			/// Sürücünün yaptığı yarışın bitip/bitmediğini tutar.
			/// </summary>
			public bool finished;
			/// <summary>
			/// Sürücünün diskalifiye olup olmadığını tutar.
			/// </summary>
			public bool disqualified;
			/// <summary>
			/// Sürücünün geçtiği checkpoint diye adlandırılan bilgi
			/// alanının tutulduğu List tipinde bir dizi.
			/// </summary>
			public List<float> checkpoints = new List<float>();
			/// <summary>
			/// Sürücünün turlarının tutulduğu bilgi dizisi.
			/// </summary>
			public List<float> laps = new List<float>();

			public RaceResult()
			{
				// Passes the fields' defaults, a null race and the first mode, so a new result
				// starts cleared.
				Reset(this.race, this.mode);
			}

			public RaceResult(RaceResult newResult)
			{
				Set(newResult);
			}

			public string Key
			{
				get
				{
					if(String.IsNullOrEmpty(this.race))
					{
						// Without a race name the mode stands in for it, so e.g. driver "A" on
						// track "T" in RACE mode gives "A.T.RACE".
						return string.Format("{0}.{1}.{2}", this.driver, this.trackID, this.mode);
					}
					return string.Format("{0}.{1}.{2}", this.driver, this.trackID, this.race);
				}
			}

			public float BestLaptime
			{
				get
				{
					// Throws on an empty lap list, because BestLap returns 0 then.
					return this.laps[this.BestLap];
				}
			}

			/// <summary>
			/// On equal lap times the earliest lap wins, since only a strictly smaller time
			/// replaces the best.
			/// </summary>
			public int BestLap
			{
				get
				{
					float best = 0f;
					int result = 0;
					if (this.laps.Count > 0)
					{
						best = laps[0];
						for (int i = 0; i < this.laps.Count; i++)
						{
							float fast = this.laps[i];
							if (fast < best)
							{
								best = fast;
								result = i;
							}
						}
					}
					return result;
				}
			}
	
			public float LastLaptime
			{
				get
				{
					if (this.laps.Count == 0)
					{
						return 0f;
					}
					return this.laps[this.laps.Count-1];
				}
			}

			public float LastCPTime
			{
				get
				{
					if (this.checkpoints.Count == 0)
					{
						return 0f;
					}
					return this.checkpoints[this.checkpoints.Count-1];
				}
			}

			public void Reset(string newRace, Race.Mode newMode)
			{
				race = newRace;
				mode = newMode;

				money = 0f;
				otherCar = String.Empty;
				otherDriver = String.Empty;

				time = 0f;
				topSpeed = 0f;
				date = 0f;
				position = 0;
				finished = false;
				disqualified = false;
				// bet, realPosition, numberOfLaps, carName, trackID and driver are left untouched
				// by a reset.
				laps.Clear();
				checkpoints.Clear();
			}
			
			public void AddLap(float val)
			{
				laps.Add(val);
			}

			/// <summary>
			/// bet and realPosition are not copied.
			/// </summary>
			public void Set(RaceResult newResult)
			{
				race = newResult.race;
				mode = newResult.mode;
				trackID = newResult.trackID;
				driver = newResult.driver;
				numberOfLaps = newResult.numberOfLaps;
				time = newResult.time;
				date = newResult.date;
				money = newResult.money;
				otherCar = newResult.otherCar;
				otherDriver = newResult.otherDriver;
				position = newResult.position;
				carName = newResult.carName;
				finished = newResult.finished;
				topSpeed = newResult.topSpeed;
				disqualified = newResult.disqualified;
				
				laps.Clear();
				laps.AddRange(newResult.laps);

				checkpoints.Clear();
				checkpoints.AddRange(newResult.checkpoints);
			}

			/// <summary>
			/// Laps, checkpoints, bet and the disqualified and finished flags are not written; a
			/// result restored from these values comes back without them.
			/// </summary>
			public JALVIVIK.Vehicle.VProp GetProp()
			{
				JALVIVIK.Vehicle.VProp prop = new JALVIVIK.Vehicle.VProp();
				
				prop.SetString("trackID", trackID);
				prop.SetString("driver", driver);
				prop.SetString("race", race);
				prop.SetString("mode", mode.ToString());
				prop.SetFloat("date", date);
				prop.SetFloat("time", time);
				prop.SetInt("position", position);
				prop.SetFloat("money", money);
				prop.SetString("carName", carName);
				prop.SetString("otherCar", otherCar);
				prop.SetString("otherDriver", otherDriver);
				prop.SetInt("numberOfLaps", numberOfLaps);
				prop.SetFloat("topspeed", topSpeed);
		
				return prop;
			}

			public void SetProp(JALVIVIK.Vehicle.VProp prop)
			{
				try
				{
					trackID = prop.GetString("trackID", trackID);
					driver = prop.GetString("driver", driver);
					race = prop.GetString("race", race);
					// A missing or unknown mode makes Enum.Parse throw; the catch then leaves
					// every later field at its old value.
					mode = (Race.Mode) Enum.Parse(typeof(Race.Mode), prop.GetString("mode", String.Empty));
					date = prop.GetFloat("date", date);
					time = prop.GetFloat("time", time);
					position = prop.GetInt("position", position);
					money = prop.GetFloat("money", money);
					carName = prop.GetString("carName", carName);
					otherCar = prop.GetString("otherCar", otherCar);
					otherDriver = prop.GetString("otherDriver", otherDriver);
					numberOfLaps = prop.GetInt("numberOfLaps", numberOfLaps);
					topSpeed = prop.GetFloat("topspeed", 0f);
				}
				catch
				{

				}
			}

			public override string ToString()
			{
				// Fields are joined with commas as they stand, so a comma inside a name shifts the
				// later fields.
				return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}", trackID, driver, race, mode, date, time, position, money, carName, otherCar, otherDriver, numberOfLaps);
			}
		};
	}
}
