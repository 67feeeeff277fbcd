/*
 * Simulates an engine as a state machine over Stop, Start and Idle that advances on each physics
 * step. Init looks up sibling parts on the car and derives peak torque, the RPM limits, a
 * performance multiplier and a carburetor flow ratio, then publishes the reset state. FixedUpdate
 * reads the car's previous frame and computes free power and then power. It runs the branch for
 * the current state, updates temperature and writes the results into car.newFrame through
 * UpdateFrame. RPM moves toward its targets through NormalizeRPM, and torque follows the torque
 * curve scaled by power and temperature. Heat wears the engine and can blow it, and audio, smoke
 * and the detail text all read the same fields.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Motor:VComp
	{
		/// <summary>
		/// Cylinder layout; GetDetailedInfo uses its name as a label key, and
		/// InternalCheckCompatibility groups L4/L6 against V6/V8 when matching a midpipe's forV
		/// flag.
		/// </summary>
		public enum Distributions
		{
			L4,
			L6,
			V6,
			V8
		}

		/// <summary>
		/// Compared with prevState at the end of each step so that transition events and sounds
		/// fire only once per change.
		/// </summary>
		public MotorState state;

		public AudioSource idleSFX;

		private AudioDistortionFilter idleFilter;

		public AudioSource startSFX;

		private AudioDistortionFilter startFilter;

		public AudioSource stopSFX;

		public AudioSource blownSFX;

		public float idleSfxOwnVolume = 1f;

		public float startSfxOwnVolume = 1f;

		public float stopSfxOwnVolume = 0.8f;

		public float blownSFXOwnVolume = 0.8f;

		public ParticleSystem smoke;

		/// <summary>
		/// Seconds of smoke after BlownEngine; ApplySmoke lerps the rate from 10 to 100 over
		/// smokeTime/maxSmokeTime, so with 15 s and a 3 s max the rate stays at 100 until the last
		/// 3 seconds.
		/// </summary>
		private float blownSmokeTime = 15f;

		private float maxSmokeTime = 3f;

		private float smokeColor;

		private float smokeTime;

		private ParticleSystem.EmissionModule smokeEmission;

		/// <summary>
		/// Product of the manifold, air filter, sparks and ignition performance rates, rebuilt from
		/// 1 in Init; it divides the RPM change time in NormalizeRPM and scales torque in
		/// CalculateTorque.
		/// </summary>
		private float performanceUpgrade = 1f;

		public float displacement;

		public AnimationCurve torqueCurve;

		public AnimationCurve rpmCurve;

		public AnimationCurve tempPerformanceCurve;

		public AnimationCurve tempWearCurve;

		public float maxOilAmount = 5f;

		public float rpmPerSec = 3000f;

		public float temperature = 40f;

		public float minTemperature = 40f;

		public float maxTemperature = 250f;

		public float optimalTemp = 100f;

		public float damageTemp = 140f;

		private float maxTorque;

		private float minTorque;

		private float maxRPM;

		/// <summary>
		/// Set to 1.6 × maxRPM in Init; it caps clutch-driven RPM and scales audio pitch and
		/// volume.
		/// </summary>
		private float limitRPM;

		/// <summary>
		/// RPM of the first torque-curve sample at peak torque, found in 10-RPM steps by
		/// FindMaxTorque.
		/// </summary>
		private float bestRPM;

		[HideInInspector]
		public float amp;

		private float power;

		private float freePower;

		public float torque;

		private float freeRPM;

		/// <summary>
		/// Target RPM for the free-running engine, maxRPM × freePower × carb mixture, recomputed in
		/// CalculateRPM.
		/// </summary>
		private float absRPM;

		[SerializeField]
		private float rpm;

		[SerializeField]
		private float minRPM = 100f;

		public float hpRatio = 1f;

		[SerializeField]
		public Motor.Distributions distribution = Motor.Distributions.V8;

		[HideInInspector]
		public float brakeTorque;

		/// <summary>
		/// Drivetrain load in the range -1..1 from the clutch; negative when the clutch spins
		/// faster than the free engine.
		/// </summary>
		private float load;

		public float optimalFlow;

		public float fuelEconomy = 0.0069444445f;

		/// <summary>
		/// Set in Init from carb max flow versus optimalFlow and never below flowProportionLimit;
		/// it scales both power and OfflinePower.
		/// </summary>
		private float carbFlowProportion = 1f;

		private float flowProportionLimit = 0.8f;

		private MotorState prevState;

		private Clutch clutch;

		private Starter starter;

		private Oil oil;

		private Water water;

		private ExhaustManifold exhaustmanifold;

		private Ignition ignitionSystem;

		private Fuel fuel;

		private Carburetor carb;

		private AirFilter airfilter;

		private Sparks sparks;

		public bool IsRunning
		{
			get
			{
				// Only Idle counts as running; an engine that is still cranking in Start does not.
				return this.state == MotorState.Idle;
			}
		}

        public float MaxTorque => maxTorque;

        public float MinTorque => minTorque;

		public float MinRPM
		{
			get
			{
				return this.minRPM;
			}
			set
			{
				// Ignored until Init has set maxRPM; it accepts only values in [0, maxRPM).
				if (value >= 0f && maxRPM > 0f && value < this.maxRPM)
				{
					this.minRPM = value;
				}
			}
		}

        public float MaxRPM => maxRPM;

        public float LimitRPM => limitRPM;

        public float BestRPM => bestRPM;

		public float ActualHP
		{
			get
			{
				return this.HP * this.OfflinePower;
			}
		}

        public float Power => power;

        /// <summary>
        /// Estimates power without the live ignition state: each part value v maps to (3 + v) / 4,
        /// so 0 gives 0.75 and 1 gives 1, and a missing part counts as 1.
        /// </summary>
        public float OfflinePower
		{
			get
			{
				float oilFactor = (this.oil == null) ? 1f : ((3f + this.oil.Power) * 0.25f);
				float manifoldFactor = (this.exhaustmanifold == null) ? 1f : ((3f + this.exhaustmanifold.AccumulatedModifier) * 0.25f);
				float airFilterFactor = (this.airfilter == null) ? 1f : ((3f + this.airfilter.Modifier) * 0.25f);
				float ignitionFactor = (this.ignitionSystem == null) ? 1f : ((3f + this.ignitionSystem.Power) * 0.25f);
				float carbFactor = (this.carb == null) ? 1f : (this.carbFlowProportion * this.carb.Modifier);
				return oilFactor * manifoldFactor * airFilterFactor * ignitionFactor * carbFactor * base.modifier;
			}
		}

        public float FreePower => freePower;

        public float HP
		{
			get
			{
				// Horsepower from torque × RPM / 5252; e.g. bestRPM 4000 and maxTorque 300 give
				// about 228.5, then × hpRatio.
				float result = this.bestRPM * this.maxTorque / 5252f * this.hpRatio;
				return result;
			}
		}

		public float Mixture
		{
			get
			{
				return (this.carb == null) ? 0f : this.carb.mixture;
			}
		}

        public float FreeRPM => freeRPM;

        public float AbsRPM => absRPM;

        public float RPM => rpm;

        private void Awake()
		{
			// Caches the emission module so that ApplySmoke can adjust the rate later.
			if (this.smoke != null)
			{
				this.smokeEmission = this.smoke.emission;
				this.ResetSmokeEmission();
			}
		}

		/// <summary>
		/// The order matters here: FindMaxTorque sets maxRPM, which limitRPM, minTorque and
		/// CalcOptimalFlow all need. If ignition, fuel or carb is missing, inited is cleared and
		/// FixedUpdate does nothing.
		/// </summary>
		public override void Init()
		{
			base.Init();
			if (this.inited)
			{
				// Part lookups run only when the base Init succeeded; otherwise the references
				// keep their previous values.
				this.clutch = (Clutch)base.car.Get("Clutch", "Root");
				this.starter = (Starter)base.car.Get("Starter", "Root");
				this.oil = (Oil)base.car.Get("Oil", "Root");
				this.water = (Water)base.car.Get("Water", "Root");
				this.exhaustmanifold = (ExhaustManifold)base.car.Get("ExhaustManifold", "Root");
				this.ignitionSystem = (Ignition)base.car.Get("Ignition", "Root");
				this.fuel = (Fuel)base.car.Get("Fuel", "Root");
				this.carb = (Carburetor)base.car.Get("Carburetor", "Root");
				this.airfilter = (AirFilter)base.car.Get("AirFilter", "Root");
				this.sparks = (Sparks)base.car.Get("Sparks", "Root");
			}
			this.state = MotorState.Stop;
			this.prevState = MotorState.Stop;
			this.brakeTorque = 0f;
			this.torque = 0f;
			this.rpm = 0f;
			this.freeRPM = 0f;
			this.absRPM = 0f;
			this.temperature = this.minTemperature;
			this.ResetSmokeEmission();
			if (this.smoke != null && this.smoke.isPlaying)
			{
				this.smoke.Stop();
			}
			// Without torque-curve keys, maxRPM, limitRPM and the audio filters are left as they
			// were.
			if (this.torqueCurve != null && this.torqueCurve.length > 0)
			{
				this.FindMaxTorque();
				this.limitRPM = this.maxRPM * 1.6f;
				this.minTorque = this.torqueCurve.Evaluate(this.minRPM);
				this.idleFilter = null;
				if (this.idleSFX != null)
				{
					this.idleFilter = this.idleSFX.GetComponent<AudioDistortionFilter>();
				}
				this.startFilter = null;
				if (this.startSFX != null)
				{
					this.startFilter = this.startSFX.GetComponent<AudioDistortionFilter>();
				}
			}
			// Reset to 1 first so that repeated Init calls do not compound the rates.
			this.performanceUpgrade = 1f;
			if (this.exhaustmanifold != null)
			{
				this.performanceUpgrade *= this.exhaustmanifold.ExhaustSystemPerformanceRate;
			}
			if (this.airfilter != null)
			{
				this.performanceUpgrade *= this.airfilter.performanceRate;
			}
			if (this.sparks != null)
			{
				this.performanceUpgrade *= this.sparks.performanceRate;
			}
			if (this.ignitionSystem != null)
			{
				this.performanceUpgrade *= this.ignitionSystem.performanceRate;
			}
			this.CalcOptimalFlow();
			if (this.carb != null)
			{
				float flowRatio = this.carb.factoryMaxFlow / this.optimalFlow;
				// Ratios above 1 are mirrored around 1, so oversizing costs as much as
				// undersizing: 1.2 becomes 0.8, 1.1 becomes 0.9, and the Max below raises 0.6 to
				// 0.8.
				flowRatio = ((!(flowRatio > 1f)) ? flowRatio : (1f - (flowRatio - 1f)));
				this.carbFlowProportion = Mathf.Max(this.flowProportionLimit, flowRatio);
			}
			else
			{
				this.carbFlowProportion = 1f;
			}
			if (this.ignitionSystem == null || this.fuel == null || this.carb == null)
			{
				this.inited = false;
			}
			// Publishes the reset state straight away so that the new frame does not hold stale
			// engine values.
			this.UpdateFrame(base.car.newFrame);
		}

		private void CalcOptimalFlow()
		{
			// Treats displacement as cubic centimetres (× 0.0610237 gives cubic inches) in the
			// carburetor CFM formula CID × RPM / 3456; e.g. 5000 cc at 6000 RPM gives 305.1 × 6000
			// / 3456 ≈ 529.7, floored to 529.
			this.optimalFlow = Mathf.Floor(this.displacement * 0.061023746f * this.maxRPM / 3456f);
		}

		private void FindMaxTorque()
		{
			if (this.torqueCurve != null && this.torqueCurve.length > 0)
			{
				// The time of the last key becomes maxRPM, so the curve must end at the engine's
				// top RPM.
				Keyframe keyframe = this.torqueCurve[this.torqueCurve.length - 1];
				this.maxRPM = keyframe.time;
				this.maxTorque = 0f;
				for (float sampleRpm = 0f; sampleRpm <= this.maxRPM; sampleRpm += 10f)
				{
					float sampleTorque = this.torqueCurve.Evaluate(sampleRpm);
					// A strict comparison keeps the earliest RPM when the peak is flat.
					if (sampleTorque > this.maxTorque)
					{
						this.bestRPM = sampleRpm;
						this.maxTorque = sampleTorque;
					}
				}
				Transform superchargerNode = VFactory.FindComponentInChild(base.transform, "Supercharger");
				if (superchargerNode != null)
				{
					Supercharger superchargerPart = superchargerNode.gameObject.GetComponent<Supercharger>();
					if (superchargerPart != null)
					{
						// Peak torque is then raised by the supercharger overboost and by each
						// child part's performance rate, so maxTorque is the upgraded peak that
						// CalculateTorque clamps against.
						this.maxTorque *= 1f + superchargerPart.maxOverboost;
					}
				}
				Transform manifoldNode = VFactory.FindComponentInChild(base.transform, "ExhaustManifold");
				if (manifoldNode != null)
				{
					ExhaustManifold manifoldPart = manifoldNode.GetComponent<ExhaustManifold>();
					if (manifoldPart != null)
					{
						// Also replaces the car-level manifold reference with this engine's own
						// child and recalculates its power before reading its rate.
						this.exhaustmanifold = manifoldPart;
						manifoldPart.RecalculatePower();
						this.maxTorque *= this.exhaustmanifold.ExhaustSystemPerformanceRate;
					}
				}
				Transform airFilterNode = VFactory.FindComponentInChild(base.transform, "AirFilter");
				if (airFilterNode != null)
				{
					AirFilter airFilterPart = airFilterNode.gameObject.GetComponent<AirFilter>();
					if (airFilterPart != null)
					{
						this.maxTorque *= airFilterPart.performanceRate;
					}
				}
				Transform sparksNode = VFactory.FindComponentInChild(base.transform, "Sparks");
				if (sparksNode != null)
				{
					Sparks sparksPart = sparksNode.gameObject.GetComponent<Sparks>();
					if (sparksPart != null)
					{
						this.maxTorque *= sparksPart.performanceRate;
					}
				}
				Transform ignitionNode = VFactory.FindComponentInChild(base.transform, "Ignition");
				if (ignitionNode != null)
				{
					Ignition ignitionPart = ignitionNode.gameObject.GetComponent<Ignition>();
					if (ignitionPart != null)
					{
						this.maxTorque *= ignitionPart.performanceRate;
					}
				}
			}
		}

		private void FixedUpdate()
		{
			if (!base.inited)
			{
				return;
			}
			VFrame oldFrame = base.car.oldFrame;
			bool hasCarb = this.carb != null;
			// Reads from the previous frame so that every part in this step sees the same inputs.
			float modifierCarb = oldFrame.modifierCarb;
			// Zeroed each step; the state branches then set or add to it.
			this.brakeTorque = 0f;
			// Free power must come first because CalculatePower multiplies it.
			this.CalculateFreePower();
			this.CalculatePower();
			this.ApplySmoke();
			switch (this.state)
			{
			case MotorState.Start:
				if (oldFrame.switchIgnition)
				{
					// Only when there is less than 3 of fuel does this draw 0–9; over 8 halves the
					// cranking RPM, and over 5 makes a caught start stall at once.
					int startRoll = (!(oldFrame.fuelAmount < 3f)) ? 0 : Random.Range(0, 10);
					// Each roll draws from 0 up to that part's shortfall, so a part at 1 never
					// triggers its cut; e.g. a carb modifier of 0.5 draws from 0 to 0.5 and
					// applies the 0.8 cut only above 0.35.
					float carbRoll = Random.Range(0f, 1f - modifierCarb);
					float wearRoll = Random.Range(0f, 1f - this.Modifier);
					float ignitionRoll = Random.Range(0f, 1f - oldFrame.currentIgnition);
					float heatRoll = Random.Range(0f, this.temperature / this.maxTemperature);
					if (this.starter != null)
					{
						this.rpm = oldFrame.rpmStarter;
						this.rpm = ((startRoll <= 8) ? this.rpm : (this.rpm * 0.5f));
						this.rpm = ((ignitionRoll <= 0.45f) ? this.rpm : (this.rpm * 0.85f));
						this.rpm = ((wearRoll <= 0.3f) ? this.rpm : (this.rpm * 0.8f));
						this.rpm = ((carbRoll <= 0.35f) ? this.rpm : (this.rpm * 0.8f));
						this.rpm = ((heatRoll <= 0.5f) ? this.rpm : (this.rpm * 0.7f));
						this.torque = 0f;
						this.brakeTorque = 1000f;
						// Full torque on the first cranking step after Stop, then on steps where
						// the tick counter is a multiple of 3; other steps brake with 1000.
						if (this.prevState == MotorState.Stop || this.tick++ % 3 == 0)
						{
							this.torque = this.maxTorque;
							this.brakeTorque = 0f;
						}
					}
					// The engine catches once cranking reaches minRPM + 500 with ignition current,
					// fuel and a carb.
					if (this.rpm >= this.minRPM + 500f && oldFrame.currentIgnition > 0f && oldFrame.fuelAmount > 0f && hasCarb)
					{
						this.state = MotorState.Idle;
						if (this.startSFX != null)
						{
							this.startSFX.loop = false;
							this.startSFX.pitch = 1f;
							this.startSFX.Play();
						}
						this.UpdateAudio();
						// Queues an internal command delayed by 85% of the start clip length, or
						// with no delay when there is no clip.
						base.car.Event(UpdateCommand.InternalCommand, 3f, (this.startSFX != null) ? (this.startSFX.clip.length * 0.85f) : 0f, VComponent.All, SubSystem.None);
						base.car.Event(UpdateCommand.Notify, 2f, 0f, VComponent.All, SubSystem.None);
						if (startRoll > 5)
						{
							this.state = MotorState.Stop;
							base.car.Ignition = false;
						}
					}
				}
				else
				{
					this.state = MotorState.Stop;
				}
				break;
			case MotorState.Idle:
				// Stalls only under Player, Stop or Parking AI modes; the early return skips the
				// temperature update, the prevState update and the frame write for this step.
				if ((this.Power == 0f || !oldFrame.switchIgnition || oldFrame.currentIgnition == 0f || this.rpm < this.minRPM || oldFrame.fuelAmount == 0f) && (base.car.AiMode == AIMode.Player || base.car.AiMode == AIMode.Stop || base.car.AiMode == AIMode.Parking))
				{
					this.state = MotorState.Stop;
					base.car.Ignition = false;
					return;
				}
				else
				{
					// RPM is computed before torque because CalculateTorque reads the new rpm,
					// freeRPM, absRPM and load.
					this.CalculateRPM();
					this.CalculateTorque();
					if (this.prevState == MotorState.Start)
					{
						base.car.Event(UpdateCommand.Notify, 3f, 0f, VComponent.All, SubSystem.None);
						if (this.idleSFX != null && !this.idleSFX.isPlaying)
						{
							this.StartIdleSound();
						}
					}
					this.UpdateAudio();
					// Wear runs when the tick counter hits a multiple of 2000; temperature × 100
					// indexes the wear curve, and wear grows with car RPM.
					if (this.tick++ % 2000 == 0)
					{
						float tempWear = this.tempWearCurve.Evaluate(this.temperature * 100f);
						if (this.modifier > 0.1f)
						{
							base.modifier -= base.car.RPM * 3E-07f * tempWear * Time.fixedDeltaTime;
						}
					}
				}
				break;
			case MotorState.Stop:
				// Notifies only on the step where the engine has just stopped.
				if (this.prevState == MotorState.Start || this.prevState == MotorState.Idle)
				{
					base.car.Event(UpdateCommand.Notify, 5f, 0f, VComponent.All, SubSystem.None);
				}
				if (this.idleSFX != null && this.idleSFX.isPlaying)
				{
					this.idleSFX.Stop();
				}
				this.rpm = 0f;
				this.torque = 0f;
				// Added rather than assigned, so a stopped engine resists turning with its full
				// peak torque.
				this.brakeTorque += this.maxTorque;
				this.freeRPM = 0f;
				break;
			}
			this.UpdateTemperature();
			this.prevState = this.state;
			this.UpdateFrame(base.car.newFrame);
		}

		/// <summary>
		/// Copies the engine outputs into the given frame; Init and FixedUpdate pass car.newFrame.
		/// </summary>
		private void UpdateFrame(VFrame frame)
		{
			frame.modifierEngine = this.modifier;
			frame.stateMotor = this.state;
			frame.rpmMotor = this.rpm;
			frame.rpmMotorMax = this.maxRPM;
			frame.rpmMotorFree = this.freeRPM;
			frame.rpmMotorAbs = this.absRPM;
			frame.rpmMotorBest = this.bestRPM;
			frame.torqueMotor = this.torque;
			frame.brakeTorqueMotor = this.brakeTorque;
			frame.powerFreeMotor = this.freePower;
			frame.powerMotor = this.power;
			frame.fuelEconomy = this.fuelEconomy;
			frame.isRunningMotor = this.IsRunning;
			frame.tempMotor = this.temperature;
			frame.loadMotor = this.load;
		}

		private void StartIdleSound()
		{
			if (this.state != MotorState.Idle || this.RPM == 0f)
			{
				if (this.idleSFX != null && this.idleSFX.isPlaying)
				{
					this.idleSFX.Stop();
				}
			}
			else if (this.idleSFX != null)
			{
				this.idleSFX.loop = true;
				this.idleSFX.pitch = 0f;
				// Pitch starts at 0 and volume follows the temperature ratio until UpdateAudio
				// sets the live values.
				this.idleSFX.volume = VComp.sfxVolume * this.idleSfxOwnVolume * (this.temperature / this.maxTemperature);
				this.idleSFX.Play();
			}
		}

		private void UpdateAudio()
		{
			if (this.ignitionSystem.IsOn)
			{
				// Weaker power means more distortion, capped at 0.8; e.g. Power 0.6 gives 0.4, and
				// without an exhaust manifold it is a fixed 0.9.
				float value = Mathf.Clamp(1f - this.Power, 0f, 0.8f);
				if (this.idleFilter != null)
				{
					this.idleFilter.distortionLevel = ((this.exhaustmanifold == null) ? 0.9f : value);
				}
				if (this.startFilter != null)
				{
					this.startFilter.distortionLevel = ((this.exhaustmanifold == null) ? 0.9f : value);
				}
				if (this.idleSFX != null)
				{
					if (!this.idleSFX.isPlaying)
					{
						this.idleSFX.Play();
					}
					// E.g. with maxRPM 6000, limitRPM is 9600 and 1920 RPM gives pitch 0.4 + 0.2 ×
					// 2 = 0.8.
					this.idleSFX.pitch = 0.4f + this.rpm / this.limitRPM * 2f;
					this.idleSFX.volume = (this.rpm / this.limitRPM * 0.5f + 0.5f * this.carb.mixture) * VComp.sfxVolume * this.idleSfxOwnVolume * (1f + this.temperature / this.maxTemperature);
				}
			}
		}

		/// <summary>
		/// Moves fromRPM one physics step toward toRPM and returns the clamped result. Example:
		/// 1000 to 3000 at rpmPerSec 3000 with load 0, an upgrade and curve of 1, Power 1 and a
		/// 0.02 s step gives changeTime 0.333, fraction 0.06 and a result of 1120.
		/// </summary>
		private float NormalizeRPM(float fromRPM, float toRPM, float max, float load = 0f)
		{
			float changeTime = Mathf.Abs((toRPM - fromRPM) / this.rpmPerSec) / 2f;
			if (this.rpm > toRPM)
			{
				// Falling RPM takes 1.5 times as long, or 0.6 times when the ignition RPM limiter
				// is active.
				changeTime *= ((!this.ignitionSystem.isLimitRPM) ? 1.5f : 0.6f);
			}
			// Maps load -1..1 onto 0..1, so the change time ranges from half (load -1) to 1.5
			// times (load 1).
			float t = (load + 1f) / 2f;
			changeTime = Mathf.Lerp(changeTime * 0.5f, changeTime * 1.5f, t) / this.performanceUpgrade;
			changeTime /= this.rpmCurve.Evaluate(Mathf.Clamp(fromRPM / 1000f, 0f, this.MaxRPM / 1000f));
			toRPM = Mathf.Lerp(fromRPM, toRPM, this.Power * Time.fixedDeltaTime / changeTime);
			// A player with a manual clutch can drag RPM to 0; AI or auto-clutch cars are held at
			// minRPM.
			float minAllowedRpm = (base.car.AiMode != AIMode.Player || VFactory.useAutoClutch) ? this.minRPM : 0f;
			float carbRoll = 0f;
			float wearRoll = 0f;
			float ignitionRoll = 0f;
			// Random cuts apply only to parts below 0.8, and each one that fires reduces the
			// target to 70%.
			if (this.carb.Modifier < 0.8f)
			{
				carbRoll = Random.Range(0f, 1f - base.car.oldFrame.modifierCarb);
			}
			if (base.modifier < 0.8f)
			{
				wearRoll = Random.Range(0f, 1f - this.Modifier);
			}
			if (this.ignitionSystem.Current < 0.8f)
			{
				ignitionRoll = Random.Range(0f, 1f - base.car.oldFrame.currentIgnition);
			}
			toRPM = ((wearRoll <= 0.3f) ? toRPM : (toRPM * 0.7f));
			toRPM = ((carbRoll <= 0.3f) ? toRPM : (toRPM * 0.7f));
			toRPM = ((ignitionRoll <= 0.45f) ? toRPM : (toRPM * 0.7f));
			return Mathf.Clamp(toRPM, minAllowedRpm, max);
		}

		private void CalculateRPM()
		{
			VFrame oldFrame = base.car.oldFrame;
			this.load = 0f;
			// E.g. maxRPM 6000, freePower 1 and mixture 0.9 give an absRPM of 5400.
			this.absRPM = this.maxRPM * this.freePower * oldFrame.mixtureCarb;
			if (this.ignitionSystem.cutoffRPM > 0f && this.ignitionSystem.cutoffRPM < this.rpm)
			{
				// Above the ignition cutoff, the target stays at least 10 below the current RPM so
				// that revs fall.
				this.absRPM = Mathf.Min(this.rpm - 10f, this.absRPM);
			}
			this.freeRPM = this.NormalizeRPM(this.rpm, this.absRPM, this.absRPM, this.load);
			float a = this.freeRPM;
			if (this.clutch != null)
			{
				float clutchRpm = (oldFrame.rpmClutch >= 0f) ? oldFrame.rpmClutch : 0f;
				// E.g. freeRPM 3000 with a clutch at 1500 gives a load of 0.5; a clutch at 4500
				// gives -0.5, which is engine braking.
				this.load = 1f - clutchRpm / this.freeRPM;
				this.load = Mathf.Clamp(this.load, -1f, 1f);
				this.clutch.FreeRPM = this.freeRPM;
				// With a clutch, engine RPM follows the clutch up to limitRPM; without one, it
				// stays at freeRPM.
				a = this.NormalizeRPM(this.rpm, this.clutch.RPM, this.limitRPM, this.load);
			}
			this.rpm = a;
		}

		private void CalculateTorque()
		{
			// Below minRPM the engine gives no torque and brakes with half its peak.
			if (this.rpm >= this.minRPM && this.freeRPM >= this.minRPM)
			{
				VFrame oldFrame = base.car.oldFrame;
				float clampedRpm = Mathf.Clamp(this.rpm, 0f, this.maxRPM);
				// temperature × 0.01 indexes the performance curve, unlike the × 100 used for the
				// wear curve.
				this.torque = this.torqueCurve.Evaluate(clampedRpm) * this.tempPerformanceCurve.Evaluate(this.temperature * 0.01f) * this.power * this.performanceUpgrade * oldFrame.mixtureCarb * VFactory.powerDistributionFactor;
				if (this.rpm > this.absRPM)
				{
					float f = (this.rpm - this.absRPM) / 200f;
					// Torque fades linearly to 25% over 200 RPM of overrun, then stays there; e.g.
					// 100 over gives 0.625.
					this.torque *= Mathf.Lerp(1f, 0.25f, f);
					this.brakeTorque = (this.maxTorque - this.torque) * (this.rpm / this.absRPM) * 0.02f;
				}
				else
				{
					if (this.load < 0f)
					{
						// Negative load turns part of the torque into braking; e.g. load -0.5
						// halves torque and brakes with the other half.
						this.brakeTorque = this.torque * -this.load;
						this.torque *= 1f + this.load;
					}
					this.torque = Mathf.Clamp(this.torque, 0f, this.maxTorque);
					this.brakeTorque = Mathf.Clamp(this.brakeTorque, 0f, this.maxTorque);
				}
			}
			else
			{
				this.torque = 0f;
				this.brakeTorque = this.maxTorque * 0.5f;
			}
		}

		private void CalculateFreePower()
		{
			if (this.state == MotorState.Start || this.state == MotorState.Idle)
			{
				if (base.car != null && this.fuel != null && this.ignitionSystem != null && this.ignitionSystem.Current > 0f && this.ignitionSystem.IsOn)
				{
					// Maps ignition current c to (3 + c) / 4 while cranking or idling with fuel
					// and ignition on; e.g. c 0.2 gives 0.8, and any other case gives 0.
					this.freePower = (3f + this.ignitionSystem.Current) * 0.25f;
					return;
				}
			}
			this.freePower = 0f;
		}

		private void CalculatePower()
		{
			// Here a missing oil or manifold part counts as 0.75, unlike 1 in OfflinePower, and no
			// ignition gives zero power.
			float oilFactor = (this.oil == null) ? 0.75f : ((3f + this.oil.Power) * 0.25f);
			float manifoldFactor = (this.exhaustmanifold == null) ? 0.75f : ((3f + this.exhaustmanifold.AccumulatedModifier) * 0.25f);
			float ignitionFactor = (this.ignitionSystem == null) ? 0f : ((3f + this.ignitionSystem.Current) * 0.25f);
			this.power = this.freePower * oilFactor * manifoldFactor * ignitionFactor * this.carbFlowProportion * base.modifier;
		}

		private void UpdateTemperature()
		{
			// The ratio of the step to a 60 Hz step; dividing by it makes the heat-up lerp factor
			// dt × 3 / stepScale a constant 0.05.
			float stepScale = Time.fixedDeltaTime * 60f;
			float targetTemp = this.temperature;
			if (this.rpm > 0f && this.state == MotorState.Idle)
			{
				float wearFactor = (this.modifier != 1f) ? (1f + (1f - this.modifier)) : 1f;
				float oilWearFactor = (this.oil.Modifier != 1f) ? (1f + (1f - this.oil.Modifier)) : 1f;
				// Full oil gives a factor of 1; each unit missing adds 1, so 2 short triples the
				// heat input.
				float oilShortage = this.maxOilAmount - this.oil.Amount + 1f;
				targetTemp += this.rpm * this.oil.viscosity * wearFactor * oilWearFactor * oilShortage;
				// Past 85% of wear-scaled maxRPM, the target grows by 1 - hotRpm/rpm; e.g. hotRpm
				// 5100 at 6000 RPM gives × 1.15.
				float hotRpm = this.maxRPM * this.modifier * 0.85f;
				if (this.rpm >= hotRpm)
				{
					targetTemp *= 1f + (1f - hotRpm / this.rpm);
				}
				this.temperature = Mathf.Lerp(this.temperature, targetTemp, Time.fixedDeltaTime * 3f / stepScale);
			}
			else if (this.temperature > this.minTemperature)
			{
				// A stopped engine cools by a fixed amount per step and returns early, so the
				// water cooling, damage and blow checks are skipped.
				this.temperature -= 0.01f / stepScale;
				return;
			}
			if (this.water != null && this.water.Amount > 0f)
			{
				// Weighted average with the engine weighted by oil amount and the water by 1, then
				// blended by oil level, wear and displacement (the factor is clamped to 1..2).
				targetTemp = (this.temperature * this.oil.Amount + this.water.Temperature) / (this.oil.Amount + 1f);
				targetTemp = Mathf.Lerp(this.temperature, targetTemp, this.oil.Amount * this.modifier / this.maxOilAmount * Mathf.Clamp(this.displacement / 3800f, 1f, 2f));
				this.temperature = Mathf.Lerp(targetTemp, this.temperature, Time.fixedDeltaTime * 0.1f);
			}
			this.temperature = Mathf.Clamp(this.temperature, this.minTemperature, this.maxTemperature);
			if (this.temperature > this.damageTemp)
			{
				// Wear grows with temperature once it passes damageTemp.
				base.modifier -= this.temperature / this.maxTemperature * 0.01f * Time.fixedDeltaTime;
			}
			if (this.temperature >= this.maxTemperature)
			{
				this.BlownEngine();
			}
		}

		public void ResetSmokeEmission()
		{
			// Only acts when smoke is playing: it refreshes the cached emission module and stops
			// the system.
			if (this.smoke != null && this.smoke.isPlaying)
			{
				this.smokeEmission = this.smoke.emission;
				ParticleSystem.MinMaxCurve rateOverTime = this.smokeEmission.rateOverTime;
				rateOverTime.constantMax = 0f;
				rateOverTime.constantMin = 0f;
				this.smoke.Stop();
			}
		}

		private void BlownEngine()
		{
			// The first blow drops the modifier to maxRepairDamage + 0.1; later calls at full heat
			// take 0.01 more each until maxDamage.
			float blownModifier = this.maxRepairDamage + 0.1f;
			if (this.blownSFX != null)
			{
				this.blownSFX.loop = false;
				this.blownSFX.pitch = 1f;
				this.blownSFX.Play();
			}
			// Smoke restarts only when stopped, with blownSmokeTime seconds to run.
			if (this.smoke != null && this.smoke.isStopped)
			{
				this.ResetSmokeEmission();
				this.smokeTime = this.blownSmokeTime;
				this.smoke.Play();
			}
			if (this.modifier > blownModifier)
			{
				base.modifier = blownModifier;
			}
			else if (this.modifier > this.maxDamage)
			{
				base.modifier -= 0.01f;
			}
			this.state = MotorState.Stop;
		}

		private void ApplySmoke()
		{
			if (this.smoke != null && this.smoke.isPlaying)
			{
				this.smokeTime -= Time.fixedDeltaTime;
				if (this.smokeTime < 0f)
				{
					this.smokeTime = 0f;
					this.smoke.Stop();
				}
				else
				{
					ParticleSystem.MinMaxCurve rateOverTime = this.smokeEmission.rateOverTime;
					float rate = Mathf.Lerp(10f, 100f, this.smokeTime / this.maxSmokeTime);
					rateOverTime.constantMax = rate;
					rateOverTime.constantMin = rate;
					this.smokeEmission.rateOverTime = rateOverTime;
				}
			}
		}

		/// <summary>
		/// Applies the global volume times each clip's own volume; UpdateAudio overwrites the idle
		/// volume while running.
		/// </summary>
		public override void OnSFXVolumeChanged(float volume)
		{
			if (this.idleSFX != null)
			{
				this.idleSFX.volume = volume * this.idleSfxOwnVolume;
			}
			if (this.startSFX != null)
			{
				this.startSFX.volume = volume * this.startSfxOwnVolume;
			}
			if (this.stopSFX != null)
			{
				this.stopSFX.volume = volume * this.stopSfxOwnVolume;
			}
			if (this.blownSFX != null)
			{
				this.blownSFX.volume = volume * this.blownSFXOwnVolume;
			}
		}

		protected override void InternalCommand(InternalCommandType command)
		{
			if (command == InternalCommandType.MotorStarted)
			{
				// StartIdleSound starts the loop only in Idle with nonzero RPM, and otherwise
				// stops it.
				this.StartIdleSound();
			}
		}

		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[displacement]", $"{this.displacement:F0}");
			str = str.Replace("[type]", base.GetLabelForDetailedInfo($"distribution.{this.distribution.ToString()}"));
			// Parts that were never initialised compute peak torque and flow lazily, so detail
			// text works for loose parts too.
			if (this.maxTorque == 0f)
			{
				this.FindMaxTorque();
			}
			// Before Init it shows nominal figures; after Init it scales them by OfflinePower.
			str = str.Replace("[power]", $"{((!base.Inited) ? this.HP : this.ActualHP):F0}");
			str = str.Replace("[torque]", $"{((!base.Inited) ? this.maxTorque : (this.maxTorque * this.OfflinePower)):F0}");
			if (this.optimalFlow == 0f)
			{
				this.CalcOptimalFlow();
			}
			str = str.Replace("[optimalflow]", $"{this.optimalFlow.ToString():F0}");
			return str;
		}

		protected override Compatibility InternalCheckCompatibility(VComp comp)
		{
			// Checks only against a frame: a V-type midpipe with an inline manifold, or the
			// reverse, reports Manifold; with no midpipe or manifold the result is Compatible.
			if (comp.Id == VComponent.Frame)
			{
				ExhaustManifold componentInChildren = base.transform.GetComponentInChildren<ExhaustManifold>();
				if (comp.Car != null)
				{
					ExhaustMidpipe exhaustMidpipe = (ExhaustMidpipe)comp.Car.Get("ExhaustMidpipe", "Root");
					if (exhaustMidpipe != null && componentInChildren != null)
					{
						switch (componentInChildren.distribution)
						{
						case Motor.Distributions.L4:
						case Motor.Distributions.L6:
							if (exhaustMidpipe.forV)
							{
								return Compatibility.Manifold;
							}
							break;
						case Motor.Distributions.V6:
						case Motor.Distributions.V8:
							if (!exhaustMidpipe.forV)
							{
								return Compatibility.Manifold;
							}
							break;
						}
					}
				}
				return Compatibility.Compatible;
			}
			return Compatibility.Incompatible;
		}
	}
}
