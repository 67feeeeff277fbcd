/*
 * Simulates one tire on a Unity WheelCollider: it picks friction curves by tire type and width,
 * then re-tunes the collider's stiffness every grounded frame from the surface, camber, steering,
 * temperature, pressure and wear. Init finds the Rim, Hub and anti-roll bar, copies the curves to
 * the collider through Reset and sets the collider radius from pressure. Update then runs
 * UpdateTire, which calls UpdateGrip, and afterwards the smoke, skidmark, dirt and sound updates,
 * all from the suspension hit's slip values. Air temperature, pressure and volume are linked like
 * a gas (airP = airR*airT/airV), so heating from slip raises pressure. Heat, high pressure or wear
 * past maxDamage flattens the tire.
 */
using UnityEngine;
using System;
using JALVIVIK.SurfaceMap;
namespace JALVIVIK.Vehicle{
	public class Tire: VComp {
		
		/// <summary>
		/// Chooses the friction curve set in InitByType and the per-surface multipliers in
		/// UpdateTire. Street and offroad share one curve set, and slick and drag share the other.
		/// </summary>
		public enum TireType{
			
			street,
			slick,
			offroad,
			drag

		}

		/// <summary>
		/// Scales the 0..1 pressure to airP. For example, pressure 0.8 gives airP 3.2. UpdateGrip
		/// also uses it in the burst threshold.
		/// </summary>
		public const float MAX_PRESSURE= 4f;
		/// <summary>
		/// Upper clamp for surface cooling. InitBySize also uses it as the reference width of 200.
		/// </summary>
		public const float MAX_TEMP = 200f;
		public const float MIN_TEMP = 30f;

		[SerializeField]
		protected TireType type= TireType.street;

		private float brakeTorque= 0f;

		public AudioSource sandSFX;
		public AudioSource sandSlipSFX;
		public AudioSource tarmacSFX;
		public AudioSource tarmacSlipSFX;
		public AudioSource dirtSFX;
		public AudioSource dirtSlipSFX;
		public AudioSource grassSFX;
		public AudioSource grassSlipSFX;
		
		
		/// <summary>
		/// Applied as the local scale of the "3D" child on left-side hubs; right-side hubs get
		/// Vector3.one.
		/// </summary>
		public Vector3 mirroringScale= Vector3.one;


		
		public float wheelSFXOwnVolume= 1f;
		public float slideLimit= 1.5f;
		
		public float radius= 0.33f;
		/// <summary>
		/// Must equal a rim's R for InternalCheckCompatibility to return Compatible.
		/// </summary>
		public float R= 17f;
		public float width= 200f;
		public float wallHeightRatio= 40f;
		
		private float frontCurveExtremumSlip= 0.4f;			// The slip (x) value of the peak  of the force curve.
		private float frontCurveExtremumValue= 1f;			// The force (y) at the peak  of the force curve.
		private float frontCurveAsymptoteSlip= 0.8f;			// The slip (x) value of the curve's  large x asymptote.
		private float frontCurveAsymptoteValue= 0.5f;		// The force (y) approached as x tends  to infinity.
		private float frontCurveStiffness= 1f;				// Multiplier for the extremumValue, final stiffness  is extremum value * stiffness.
		
		private float sideCurveExtremumSlip= 0.2f;			// The slip (x) value of the peak  of the force curve.
		private float sideCurveExtremumValue= 1f;			// The force (y) at the peak  of the force curve.
		private float sideCurveAsymptoteSlip= 0.5f;			// The slip (x) value of the curve's  large x asymptote.
		private float sideCurveAsymptoteValue= 0.75f;		// The force (y) approached as x tends  to infinity.
		private float sideCurveStiffness= 1f;				// Multiplier for the extremumValue, final stiffness  is extremum value * stiffness.
		
		[SerializeField]
		private float pressure= 0.8f;

		/// <summary>
		/// Captured once in InitBySize, on the first call where it is still zero. UpdateTire starts
		/// from this value every grounded frame, so the surface and camber multipliers never
		/// compound.
		/// </summary>
		private float defFrontCurveStiffness;
		private float defSideCurveStiffness;
		
		public AnimationCurve pressureCurve;
		/// <summary>
		/// Cached pressureCurve value at the current pressure, refreshed by Reset and
		/// UpdateWheelHeight. It drives wheel height, brake torque and the camber blend.
		/// </summary>
		private float pCurve;
		
		public AnimationCurve pressureFrictionCurve;
		
		public AnimationCurve slipTempCurve;
		public AnimationCurve tempGripCurve;
		public AnimationCurve pressureGripCurve;
		public AnimationCurve wearGripCurve;
		
		private float defPressure= 0f;
		
		private SurfaceType surfaceType;
		
		private float surfaceTemp;
		
		/// <summary>
		/// Gas-like state: airT is air temperature, airV volume, airP pressure and airR a constant
		/// of 1. Whenever pressure is set from outside, airV is recomputed so UpdateGrip can derive
		/// the new pressure from temperature alone.
		/// </summary>
		private float airT;
		private float airV;
		private float airP;
		private float airR;
		
		private float surfaceGrip;
		public float maxBumpscale;
		public float minBumpScale;
		
        private float minHeight= 0.03f;
		
		private Material mat;
		
		public ParticleSystem burnoutSmoke;
		public ParticleSystem burnoutSmoke2;
		private ParticleSystem.EmissionModule burnoutSmokeEmission;
		private ParticleSystem.EmissionModule burnoutSmoke2Emission;
		public ParticleSystem slipSmoke;
		private ParticleSystem.EmissionModule slipSmokeEmission;
		public ParticleSystem dirtSmoke;
		private ParticleSystem.EmissionModule dirtSmokeEmission;
		
		private Rim rim;
		private Hub hub;
		
		private AntiRollBar antiroll;
		
		private WheelCollider wheelC;
		
		private WheelFrictionCurve sf;
		private WheelFrictionCurve ff;
		
		
		/// <summary>
		/// Static, so every tire shares one "Skidmarks" parent that carries the SkidmarkManager.
		/// The first tire to finish Init creates it.
		/// </summary>
		private static Transform skidmarks;
		
		private Skidmark skidmark;

		private JALVIVIK.SurfaceMap.SurfaceMap surfaceMap;
		/// <summary>
		/// Surface whose sounds are loaded in sfx and sfxSlip. UpdateAudiosources swaps the pair
		/// only when surfaceType differs from it.
		/// </summary>
		private SurfaceType previousAudioSet;
		
		public float dampingRatio;
		
		private float actualSideSlip;
		private float actualForwardSlip;
		
		/// <summary>
		/// Set to 1 + camber/20 from the suspension. For example, camber -2 gives 0.9. UpdateTire
		/// multiplies and divides stiffness by it.
		/// </summary>
		private float camberRatio;
		
		private AudioSource sfx;
		private AudioSource sfxSlip;
		
		private bool burnout;
		
		private int tick2;

		/// <summary>
		/// Wear for the current frame only: Update zeroes it, UpdateGrip adds to it, and Update
		/// then subtracts it from modifier.
		/// </summary>
		private float wear;
		
		public TireType Type{ get{ return type; } }
		public float BrakeTorque{ get{ return brakeTorque; } }
		/// <summary>
		/// Reports false until the hub exists and is inited, so front/rear decisions made earlier
		/// treat the tire as rear.
		/// </summary>
		public bool IsFront{
			get{
				if(hub!=null && hub.Inited){
					return hub.IsFront;
				}
				return false;
			}
		}
		public bool IsLeft{
			get{ 
				if(hub!=null && hub.Inited){
					return hub.IsLeft;
				}
				return false;
			}
		}
		
		public float Pressure{
			get{
				return pressure;
			}
			// Clamps to 0..1, then rebuilds airP and the matching airV at the current airT. For
			// example, pressure 0.8 at airT 30 gives airP 3.2 and airV 9.375. A zero pressure
			// leaves airV unchanged.
			set{
				pressure= Mathf.Clamp01(value);
				
				airP= pressure*MAX_PRESSURE;
				
				if(airP!=0f){
					airV= airT*airR/airP;
				}
			}
		}
		
		public float DefaultPressure{ get{ return defPressure; } }
		
		public SurfaceType SurfaceType{
			get{
				return surfaceType;
			}
			set{
				if(value!=surfaceType){
					surfaceType= value;
				}
			}
		}
		public float SurfaceTemperature{ get{ return surfaceTemp; } set{ surfaceTemp= value; } }
		public float AirTemperature{ get{ return airT; } }
		public float AirPressure{ get{ return airP; } }
		
		public float SurfaceGrip{ get{ return surfaceGrip; } }
		
		public WheelCollider WheelC{ get{ return wheelC; } }
		public float ActualSideSlip{ get{ return actualSideSlip; } }
		public float ActualForwardSlip{ get{ return actualForwardSlip; } }
		
		/// <summary>
		/// Reset-then-wire order: every runtime value is reset first, and the part lookups, curve
		/// setup and collider writes happen only when base.Init left the component inited.
		/// </summary>
		public override void Init(){
			base.Init();
			
			surfaceMap= null;
			
			hub= null;
			rim= null;
			antiroll= null;
			
			sfx= null;
			sfxSlip= null;
			
			// Keeps the pressure seen on the first Init as the default for Refill. Later Inits
			// don't overwrite it.
			if(defPressure==0f){
				defPressure= pressure;
			}
            
			actualSideSlip= 0f;
			actualForwardSlip= 0f;
			
			burnout= false;
			dampingRatio= 1f;
			
			camberRatio= 1f;
			
			surfaceGrip= 1f;
			
			airR= 1f;
			airT= MIN_TEMP;
			surfaceTemp= MIN_TEMP;
			
			airP= pressure*MAX_PRESSURE;
			airV= airR*airT/airP;
			
			// When base.Init did not mark the part inited, only the values above are reset and no
			// lookups are made.
			if(!inited){
				return;
			}
			
			surfaceMap= (JALVIVIK.SurfaceMap.SurfaceMap)FindObjectOfType(typeof(JALVIVIK.SurfaceMap.SurfaceMap));
			
			rim= (Rim)VFactory.FindComponentUp("Rim", transform, false);

			if(rim!=null){
				wheelC= rim.wheel;
				// The collider mass is the rim mass plus this tire's mass.
				wheelC.mass= rim.mass+mass;
			}else{
				wheelC= null;
			}
			
			hub= (Hub)VFactory.FindComponentUp("Hub", transform, false);
			
			if(hub!=null){
				Transform _3D= VFactory.FindChild(transform, "3D");
				
				if(_3D!=null){
					_3D.localScale= hub.IsLeft ? mirroringScale : Vector3.one;
					
					Transform flipper= _3D.GetChild(0);
					
					if(flipper!=null){
						Transform mesh= flipper.GetChild(0);
						
						// Renderer.material returns a per-renderer instance, so bump changes
						// affect only this tire. It is taken only in play mode.
						if(mesh!=null && Application.isPlaying){
							MeshRenderer mr= mesh.gameObject.GetComponent<MeshRenderer>();
							
							if(mr!=null){
								mat=mr.material;
							}
						}
					}
				}
				
				// The anti-roll bar comes from the front or rear mount, depending on the hub's
				// side. InitBySize reads it, so this lookup must run first.
				if(hub.IsFront){
					antiroll= (AntiRollBar)car.Get("AntiRollBar", "AntiRollBarMountF");
				}else{
					antiroll= (AntiRollBar)car.Get("AntiRollBar", "AntiRollBarMountR");
				}
				
				if(hub.suspension!=null){
					camberRatio= 1f+(hub.suspension.camber/20f);
				}
			}
			
			// Order matters here: the type curves, then the size scaling, then Reset to push them
			// to the collider, then the radius from pressure.
			InitByType();
			InitBySize();
			
			Reset();
			
			UpdateWheelHeight();
			
			if(skidmarks==null){
				skidmarks= new GameObject("Skidmarks").transform;
				skidmarks.gameObject.AddComponent<SkidmarkManager>();
			}
			
			InitSmoke();
			UpdateBumpScale();
			
			// Clears inited when any required part is missing. Update checks inited and then skips
			// the tire entirely.
			if(hub==null || hub.suspension==null || rim==null || !inited || wheelC==null){	
				inited= false;
			}
		}
		
		

		/// <summary>
		/// Sets the peak and sliding points of both friction curves. Base stiffness is 1 for every
		/// type, so the differences come from the curve shape and UpdateTire's multipliers.
		/// </summary>
		private void InitByType(){


			
			switch(type){
			
			case TireType.offroad:
			case TireType.street:
				frontCurveExtremumSlip= 0.25f; // slip di traction
				frontCurveExtremumValue= 0.93f; // picco di traction
				frontCurveAsymptoteSlip= 0.73f; // slip di sliding
				frontCurveAsymptoteValue= 0.56f; // valore di sliding
				frontCurveStiffness= 1f; // rigidita' del tire
				
				sideCurveExtremumSlip= 0.35f;
				sideCurveExtremumValue= 0.92f;
				sideCurveAsymptoteSlip= 0.73f;
				sideCurveAsymptoteValue= 0.65f;
				sideCurveStiffness= 1f;
				break;
			case TireType.slick:
			case TireType.drag:
				frontCurveExtremumSlip= 0.14f; // slip di traction
				frontCurveExtremumValue= 1f; // picco di traction
				frontCurveAsymptoteSlip= 0.76f; // slip di sliding
				frontCurveAsymptoteValue= 0.59f; // valore di sliding
				frontCurveStiffness= 1f; // rigidita' del tire
				
				sideCurveExtremumSlip= 0.35f;
				sideCurveExtremumValue= 0.95f;
				sideCurveAsymptoteSlip= 0.76f;
				sideCurveAsymptoteValue= 0.68f;
				sideCurveStiffness= 1f;
				break;
				
			}
			
		}

		private void InitBySize(){

			// Scales stiffness with width around a 200 reference. For example, width 240 gives 1 +
			// 40*0.0005 = 1.02, and width 180 gives 0.99.
			float curve=1f+((width-MAX_TEMP)*0.0005f);
			
			if(antiroll!=null){
				float antirollRatio= (1f-antiroll.antiRollValue)*0.011666667f;
				
				curve*=antirollRatio;
			}
			
			if(defSideCurveStiffness==0f){
				defSideCurveStiffness= sideCurveStiffness;
			}
			
			if(defFrontCurveStiffness==0f){
				defFrontCurveStiffness= frontCurveStiffness;
			}

			
			// These scaled values reach the collider only through Reset. UpdateTire recomputes
			// stiffness from the def values, not from these fields.
			frontCurveStiffness= defFrontCurveStiffness*curve;
			sideCurveStiffness= defSideCurveStiffness*curve;
		}
		
		/// <summary>
		/// Stops each smoke system and caches its emission module, so the Update methods can set
		/// emission rates. The burnout smoke radius follows the collider radius when one exists.
		/// </summary>
		private void InitSmoke(){
			
			if(burnoutSmoke!=null){
				ParticleSystem.ShapeModule shape= burnoutSmoke.shape;
				burnoutSmokeEmission= burnoutSmoke.emission;
				burnoutSmoke.Stop();
				
				if(wheelC!=null){
					shape.radius= wheelC.radius;
				}else{
					shape.radius= radius;
				}
				
			}
			
			
			if(burnoutSmoke2!=null){
				burnoutSmoke2Emission= burnoutSmoke2.emission;
				burnoutSmoke2.Stop();
			}
			
			if(slipSmoke!=null){
				slipSmoke.Stop();
				slipSmokeEmission= slipSmoke.emission;
			}
			
			if(dirtSmoke!=null){
				dirtSmoke.Stop();
				dirtSmokeEmission= dirtSmoke.emission;
			}
			
		}
		
		/// <summary>
		/// Copies both friction structs from the collider, overwrites every curve field, and
		/// assigns them back. WheelFrictionCurve is a struct, so edits have no effect until
		/// reassigned.
		/// </summary>
		public void Reset(){
			
			if(wheelC!=null){
				sf= wheelC.sidewaysFriction;
				ff= wheelC.forwardFriction;
			}

			ff.asymptoteSlip= frontCurveAsymptoteSlip;
			ff.asymptoteValue= frontCurveAsymptoteValue;
			ff.extremumSlip= frontCurveExtremumSlip;
			ff.extremumValue= frontCurveExtremumValue;
			ff.stiffness= frontCurveStiffness;
			
			sf.asymptoteSlip= sideCurveAsymptoteSlip;
			sf.asymptoteValue= sideCurveAsymptoteValue;
			sf.extremumSlip= sideCurveExtremumSlip;
			sf.extremumValue= sideCurveExtremumValue;
			sf.stiffness= sideCurveStiffness;
			
			if(wheelC!=null){
				wheelC.forwardFriction= ff;
				wheelC.sidewaysFriction= sf;
			}

			pCurve= pressureCurve.Evaluate(pressure);
		}
		
		void Update () {
			
			// Besides not inited, the frame is skipped when the hub, its suspension, the rim or
			// the collider is missing.
			if(Time.timeScale>0f && car==null || hub==null || hub.suspension==null || rim==null || !inited || wheelC==null){
				return;
			}
			
			// Bump scale is refreshed every 50 frames, surface lookup every 10 frames, and wheel
			// height every 10 ticks, to spread the work.
			if(tick2++%50==0){
				UpdateBumpScale();
			}

			// Surface is sampled from the map only while the car moves faster than 5 and is not
			// parking or stopped, so a standing car keeps its last surface.
			if(car.speed>5f && car.AiMode!=AIMode.Parking && car.AiMode!=AIMode.Stop && tick2%10==0){
				if(surfaceMap){
					surfaceType= surfaceMap.GetSurfaceType(transform.position);
				}
			}
			
			if(tick++%10==0){
				UpdateWheelHeight();
			}
			
			wear= 0f;
			if(hub.Grounded){
				
				actualForwardSlip= Mathf.Abs(hub.suspension.Hit.forwardSlip);
				actualSideSlip= Mathf.Abs(hub.suspension.Hit.sidewaysSlip);

				// Every effect update reads the same absolute slips. UpdateTire runs first,
				// because its UpdateGrip call fills wear and surfaceTemp, which the later steps
				// and the code below use.
				UpdateTire(actualForwardSlip, actualSideSlip);
				UpdateSmoke(actualForwardSlip, actualSideSlip);
				UpdateSkidmark(actualForwardSlip, actualSideSlip);
				UpdateDirt(actualForwardSlip, actualSideSlip);
				UpdateSounds(actualForwardSlip, actualSideSlip);

				if(IsWearAllowed){
					if(modifier>0.1f){
						// Wear lowers modifier but never below 0.1. For example, modifier 0.15
						// with wear 0.1 becomes 0.1.
						modifier= modifier-wear >= 0.1f ? modifier-wear : 0.1f;
					}
				}
			}else{
				// When airborne, the current skidmark strip is closed, all smoke stops and both
				// sounds stop, so nothing trails from a wheel in the air.
				if(skidmark!=null){
					skidmark.Close();
					skidmark= null;
				}
				
				if(burnoutSmoke!=null && burnoutSmoke.isPlaying){
					burnoutSmoke.Stop();
				}
				if(burnoutSmoke2!=null && burnoutSmoke2.isPlaying){
					burnoutSmoke2.Stop();
				}
				
				if(slipSmoke!=null && slipSmoke.isPlaying){
					slipSmoke.Stop();
				}
				
				if(dirtSmoke!=null && dirtSmoke.isPlaying){
					dirtSmoke.Stop();
				}
				
				if(sfx!=null && sfxSlip!=null){
					PlaySound(sfx, false, 1f);
					PlaySound(sfxSlip, false, 1f);
				}else{
					// Reached when no sound pair is loaded. It tries to load one for the current
					// surface.
					UpdateAudiosources();
				}
			}
		}
		
		override protected void InternalCommand(InternalCommandType command){
			switch(command){
			// After the car is moved, the open skidmark is closed so no strip spans the jump, and
			// the surface is re-read at the new position.
			case InternalCommandType.RepositionCar:
				if(skidmark!=null){
					skidmark.Close();
					skidmark= null;
				}
				if(surfaceMap!=null){
					surfaceType= surfaceMap.GetSurfaceType(transform.position);
				}
				break;
			}
		}
		
		private void UpdateBumpScale(){
			if(mat!=null){
				// Maps modifier from maxDamage..1 onto minBumpScale..maxBumpscale. Mathf.Lerp
				// clamps, so any modifier at or below maxDamage gives minBumpScale.
				mat.SetFloat("_BumpScale", Mathf.Lerp(minBumpScale, maxBumpscale, (modifier-maxDamage)/(1f-maxDamage)));
			}
		}
		
		/// <summary>
		/// Updates surface temperature, wear, air temperature and pressure from the summed slip,
		/// then sets surfaceGrip or flattens the tire. Rates are scaled by deltaTime, so results
		/// are frame-rate independent.
		/// </summary>
		private void UpdateGrip(float frontSlip, float sideSlip){
			float envTemp= VFactory.envAirTemperature;
			float hB= 20f*Time.deltaTime;
			float hT= 0.05f*Time.deltaTime;
			float hD= 0.0000001f*Time.deltaTime;
			
			// Surfaces without their own case, such as dirt, grass, mud, snow or salt lake, take
			// the default: cooler ambient, faster cooling, slower heating.
			switch(surfaceType){
			case SurfaceType.RACETARMAC:
			case SurfaceType.TARMAC:
				envTemp*= 1.5f;
				break;
			case SurfaceType.GRAVEL:
			case SurfaceType.SAND:
				envTemp*= 1.2f;
				hB*= 1.1f;
				hT*= 0.8f;
				hD*= 0.9f;
				break;
			default:
				envTemp*= 0.8f;
				hB*= 1.2f;
				hT*= 0.3f;
				hD*= 0.8f;
				break;
			}
			
			// Burst threshold, which falls with damage. At modifier 1 it is 6; at modifier 0.5 it
			// is 3.
			float maxMinAirP= MAX_PRESSURE*modifier*1.5f;
			
			float sideForwardSlip= frontSlip+sideSlip;
			
			float surfaceTemperatureRate= slipTempCurve.Evaluate(sideForwardSlip)*100f;
			
			// Target temperature weights the slip heat twice against ambient. For example, slip
			// heat 90 with ambient 30 gives (90+90+30)/3 = 70.
			surfaceTemperatureRate= (surfaceTemperatureRate+surfaceTemperatureRate+envTemp)/3f;

			if(surfaceTemperatureRate>=surfaceTemp){
				// Heating speed grows with both pressure and slip, so an unloaded or non-slipping
				// tire barely warms.
				float cT= airP/MAX_PRESSURE*hT*sideForwardSlip;
				surfaceTemp= Mathf.Lerp(surfaceTemp, surfaceTemperatureRate, cT);
			}else{
				float offset= Mathf.Max(car.speed*0.002f, 0.1f);
				// Cooling is faster at speed, because offset is at least 0.1 and grows 0.002 per
				// unit of speed. It shrinks as slip nears 1 and as the temperature nears the
				// target. The clamp then stops it from undershooting the target.
				surfaceTemp-= ((offset*airR*hB*(1f-sideForwardSlip))*(1-(surfaceTemperatureRate/surfaceTemp)));
				surfaceTemp= Mathf.Clamp(surfaceTemp, surfaceTemperatureRate, MAX_TEMP);
			}
			
			if(modifier>0f){
				
				wear+= (sideForwardSlip*(surfaceTemp*surfaceTemp)*hD);
					
				float tempSpread= 10f;
					// Air temperature is a 10:1 blend toward MIN_TEMP. For example, surfaceTemp
					// 140 gives (300+140)/11 = 40.
					airT= ((MIN_TEMP*tempSpread)+surfaceTemp)/(tempSpread+1);
				
				// Volume is held fixed, so pressure rises with air temperature. With airV 9.375,
				// airT 40 gives airP about 4.27 and pressure about 1.07. Pressure is not clamped
				// to 1 here.
				airP= airR*airT/airV;
				
				pressure= airP/MAX_PRESSURE;
			}
			
			// The tire flattens when damage reaches maxDamage, pressure is zero, or pressure
			// passes the burst threshold. It then drops to grip 0.2 with zero pressure and
			// modifier 0.
			if(modifier<=maxDamage || airP==0f || airP>=maxMinAirP){
				
				airP= 0f;
				pressure= 0f;
				
				surfaceGrip= 0.2f;
				airT= MIN_TEMP;
				surfaceTemp= MIN_TEMP;
				modifier= 0;
			}else{
				// Grip is the product of temperature, wear and pressure factors, clamped to 0..1.
				// Temperature is passed in hundreds of degrees.
				surfaceGrip= Mathf.Clamp01(tempGripCurve.Evaluate(surfaceTemp/100)*wearGripCurve.Evaluate(modifier)*pressureGripCurve.Evaluate(pressure));
			}
		}
		
		
		/// <summary>
		/// Sets the collider radius to the rim radius plus the sidewall scaled by pressureCurve,
		/// with at least minHeight. For example, radius 0.33, rim 0.23 and pCurve 0.8 give 0.23 +
		/// 0.08 = 0.31.
		/// </summary>
		private void UpdateWheelHeight() {
			
			if(wheelC!=null){
				if(rim!=null){
					pCurve= pressureCurve.Evaluate(pressure);
					
					float oldRadius= wheelC.radius;

					float heightOffset= (radius-rim.radius)*pCurve;
					
                    if(heightOffset<minHeight){
                        heightOffset= minHeight;
                    }
					
					wheelC.radius= rim.radius+heightOffset;
					
					if(oldRadius!=wheelC.radius){
						// Brake torque is recomputed only when the radius actually changes. For
						// example, pCurve 0.8 and width 200 give (1-0.8)*200*0.4 = 16.
						brakeTorque= (1f-pCurve)*width*0.4f;
					}
					
				}else{
					wheelC.radius= radius;
				}
			}
		}
		
		/// <summary>
		/// Rebuilds both stiffness values each grounded frame from the def values and writes them
		/// to the collider. The steps run in order: surface and type multipliers, camber blend,
		/// grip, damage scaling.
		/// </summary>
		private void UpdateTire(float frontSlip, float sideSlip){
			
			if(wheelC==null){
				return;
			}
			
			sf= wheelC.sidewaysFriction;
			ff= wheelC.forwardFriction;
			
			float sideCurveStiffness= defSideCurveStiffness;
			float frontCurveStiffness= defFrontCurveStiffness;
			
			float hurt= 1f;
			
			dampingRatio= 1f;

			// A surface without a case here, such as gravel, keeps multiplier 1, damping 1 and
			// hurt 1.
			switch(surfaceType){
			case SurfaceType.TARMAC:
				switch(type){
				case TireType.street:
					frontCurveStiffness*= 1f;
					sideCurveStiffness*= 1f;
					dampingRatio= 1.0f;
					break;
				case TireType.offroad:
					frontCurveStiffness*= 0.98f;
					sideCurveStiffness*= 0.98f;
					dampingRatio= 1.0f;
					break;
				case TireType.slick:
					frontCurveStiffness*= 1.00f;
					sideCurveStiffness*= 1.00f;
					dampingRatio= 0.9f;
					break;
				case TireType.drag:
					frontCurveStiffness*= 1.00f;
					sideCurveStiffness*= 1.00f;
					dampingRatio= 0.9f;
					break;
				}
				hurt= 1f;
				break;
			case SurfaceType.RACETARMAC:
				switch(type){
				case TireType.street:
					frontCurveStiffness*= 1.02f;
					sideCurveStiffness*= 1.02f;
					dampingRatio= 0.9f;
					break;
				case TireType.offroad:
					frontCurveStiffness*= 0.98f;
					sideCurveStiffness*= 0.98f;
					dampingRatio= 1f;
					break;
				case TireType.slick:
					frontCurveStiffness*= 1.05f;
					sideCurveStiffness*= 1.05f;
					dampingRatio= 0.8f;
					break;
				case TireType.drag:
					frontCurveStiffness*= 1.05f;
					sideCurveStiffness*= 1.05f;
					dampingRatio= 0.8f;
					break;
				}
				hurt= 1f;
				break;
			case SurfaceType.DIRT:
				switch(type){
				case TireType.street:
					frontCurveStiffness*= 0.95f;
					sideCurveStiffness*= 0.9f;
					dampingRatio= 1.8f;
					break;
				case TireType.offroad:
					frontCurveStiffness*= 1.00f;
					sideCurveStiffness*= 0.95f;
					dampingRatio= 1.2f;
					break;
				case TireType.slick:
					frontCurveStiffness*= 0.75f;
					sideCurveStiffness*= 0.6f;
					dampingRatio= 1.8f;
					break;
				case TireType.drag:
					frontCurveStiffness*= 0.75f;
					sideCurveStiffness*= 0.6f;
					dampingRatio= 1.8f;
					break;
				}
				hurt= 1.05f;
				break;
			case SurfaceType.MUD:
			case SurfaceType.SNOW:
			case SurfaceType.SAND:
			case SurfaceType.GRASS:
				switch(type){
				case TireType.street:
					frontCurveStiffness*= 0.88f;
					sideCurveStiffness*= 0.8f;
					dampingRatio= 4.5f;
					break;
				case TireType.offroad:
					frontCurveStiffness*= 0.93f;
					sideCurveStiffness*= 0.9f;
					dampingRatio= 4f;
					break;
				case TireType.slick:
					frontCurveStiffness*= 0.65f;
					sideCurveStiffness*= 0.6f;
					dampingRatio= 4.5f;
					break;
				case TireType.drag:
					frontCurveStiffness*= 0.65f;
					sideCurveStiffness*= 0.6f;
					dampingRatio= 4.5f;
					break;
				}
				hurt= 1.2f;
				break;
			case SurfaceType.SALTLAKE:
				switch(type){
				case TireType.street:
					frontCurveStiffness*= 0.97f;
					sideCurveStiffness*= 0.9f;
					dampingRatio= 1f;
					break;
				case TireType.offroad:
					frontCurveStiffness*= 1.00f;
					sideCurveStiffness*= 1.00f;
					dampingRatio= 1f;
					break;
				case TireType.slick:
					frontCurveStiffness*= 0.95f;
					sideCurveStiffness*= 0.9f;
					dampingRatio= 1f;
					break;
				case TireType.drag:
					frontCurveStiffness*= 0.97f;
					sideCurveStiffness*= 0.9f;
					dampingRatio= 1f;
					break;
				}
				hurt= 1f;
				break;
			}

			// Swaps the sound pair here, because the surface may have changed on this frame.
			UpdateAudiosources();

			float camberAxisOffset= hub.suspension.travelAxisRatio*0.5f;

			float camberAxis= camberRatio;
			// The blend runs only while travelAxisRatio is below 1. It moves camberAxis from
			// camberRatio*hurt*1.05 toward camberRatio as travelAxisRatio*pCurve rises.
			if(camberAxisOffset<0.5f){
				camberAxis= Mathf.Lerp(camberAxis*hurt*1.05f, camberAxis, hub.suspension.travelAxisRatio*pCurve);
			}
			
			if(hub.IsFront){
				// steering angle
				float steerRatio= (car.SteerAngle+1f)*0.5f;
				if(hub.IsLeft){
					// steerRatio maps SteerAngle -1..1 onto 0..1. The left wheel goes from
					// stiffness/camberAxis to stiffness*camberAxis, and the right wheel runs the
					// reverse, so both match at the midpoint.
					sideCurveStiffness= Mathf.Lerp(sideCurveStiffness/camberAxis, sideCurveStiffness*camberAxis, steerRatio);
					frontCurveStiffness= Mathf.Lerp(frontCurveStiffness/camberAxis, frontCurveStiffness*camberAxis, steerRatio);
				}else{
					sideCurveStiffness= Mathf.Lerp(sideCurveStiffness*camberAxis, sideCurveStiffness/camberAxis, steerRatio);
					frontCurveStiffness= Mathf.Lerp(frontCurveStiffness*camberAxis, frontCurveStiffness/camberAxis, steerRatio);
				}
			}else{
				// suspension travel
				sideCurveStiffness= Mathf.Lerp(sideCurveStiffness*camberAxis, sideCurveStiffness/camberAxis, camberAxisOffset);
				frontCurveStiffness= Mathf.Lerp(frontCurveStiffness*camberAxis, frontCurveStiffness/camberAxis, camberAxisOffset);
			}
			
			UpdateGrip(frontSlip, sideSlip);
			
			frontCurveStiffness*= surfaceGrip;
			
			// Side grip drops as forward slip rises. Lerp clamps, so frontSlip 0.5 gives
			// 0.59*grip, and frontSlip 1 or more gives 0.18*grip.
			sideCurveStiffness*= Mathf.Lerp(surfaceGrip, surfaceGrip*0.18f, frontSlip);
			
			float modifierPerc= 1f;
			
			// Below modifier 0.7, final stiffness falls linearly toward 40%. For example, modifier
			// 0.35 gives modifierPerc 0.5, which is 70% of stiffness.
			if(modifier<0.7f){
				modifierPerc= modifier/0.7f;
			}
			
			sf= wheelC.sidewaysFriction;
			ff= wheelC.forwardFriction;
			sf.stiffness= Mathf.Lerp(sideCurveStiffness*0.4f, sideCurveStiffness, modifierPerc);
			ff.stiffness= Mathf.Lerp(frontCurveStiffness*0.4f, frontCurveStiffness, modifierPerc);
			wheelC.sidewaysFriction= sf;
			wheelC.forwardFriction= ff;
		}
		
		/// <summary>
		/// Burnout smoke needs both systems, tarmac, throttle, forward slip above 0.4 and surface
		/// temperature above 70. The denser system also needs temperature above 90 and slip above
		/// 0.45. For example, temperature 100 at slip 0.5 gives rates of 500 and 50.
		/// </summary>
		private void UpdateSmoke(float front, float side){
			bool isRoad= (surfaceType==SurfaceType.TARMAC || surfaceType==SurfaceType.RACETARMAC);
			
			float tot= front+side;
			
			if(burnoutSmoke!=null && burnoutSmoke2!=null && isRoad && car.acceleration>0f && front>0.4f && surfaceTemp>70f){
				if(surfaceTemp>90f && front>0.45f){
					if(burnoutSmoke.isStopped){
						burnoutSmoke.Play();
					}
					
					if(burnoutSmoke.isPlaying){
						ParticleSystem.MinMaxCurve rot= burnoutSmokeEmission.rateOverTime;
						float rt= surfaceTemp*front*10f;
						rot.constantMax= rt;
						rot.constantMin= rt;
						burnoutSmokeEmission.rateOverTime= rot;
					}
				}
				
				if(burnoutSmoke2.isStopped){
					burnoutSmoke2.Play();
				}
				
				if(burnoutSmoke2.isPlaying){
					ParticleSystem.MinMaxCurve rot= burnoutSmoke2Emission.rateOverTime;
					float rt= surfaceTemp*front;
					rot.constantMax= rt;
					rot.constantMin= rt;
					burnoutSmoke2Emission.rateOverTime= rot;
				}
				
				// UpdateSounds reads this flag to boost the slip sound volume.
				burnout= true;
			}else{
				if(burnoutSmoke!=null && burnoutSmoke.isPlaying){
					burnoutSmoke.Stop();
				}
				if(burnoutSmoke2!=null && burnoutSmoke2.isPlaying){
					burnoutSmoke2.Stop();
				}
				burnout= false;
			}
			
			// Slip smoke tracks total slip above 0.3 on tarmac above 60 degrees. It is placed one
			// radius below the wheel, and its emission rate equals the surface temperature.
			if(slipSmoke!=null && tot>0.3f && isRoad && surfaceTemp>60f){
				if(slipSmoke.isStopped){
					slipSmoke.Play();
				}
				
				if(slipSmoke.isPlaying){
					slipSmoke.transform.position= transform.position+Vector3.down*radius;
					
					ParticleSystem.MinMaxCurve rot= slipSmokeEmission.rateOverTime;
					float rt= surfaceTemp;
					rot.constantMax= rt;
					rot.constantMin= rt;
					slipSmokeEmission.rateOverTime= rot;
				}
			}else if(slipSmoke!=null && slipSmoke.isPlaying){
				slipSmoke.Stop();
			}
		}
		
		/// <summary>
		/// Dust runs above speed 5 on dirt, sand or salt lake when either slip exceeds 0.2. For
		/// example, slips 0.3 and 0.1 at speed 20 give rt 60, or 30 on dirt, and a lifetime of 2.
		/// Lifetime never drops below 1 once speed reaches 30.
		/// </summary>
		private void UpdateDirt(float front, float side){
			if(car.speed>5f && dirtSmoke!=null){
				if(surfaceType==SurfaceType.DIRT || surfaceType==SurfaceType.SAND || surfaceType==SurfaceType.SALTLAKE){
					if(front>0.2f || side>0.2f){
						if(dirtSmoke.isStopped){
							dirtSmoke.Play();
						}
						
						if(dirtSmoke.isPlaying){
							dirtSmoke.transform.position= transform.position+Vector3.down*radius;
							float speed= car.speed>=0f ? car.speed : -car.speed;
							
							ParticleSystem.MinMaxCurve rot= dirtSmokeEmission.rateOverTime;
							float rt= ((front+side)*100)+speed;
							
							if(surfaceType==SurfaceType.DIRT){
								rt*=0.5f;
							}
							
							rot.constantMax= (rt*1.25f);
							rot.constantMin= (rt*0.8f);
							dirtSmokeEmission.rateOverTime= rot;
							
							float ls= 4f-(speed*0.1f);
							
							if(ls<1f){
								ls=1f;
							}
							
							ParticleSystem.MainModule main= dirtSmoke.main;
							main.startLifetime= new ParticleSystem.MinMaxCurve(ls);
						}
					}else{
						if(dirtSmoke.isPlaying){
							dirtSmoke.Stop();
						}
					}
				}else{
					if(dirtSmoke.isPlaying){
						dirtSmoke.Stop();
					}
				}
			}else if(dirtSmoke!=null && dirtSmoke.isPlaying){
				dirtSmoke.Stop();
			}
		}
		
		/// <summary>
		/// A new skidmark object is started when slip crosses the threshold, and extended each
		/// frame while it stays above. Closing it on a low-slip frame makes the next slip start a
		/// separate strip.
		/// </summary>
		private void UpdateSkidmark(float front, float side){
			if(front>0.48f || side>0.41f){
				if(skidmark==null){
					GameObject skid= new GameObject("skidmark");
					skid.transform.SetParent(skidmarks, false);
					skidmark= skid.AddComponent<Skidmark>();
				}
				
				Terrain[] terrains= Terrain.activeTerrains;
				
				// Offset points sideways from the wheel's yaw, so the two strip edges lie 0.3
				// apart across the contact point.
				Vector3 offset= (Quaternion.AngleAxis(90f+wheelC.transform.rotation.eulerAngles.y, Vector3.up) * Vector3.forward)*0.15f;
				
				Vector3 pos1= SampleTerrainHeight(hub.suspension.Hit.point+offset, ref terrains);
				Vector3 pos2= SampleTerrainHeight(hub.suspension.Hit.point-offset, ref terrains);

				skidmark.AddPoints(pos1, pos2, width);
			}else if(skidmark!=null){
				skidmark.Close();
				skidmark= null;
			}
		}
		
		/// <summary>
		/// Returns the point at the height of the first active terrain whose XZ footprint contains
		/// it, or Vector3.zero when none does. Bounds are flattened, so only x and z are tested.
		/// </summary>
		private Vector3 SampleTerrainHeight(Vector3 pos, ref Terrain[] terrains){
			
			for(int c=0; c<terrains.Length; ++c){
				Terrain terrain= terrains[c];
				
				Vector3 terrainSize= new Vector3(terrain.terrainData.size.x, 1f, terrain.terrainData.size.z);
				
				Vector3 terrainCenter= new Vector3(terrain.transform.position.x+terrainSize.x*0.5f, 0f, terrain.transform.position.z+terrainSize.z*0.5f);
				
				Bounds bounds= new Bounds(terrainCenter, terrainSize);
				
				if(bounds.Contains(new Vector3(pos.x, 0f, pos.z))){
					float height= terrain.SampleHeight(pos);
					return new Vector3(pos.x, height, pos.z);
				}
			}

			return Vector3.zero;
		}

		/// <summary>
		/// A missing pressure reads as 0, and values outside 0..1 fall back to 0.8. Any exception
		/// is caught and ignored, leaving whatever was applied before it.
		/// </summary>
		public override void SetProp(VProp newProp){
			try{
				base.SetProp(newProp);

                float newpres= newProp.GetFloat("pressure", 0f);
                if(newpres>1f || newpres<0f){
                    newpres= 0.8f;
                }
                Pressure= newpres;

                UpdateWheelHeight();
			}catch(Exception){
			}
		}

        /// <summary>
        /// Saves pressure under the same key that SetProp reads.
        /// </summary>
        public override VProp GetProp(){
            VProp prop= base.GetProp();
            prop.SetFloat("pressure",pressure);
            return prop;
        }
		
		private void UpdateSounds(float front, float side){
			
			if(sfx==null || sfxSlip==null){
				return;
			}
			
			// The rolling sound plays above speed 2. Its volume and pitch are set in PlaySound.
			if(car.speed>2f){
				PlaySound(sfx, true);
			}else{
				PlaySound(sfx, false);
			}
			
			if((front>0.35f && car.speed>10f) || side>0.3f){
				
				float sp= ((side+front)/2)+(surfaceTemp/MAX_TEMP);
				
				// For example, pressure 0.8 gives 3.1 - 2.4 = 0.7. A burnout triples that, and the
				// clamp holds the result at 1.
				sp= 3f-(pressure*3f)+0.1f;
				
				sp= burnout ? sp*3f : sp;
				
				sp= Mathf.Clamp(sp,0f,1f);
				PlaySound(sfxSlip, true, sp);
			}else if(sfxSlip.isPlaying){
				// Without enough slip, the sound fades out at 0.3 volume per second, then stops.
				if(sfxSlip.volume>0f){
					sfxSlip.volume-=0.3f*Time.deltaTime;
				}else{
					PlaySound(sfxSlip, false);
				}
			}
		}

		/// <summary>
		/// Reloads the sound pair when the surface changed or a source is missing. Surfaces without
		/// a case, such as mud or snow, keep the previously loaded pair.
		/// </summary>
		private void UpdateAudiosources(){

			if(surfaceType!=previousAudioSet || sfx==null || sfxSlip==null){
				previousAudioSet= surfaceType;
				
				if(sfx!=null && sfxSlip!=null){
					PlaySound(sfx, false);
					PlaySound(sfxSlip, false);
				}

				switch(surfaceType){
                case SurfaceType.TARMAC:
                case SurfaceType.RACETARMAC:
					sfx= tarmacSFX;
					sfxSlip= tarmacSlipSFX;
				break;
                case SurfaceType.GRAVEL:
                case SurfaceType.DIRT:
                case SurfaceType.SALTLAKE:
                    
					sfx= dirtSFX;
					sfxSlip= dirtSlipSFX;
				break;
                case SurfaceType.SAND:
                    sfx= sandSFX;
                    sfxSlip= sandSlipSFX;
				break;
				case SurfaceType.GRASS:
					sfx= grassSFX;
					sfxSlip= grassSlipSFX;
				break;
				}
				
				if(sfx!=null && sfxSlip!=null){
					// Both new sources are left stopped, with slip volume at zero, so PlaySound
					// restarts them from silence.
					sfxSlip.volume= 0f;
					
					sfx.Play();
					sfxSlip.Play();
					sfx.Stop();
					sfxSlip.Stop();
				}
			}
		}


		/// <summary>
		/// Acts only on the currently loaded sfx or sfxSlip. Any other source is ignored.
		/// </summary>
		private void PlaySound(AudioSource source, bool flag, float volume= 1f){
			if(source!=null){
				
				if(source==sfx){
					if(flag){
						if(!source.isPlaying){
							source.Play();
						}
						
						// Rolling pitch rises 0.003 per unit of speed, and volume reaches full at
						// speed 250. For example, speed 100 gives pitch 1.3 and volume factor 0.4.
						source.pitch= 1f+(car.speed*0.003f);
						
						source.volume= sfxVolume*wheelSFXOwnVolume*Mathf.Clamp(car.speed*0.004f, 0f, 1f)*volume;
						
					}else{
						if(source.isPlaying){
							source.Stop();
						}
					}
				}else if(source==sfxSlip){
					if(flag){
						if(!source.isPlaying){
							source.Play();
						}
						
						float frame= this.actualForwardSlip;
						float fside= this.actualSideSlip;
						
						source.pitch= Mathf.Clamp(1f+(fside*frame), 1f, 1.5f);
						
						// Dead zones of 0.35 forward and 0.05 side slip apply before volume. For
						// example, slips 0.5 and 0.1 give 3*(0.15+0.05) = 0.6, which is capped at
						// 0.5.
						frame= frame<=0.35f? 0f : frame-0.35f;
						fside= fside<=0.05f? 0f : fside-0.05f;
						
						source.volume= sfxVolume*wheelSFXOwnVolume*Mathf.Clamp(3f*(fside+frame), 0f, 0.5f)*volume;
						
					}else{
						if(source.isPlaying){
							source.Stop();
						}
					}

				}
			}
		}

		/// <summary>
		/// Sets every surface source to volume*wheelSFXOwnVolume and mutes it at zero. PlaySound
		/// overwrites the volume of the active pair on its next call.
		/// </summary>
		public override void OnSFXVolumeChanged(float volume){
			if(sandSFX!=null){
				sandSFX.volume= volume*wheelSFXOwnVolume;
				sandSFX.mute= volume==0f;
			}

			if(sandSlipSFX!=null){
				sandSlipSFX.mute= volume==0f;
				sandSlipSFX.volume= volume*wheelSFXOwnVolume;
			}

			if(tarmacSFX!=null){
				tarmacSFX.volume= volume*wheelSFXOwnVolume;
				tarmacSFX.mute= volume==0f;
			}

			if(tarmacSlipSFX!=null){
				tarmacSlipSFX.volume= volume*wheelSFXOwnVolume;
				tarmacSlipSFX.mute= volume==0f;
			}

			if(dirtSFX!=null){
				dirtSFX.volume= volume*wheelSFXOwnVolume;
				dirtSFX.mute= volume==0f;
			}

			if(dirtSlipSFX!=null){
				dirtSlipSFX.volume= volume*wheelSFXOwnVolume;
				dirtSlipSFX.mute= volume==0f;
			}

			if(grassSFX!=null){
				grassSFX.volume= volume*wheelSFXOwnVolume;
				grassSFX.mute= volume==0f;
			}

			if(grassSlipSFX!=null){
				grassSlipSFX.volume= volume*wheelSFXOwnVolume;
				grassSlipSFX.mute= volume==0f;
			}
		}
		
		public Hub GetHub(){
			return hub;
		}


		/// <summary>
		/// A rim is Compatible only with equal R and a width difference of at most 10. Any other
		/// rim gets Size, and a non-rim gets Incompatible.
		/// </summary>
		protected override Compatibility InternalCheckCompatibility(VComp comp){
			if(comp.Id==VComponent.Rim){
				Rim r= (Rim)comp;
				if(r!=null){
					
					float wDiff= Mathf.Abs(r.width-width);
					
					if(r.R==R && wDiff<=10f){
						return Compatibility.Compatible;	
					}else{
						return Compatibility.Size;
					}
				}
			}
			
			return Compatibility.Incompatible;
		}
		
		/// <summary>
		/// Fills the type, width, wall-height and R placeholders in the given template.
		/// </summary>
		public override string GetDetailedInfo (string str){

			str= str.Replace("[type]", GetLabelForDetailedInfo(string.Format("tiretype.{0}", type.ToString())));
			str= str.Replace("[width]", string.Format("{0:F0}",width));
			str= str.Replace("[wallheight]", string.Format("{0:F0}",wallHeightRatio));
			str= str.Replace("[r]", string.Format("{0:F0}",R));

			return str;
		}

		/// <summary>
		/// Restores the default pressure, or 0.65 when none was captured. It recomputes airV at the
		/// current airT, so UpdateGrip tracks the new fill. For example, 0.8 at airT 40 gives airP
		/// 3.2 and airV 12.5.
		/// </summary>
		public void Refill(){
			if(defPressure>0f){
				pressure= defPressure;
			}else{
				pressure= 0.65f;
			}
			
			airP= pressure*MAX_PRESSURE;
			airV= airT*airR/airP;
		}
	}
}
