using UnityEngine;
namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Ignition
    /// </summary>
	public class Ignition : VComp
	{
		/// <summary>
		/// Distribution of this ignition
		/// </summary>
		public Motor.Distributions distribution;
		/// <summary>
		/// Start motor automatically or not
		/// </summary>
		public bool autoStart = false;
		/// <summary>
		/// SFX audio source for sparks
		/// </summary>
		public AudioSource backFireSFX; // sfx spark
		/// <summary>
		/// Default volume for backfire sound, calculated while Ignition workng by described in sfx source power value
		/// </summary>
		public float backfireVolume = 0;
		private bool backfireTrigger = false;
		/// <summary>
		/// SFX backfire trigger
		/// </summary>
		public bool BackfireTrigger
		{
			get
			{
				return backfireTrigger;
			}
			set
			{
				backfireTrigger = value;
			}
		}
		private float current = 0;
		/// <summary>
		/// Current strength in Ampers
		/// </summary>
		public float Current
		{
			get
			{
				return isOn ? current : 0;
			}
		}		
		/// <summary>
		/// Power of ignition
		/// </summary>
		/// 
		/// <value>
		/// Calculated by: tuning rate by timing rate (side effect)
		/// </value>
		public float Power
		{
			get
			{
				// Timing is best at 1 and weakens symmetrically either way. For example, timing
				// 0.8 and timing 1.2 both give a factor of 0.8.
				float f = (timing <= 1) ? timing : (2 - timing);
				return sparks != null ? (sparks.Modifier * Modifier * f) : (Modifier * f);
			}
		}
		public float performanceRate = 1f;
		/// <summary>
		/// relatively	ignition sfx volume, for experimental precise control of volume balance between sounds
		/// </summary>
		public float backFireSfxOwnVolume = 0.2f;

		private bool isOn = false;
		/// <summary>
		/// Ignition power
		/// </summary>
		public bool IsOn
		{
			get
			{
				return isOn;
			}
			set
			{
				isOn = value;
				if (car != null)
				{
					car.newFrame.switchIgnition = value;
				}
				if (starter != null)
				{
					starter.IsOn = value;
				}
			}
		}
        [SerializeField]
		private float timing = 1f;
		private float minTiming = 0.3f;
		
        /// <summary>
        /// Ignition timing coefficient
        /// </summary>
        /// 
		/// <value>
		/// Ignition power will suffer from low coefficient and rises time to overheat in same degree
		/// </value>
		public float Timing
		{
			get
			{
				return timing;
			}
            set
            {
                // Keeps timing within [0.3, 1.7], so the timing factor never drops below 0.3.
                timing = Mathf.Clamp(value, minTiming, 2 - minTiming);
            }
		}
        /// <summary>
        /// Cut off RPM
        /// </summary>
		public float revLimitRPM = 0;
		/// <summary>
		/// If cut off RPM exceed then turn this bit to true
		/// set true
		/// </summary>
		public bool isLimitRPM = false;
        /// <summary>
        /// RPM cut off value
        /// </summary>
		public float cutoffRPM = 0;

		/// <summary>
		/// Is RPM limited?
		/// </summary>
		public bool IsLimitRPM
		{
			get
			{
				return isLimitRPM;
			}
		}

		private Starter starter = null; // starter
		private Sparks sparks = null; // sparks
		private Battery battery = null; // battery
		private Motor motor = null; // motor
		private Generator generator = null; // generator
		private float delta = 0; // time and another backfire action
		private float delay = 0; // random time for possible backfire
		private float reigniteTimer = 0;

		public override void Init()
		{
			base.Init();
			delta = 0;
			if (inited) {
				sparks = (Sparks)car.Get ("Sparks");
				battery = (Battery)car.Get ("Battery");
				generator = (Generator)car.Get ("Generator");
				starter = (Starter)car.Get ("Starter");
				motor = (Motor)car.Get ("Motor");
				isLimitRPM = false; // cycle safe
				if (revLimitRPM != 0 && (motor != null && motor.Inited)) {
					// The cutoff is limited to between BestRPM and LimitRPM. For example, MaxRPM
					// 6000 with revLimitRPM 500 gives 6150 before that limit is applied.
					cutoffRPM = Mathf.Clamp (motor.MaxRPM + revLimitRPM - 350, motor.BestRPM, motor.LimitRPM);
				} else {
					cutoffRPM = 0;
				}
				// Without a motor, sparks, or some power source, the ignition stays uninitialised,
				// and FixedUpdate then keeps current and consumption at zero.
				if (motor == null || sparks == null || (generator == null && battery == null)) {
					inited = false;
				}
			}
			if (backFireSFX != null) {
				backFireSFX.loop = false;
				// A pitch of zero silences the backfire source until a backfire sets a pitch.
				backFireSFX.pitch = 0;
			}
			backfireTrigger = false;
			isOn = false;
			UpdateFrame (car.newFrame);
		}

		void FixedUpdate()
		{
			// While off or uninitialised, all backfire state is cleared, so switching back on
			// starts with no pending delay or reignite pause.
			if (!inited || !isOn)
			{
				consumption = 0;
                current = 0;
				delay = 0;
				backfireTrigger = false;
				reigniteTimer = 0;
				UpdateFrame (car.newFrame);
				return;
			}
			VFrame frame = car.oldFrame;
			current = 0;
			consumption = 0;
			if (generator != null) 
			{
				// The generator takes priority. The battery only supplies the ignition when there
				// is no generator.
				consumption = requiredAmper * frame.actualConsumptionGenerator;
			}
			else if (battery != null)
			{
				consumption = requiredAmper * frame.actualConsumptionBattery;
			}
			// A reignite pause blocks spark delivery, and the else branch counts it down.
			if (consumption > 0 && reigniteTimer == 0)
			{
				float timeMod = timing > 1 ? 2 - timing : timing; // positive and negative side effect
				float recvp = (sparks.Modifier * Modifier) * timeMod;
				float recon = UnityEngine.Random.Range(0.3f, 0.5f);
				// Current scales with the fraction of the requested amperes actually delivered.
				// Full supply gives current equal to Power.
				current = recvp * (consumption / requiredAmper);
				delta += UnityEngine.Time.deltaTime; // time step
				// Only weak sparks below 0.5 backfire. A weaker current gives a shorter next delay
				// and a longer reignite pause.
				if (current < 0.5f && delta > delay)
				{
					delay = 10 * UnityEngine.Random.Range(0.1f, 1f) * current; // wait some time to backfire
					reigniteTimer = 0.5f * recon * (1 - current);
					// No sound plays while the motor is stopped or starting, or while a backfire
					// is still playing. The pause and delay apply either way.
					if (backFireSFX != null && !backFireSFX.isPlaying && motor.state != MotorState.Stop && motor.state != MotorState.Start)
					{
						// Volume ranges from half sfxVolume at current 0.5 up to full sfxVolume at
						// zero current.
						backfireVolume = sfxVolume * 0.5f + ( sfxVolume * 0.5f * (1 - current));
						backFireSFX.volume = backfireVolume * backFireSfxOwnVolume;
						backfireTrigger = true;
						backFireSFX.Play();
						backFireSFX.pitch = 1f + UnityEngine.Random.Range(-0.3f, 1.5f);
					}
				}
				// timing works here ======================================
				// функция аварии: если в выводе стоит повышенное зажигание,
				// переменная timing оптимально должна быть 1. При увеличении или
				// уменьшении зажигания - есть отрицательный побочный эффект:
				// несанкционированный перегрев или неработоспособность мотора:
				if (tick++ % 250 == 0 && timing > minTiming && timing < (2-minTiming))
				{
					// Every 250th tick, timing drifts by up to 0.0001 further from 1. Once it
					// reaches a clamp limit it stops drifting.
					float offset = UnityEngine.Random.Range(0f, 0.0001f);
					if (timing == 1f)
					{
						// The integer Random.Range(-1, 1) returns only -1 or 0, so exact timing of
						// 1 either stays put or moves below 1.
						offset *= UnityEngine.Random.Range(-1, 1);
					}
					timing = timing > 1f ? timing + offset : timing - offset;
				}
				// ========================================================

			}
			else
			{
				if (reigniteTimer > 0)
				{
					// A low residual current is reported while the reignite pause runs.
					current = 0.1f;
					reigniteTimer -= Time.deltaTime;
					if (reigniteTimer <= 0)
					{
						reigniteTimer = 0;
						backfireTrigger = false;
						delta = 0;
					}
				}
			}
			if (cutoffRPM > 0)
			{
				if (frame.rpmMotor > cutoffRPM || frame.rpmMotorFree > cutoffRPM)
				{
					isLimitRPM = true;
				}
				else if (isLimitRPM && frame.rpmMotor < (cutoffRPM - 200))
				{
					isLimitRPM = false;
				}
			}
			UpdateFrame(car.newFrame);
		}

		private void UpdateFrame(VFrame frame)
		{
			frame.currentIgnition = current;
			frame.amperIgnition = requiredAmper;
			frame.actualConsumptionIgnition = consumption;
			frame.switchIgnition = isOn;
			frame.timingIgnition = timing;
			frame.modifierIgnition = modifier;
		}

		protected override void InternalCommand(InternalCommandType command)
		{
			switch(command)
			{
			case InternalCommandType.StartIgnition:
				IsOn = true;
				break;
			case InternalCommandType.StopIgnition:
				IsOn = false;
				break;
			case InternalCommandType.MotorStop:
			case InternalCommandType.MotorNotStart:
				// reset all
				IsOn = false;
				break;
			}
		}


		public override void SetProp(VProp newProp)
		{
			try 
			{
				base.SetProp(newProp);
				// If the saved timing is missing, the current value is kept. Loaded values pass
				// through the clamping setter.
				Timing = newProp.GetFloat("timing", Timing);
			} catch {}
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			prop.SetFloat("timing", Timing);
			return prop;
		}

		protected override Compatibility InternalCheckCompatibility(VComp comp)
		{
			if (comp.Id == VComponent.Motor)
			{
				Motor ecomp = (Motor) comp;
				if (ecomp.distribution == distribution) 
				{
					return Compatibility.Compatible;
				}
				// A motor with a different distribution gets its own status, separate from
				// non-motor parts.
				return Compatibility.Distribution;
			}
			return Compatibility.Incompatible;
		}

		public override void OnSFXVolumeChanged (float volume)
		{
			if (backFireSFX != null) 
			{
				backFireSFX.volume = volume * backFireSfxOwnVolume;
			}
		}

		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[distribution]", GetLabelForDetailedInfo ("distribution." + distribution.ToString ()));
			str = str.Replace("[performance]", performanceRate == 1 ? "-" : string.Format("{0:F0}%",((performanceRate - 1) * 100)));
			return str;
		}

		public override bool IsGood ()
		{
			// Only timing within 0.03 of 1 counts as good.
			return base.IsGood() && timing > 0.97f && timing < 1.03f;
		}

		public override void Attach (int parentSerial, string mountPoint = "")
		{
			base.Attach (parentSerial, mountPoint);
			// Attaching randomises timing within [0.6, 1.4], which is narrower than the clamp
			// range.
			timing = UnityEngine.Random.Range (minTiming * 2, 2 - (minTiming * 2));
		}

		public override string ToString ()
		{
			return string.Format ("{0}\ntiming:{1}", base.ToString(), timing);
		}
	}
}
