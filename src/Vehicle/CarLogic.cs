/*
 * Builds a drivable car from a registry of parts and keeps it running each physics step. Init
 * caches typed parts, builds the suspension, tire and brake lists from the four wheel mounts,
 * initializes every part, and sets mass and center of mass. Add, Remove and SetMountPoint clear
 * the inited flag, so Init must run again before FixedUpdate does any work; Replace runs Init
 * itself. FixedUpdate swaps two reusable VFrame buffers, so oldFrame holds last step's values
 * while newFrame is filled. It then updates track position, grounding, surface, speed, tire slip,
 * center of mass and automatic shifting. Parts are reached through the static OnUpdateEvent,
 * tagged with this car's id, and queued collision entries become Damage events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.SurfaceMap;

namespace JALVIVIK.Vehicle
{
  public class CarLogic : MonoBehaviour
  {
    /// <summary>
    /// Editing makes the rigid body kinematic and shows edit-only parts and empty nodes; Normal
    /// shows drive-only parts (see the EditMode setter).
    /// </summary>
    public enum MechanicMode { Normal, Editing }

    /// <summary>
    /// Cap in km/h for the speed field, which FixedUpdate clamps to 0..MaxSpeed; LimitedMaxSpeed
    /// works out to 400.
    /// </summary>
    public const float MaxSpeed = 600f;
    public const float LimitedMaxSpeed = MaxSpeed - 200f;

    /// <summary>
    /// Both frame references point into the frames array; frameIdx is the index of newFrame, and
    /// FixedUpdate swaps the two each step so neither buffer is reallocated.
    /// </summary>
    public VFrame oldFrame;
    public VFrame newFrame;
    private int frameIdx;
    private VFrame[] frames = new VFrame[2];

    private bool dashCanvas;

    /// <summary>
    /// The setter recomputes the dashboard mode only when the value actually changes.
    /// </summary>
    public bool DashCanvas
    {
      get { return dashCanvas; }
      set
        {
          if (dashCanvas != value)
            {
              dashCanvas = value;
              SetDashVisibility ();
            }
        }
    }

    private bool dashMesh;

    /// <summary>
    /// Unlike DashCanvas, this setter does not call SetDashVisibility, so a new value shows up only
    /// the next time the dashboard mode is recomputed.
    /// </summary>
    public bool DashMesh
    {
      get { return dashMesh; }
      set
        {
          dashMesh = value;
        }
    }

    /// <summary>
    /// Relative collision speed from the latest OnCollisionEnter; OnCollisionExit sets it back to
    /// 0.
    /// </summary>
    private float collisionVelocity;

    public float CollisionVelocity
    {
      get { return collisionVelocity; }
    }

    /// <summary>
    /// Impulse of the last collision times the fixed step, used to scale damage in
    /// OnCollisionEnter.
    /// </summary>
    private float force;

    [SerializeField]
    private string carName;

    /// <summary>
    /// Setting the name also derives id from the string hash, and id is the carId passed with every
    /// event, so renaming a car changes which id its events carry; a null name gives id 0.
    /// </summary>
    public string Name
    {
      get { return carName; }
      set
        {
          carName = value;
          if (carName != null)
            {
              id  = carName.GetHashCode ();
              if (newFrame != null)
                newFrame.carName = carName;
            }
          else
            id  = 0;
        }
    }

    /// <summary>
    /// Uses the cached rigidBody field rather than the RigidBody property, so it relies on
    /// RigidBody or Init having filled that field.
    /// </summary>
    public float Mass
    {
      get
        {
          return rigidBody.mass;
        }
      set
        {
          rigidBody.mass = value;
        }
    }

    /// <summary>
    /// Actual horsepower times the motor's OfflinePower per unit of mass; for example 150 hp,
    /// OfflinePower 1 and mass 1200 give 0.125, and without a motor Power is 0 so the result is 0.
    /// </summary>
    public float PerformancePoint
    {
      get { return motor != null ? (Power * motor.OfflinePower) / Mass : Power / Mass; }
    }

    private string model;

    public string Model
    {
      get { return model; }
      set
        {
          model = value;
        }
    }

    /// <summary>
    /// The stats-backed getters return 0 when no Stats part was found by Init.
    /// </summary>
    public int ModelYear
    {
      get { return stats != null ? stats.ModelYear : 0; }
    }

    public float Mileage
    {
      get { return stats != null ? stats.Mileage : 0f; }
    }

    public float TopSpeed
    {
      get { return stats != null ? stats.TopSpeed : 0f; }
    }

    public bool IsFrontWheelDrive
    {
        get { return diff != null ? diff.frontDrive : false; }
    }

    public bool IsRearWheelDrive
    {
      get { return diff != null ? diff.rearDrive : false; }
    }

    [SerializeField]
    private bool isGrounded;

    private bool isUpside;

    public GameObject carHUD;
    public DamageSystem damageSystem;

    public bool hasInterior
    {
        get { return body.detailedInterior; }
    }

    public bool IsGrounded
    {
      get { return isGrounded; }
    }

    public bool IsUpside
    {
      get { return isUpside; }
    }

    /// <summary>
    /// Values each part at price times Modifier, keeping the body at full value, the motor at 60%,
    /// exhaust and gearbox at 30%, windows at 40% and other parts at 100%. It then applies race
    /// points, missing major parts and body condition. Example: body 1000 at Modifier 0.9 with Rust
    /// 0.5 gives 900 and factor 0.02+0.05=0.07; a motor 2000 at 1 adds 1200. With RacePoints 10 and
    /// PriceFactor 0.5 that is 1050 times 1.1 = 1155, times 0.93 = 1074.15, rounded to 1070.
    /// </summary>
    public float SellPrice
    {
      get
      {
        float totalPrice = 0f;
        foreach (VComp comp in parts)
          totalPrice += comp.price * comp.Modifier;

        float price = 0f;
        float modifierFactor = 0f;
        foreach (VComp comp in parts)
          {
            float cprice = comp.price * comp.Modifier;
            switch (comp.Id)
              {
                case VComponent.Body :
                  Body body = (Body)comp;
                  if (body != null)
                    {
                      // The depreciation factor is assigned, not added, for a body part, so only
                      // the last Body in parts sets it; it is applied once at the end as 1 minus
                      // the factor.
                      modifierFactor = 0.2f * (1f - comp.Modifier);
                      modifierFactor += 0.1f * body.Rust;
                      modifierFactor += 0.1f * body.Wear;
                      modifierFactor += 0.02f * body.Dirt;
                      price += cprice;
                    }
                    break;
                case VComponent.Motor :
                  price += cprice * 0.6f;
                    break;
                case VComponent.Exhaust :
                  price += cprice * 0.3f;
                    break;
                case VComponent.GearBox :
                  price += cprice * 0.3f;
                    break;
                case VComponent.Window :
                  price += cprice * 0.4f;
                    break;
                default :
                  price += cprice;
                    break;
              }
          }

        Stats stats = (Stats)Get ("Stats");
        if (stats != null)
          {
            // Cars with more than 50 race points skip PriceFactor; every race point then adds 1%
            // on top, capped at +2000% (a multiplier of 21) from 2000 points on.
            price *= stats.RacePoints > 50f ? 1f : stats.PriceFactor;
            price *= 1f + Mathf.Clamp(stats.RacePoints*0.01f, 0f, 20f);
          }

        // Each missing drivetrain part takes a fixed share off: motor 20%, exhaust manifold 5%,
        // gearbox 10%, differential 10%, so a car missing all four keeps 55%.
        float modifier = 1f;
        Motor motor = (Motor)Get ("Motor");
        if (motor == null)
          modifier -= 0.2f;

        ExhaustManifold exhaustManifold = (ExhaustManifold)Get ("ExhaustManifold");
        if (exhaustManifold == null)
          modifier -= 0.05f;

        GearBox gearBox = (GearBox)Get ("GearBox");
        if (gearBox == null)
          modifier -= 0.1f;

        DifferentialBox diffBox = (DifferentialBox)Get ("DifferentialBox");
        if (diffBox == null)
          modifier -= 0.1f;

        price *= modifier;
        price *= 1f - modifierFactor;
        // Rounds to the nearest 10, e.g. 1074.15 becomes 1070.
        return Mathf.Round(price / 10) * 10 ;
      }
    }

    public float RacePoints
    {
      get { return stats != null ? stats.RacePoints : 0f; }
      // Writes are dropped when there is no Stats part.
      set
        {
          if (stats != null)
            stats.RacePoints = value;
        }
    }

    /// <summary>
    /// Sums list prices ignoring each part's Modifier and scales by the Stats PriceFactor, so it
    /// needs Init to have found a Stats part.
    /// </summary>
    public float NewPrice
    {
        get
        {
            float totalPrice = 0f;
            foreach (VComp comp in parts)
                totalPrice += comp.price;

            return totalPrice * stats.PriceFactor;
        }
    }

    /// <summary>
    /// Power is the motor's current ActualHP, while MaxPower is its rated HP; both are 0 without a
    /// motor.
    /// </summary>
    public float Power
    {
      get { return motor != null ? motor.ActualHP : 0f; }
    }

    public float MaxPower
    {
      get { return motor != null ? motor.HP : 0f; }
    }

    public Vector3 CenterOfMass
    {
      get { return com; }
    }

    /// <summary>
    /// Working center of mass: Init copies it from the Frame part, SetWeight applies it, and
    /// SetCenterOfMass shifts its x and z while driving.
    /// </summary>
    private Vector3 com;

    private int id;

    public int Id
    {
      get { return id; }
    }

    private Driver driver;

    public Driver Driver
    {
      get
      {
        return driver;
      }
      set
        {
          // Writes the driver name into the current newFrame, so this needs Init to have created
          // the frames before a non-null driver is assigned.
          driver = value;
          if (driver != null)
            newFrame.driverName = driver.Name;
        }
    }

    /// <summary>
    /// When true, FixedUpdate calls SetCenterOfMass every step.
    /// </summary>
    public bool dynamicCOM = true;

    /// <summary>
    /// Read by AutoShift; ShiftAllowed sets both together.
    /// </summary>
    public bool shiftDownAllowed = true;
    public bool shiftUpAllowed = true;

    public float length = 4.0f;
    public float height = 1.5f;
    public float width = 1.8f;

    private Rigidbody rigidBody;

    public Rigidbody RigidBody
    {
      // Lazily caches the attached Rigidbody; Init adds one with default settings if none exists.
      get
        {
          if (rigidBody == null)
            rigidBody = GetComponent<Rigidbody>();
          return rigidBody;
        }
    }

    private CameraManager cameraMan;

    public CameraManager CameraMan
    {
        get { return cameraMan; }
        // Links the camera manager back to this car.
        set {
            cameraMan = value;
            if (cameraMan != null)
                cameraMan.Car = this;
        }
    }

    public string carBrand;

    public Fuel fuel;
    public Oil oil;
    public Supercharger supercharger;
    public AirFilter airfilter;
    public Clutch clutchPlate;
    public Water water;
    public Motor motor;
    public Body body;
    public Ignition ignition;
    public Steering steering;
    public GearBox gearBox;
    public DifferentialBox diff;
    private Frame frame;
    private Stats stats;

    public bool HasAirfilter
    {
        // An air filter or a supercharger both count; when neither is present UpdateFrame writes a
        // fixed air flow of 0.9.
        get { return airfilter != null ||  supercharger != null; }
    }

    /// <summary>
    /// Registry of attached parts; Register skips a part whose serial is already listed, and Init
    /// sorts and initializes the list.
    /// </summary>
    public List<VComp> parts = new List<VComp>();

    /// <summary>
    /// Driver inputs written by other code and copied into newFrame each step; speed is computed
    /// here in km/h.
    /// </summary>
    public float acceleration;
    public float brake;
    public float handBraking;
    public float speed;
    public float clutch;
    public float SteerAngle
    {
      get { return steering != null ? steering.SteerAngle : 0f; }
      set
        {
          if (steering != null)
            steering.SteerAngle = value;
        }
    }

    public bool brakeLock;
    [SerializeField]
    private bool m_lightSwitch;

    /// <summary>
    /// While the AI is parking the light reads as off and the setter does not copy the value to
    /// Stats; Init calls GetAI before it uses this setter, so ai is set by then.
    /// </summary>
    public bool lightSwitch
    {
      get
        {
          if (ai.Mode == AIMode.Parking)
            return false;
          return m_lightSwitch;
        }
      set
        {
          m_lightSwitch = value;
          if (stats != null && ai.Mode != AIMode.Parking)
            {
              stats.LightSwitch = value;
            }
        }
    }

    public bool brakeLightSwitch;
    public bool reverseLightSwitch;
    public bool hornSwitch;

    public bool upside;

    /// <summary>
    /// True when either direction is allowed; setting it overwrites both flags.
    /// </summary>
    public bool ShiftAllowed
    {
      get
        {
          return shiftDownAllowed || shiftUpAllowed;
        }
      set
        {
          shiftUpAllowed = value;
          shiftDownAllowed = value;
        }
    }

    public float MaxTorque
    {
      get { return maxTorque; }
    }

    /// <summary>
    /// Copied from the motor in Init.
    /// </summary>
    private float maxTorque;

    /// <summary>
    /// Sum of brakePower over the wheel brakes found in Init, without Modifier; RealBrakePower
    /// applies each brake's Modifier instead, so two 500 brakes at Modifiers 1 and 0.5 give 1000
    /// here and 750 there.
    /// </summary>
    private float maxBrakePower;

    public float MaxBrakePower
    {
        get { return maxBrakePower; }
    }

    public float RealBrakePower
    {
      get
        {
          float pwr = 0f;
          if (brakes != null)
            {
              foreach (Brake brake in brakes)
                {
                  pwr += brake.brakePower * brake.Modifier;
                }
            }
          return pwr;
        }
    }

    /// <summary>
    /// All wheel lists are rebuilt by Init from the four suspension mounts; rear and front split by
    /// the mount name suffix.
    /// </summary>
    public List<Brake> brakes;
    public List<Tire> tires;
    private List<Tire> rearTires;
    private List<Tire> frontTires;
    private List<Suspension> suspensions;
    /// <summary>
    /// Consumed by UpdatePosition, which zeroes motion and switches the AI to Reset when a driver
    /// exists, then clears the flag in every case.
    /// </summary>
    public bool isResetPosition;

    public AudioSource tireSFX;
    public float tireSfxOwnVolume = 0.8f;

    /// <summary>
    /// Reference point for track position; Init looks up the body's front_collider child.
    /// </summary>
    public Transform front;

    /// <summary>
    /// Worst values per axle from GetTireSlip: the largest slip and the smallest grip, with grip
    /// floored at 0.001.
    /// </summary>
    public float rearSideSlide;
    public float frontSideSlide;
    public float rearForwardSlide;
    public float frontForwardSlide;
    public float frontGrip;
    public float rearGrip;

    public bool visualizeAckermann;

    [SerializeField]
    private SurfaceType surfaceType;

    public SurfaceType Surface
    {
      get { return surfaceType; }
    }

    [SerializeField]
    private float surfaceTemp;

    public float SurfaceTemp
    {
      get { return surfaceTemp; }
    }

    public Tire.TireType TireType
    {
        // Taken from the first rear tire; street when there are no rear tires.
        get { return (rearTires != null && rearTires.Count > 0 && rearTires[0] != null) ? rearTires[0].Type : Tire.TireType.street; }
    }

    public float RPM
    {
      get { return motor != null ? motor.RPM : 0f; }
    }

    public int Gear
    {
      // The getter reads last step's gear; the setter stores what the gearbox reports after
      // assignment, not the raw value.
      get { return oldFrame.gear; }
      set
        {
          if (gearBox != null)
            {
              gearBox.Gear = value;
              newFrame.gear = gearBox.Gear;
            }
        }
    }

    public bool Ignition
    {
        get { return ignition != null ? ignition.IsOn : false; }
        set 
        {  
            if (ignition != null)
                ignition.IsOn = value;

            // The switch is recorded in newFrame even when the car has no Ignition part.
            newFrame.switchIgnition = value;
        }
    }

    private bool useOutline;

    public bool UseOutline
    {
      get { return useOutline; }
      set
        {
          useOutline = value;
          if (body != null)
            body.UseOutline = value;
        }
    }

    private MechanicMode editMode;

    /// <summary>
    /// Uses the rigidBody field, so kinematic state changes only once a body has been cached; then
    /// sets each part's 3D visibility from its visualMode, toggles empty nodes, announces the mode
    /// to the UI, and sends internal command 13 to the parts.
    /// </summary>
    public MechanicMode EditMode
    {
      get { return editMode; }
      set
        {
          editMode = value;
          if (rigidBody != null)
            rigidBody.isKinematic = editMode == MechanicMode.Editing;

          foreach(VComp comp in parts)
            {
              switch (comp.visualMode)
                {
                  case VMode.None :
                    comp.Visible3D = false; 
                      break;
                  case VMode.All :
                    comp.Visible3D = true; 
                      break;
                  case VMode.Edit :
                    comp.Visible3D = editMode == MechanicMode.Editing ? true : false;
                      break;
                  case VMode.Drive :
                    comp.Visible3D = editMode == MechanicMode.Normal ? true : false;
                      break;
                }
            }

          // Activate the empty nodes in editing mode
          foreach (EmptyNode node in GetComponentsInChildren<EmptyNode>(true))
            node.gameObject.SetActive (editMode == MechanicMode.Editing);

          GM.Instance.Event(GameEventType.UI, "NewMechanicMode", editMode.ToString(), 0f);

          Event(UpdateCommand.InternalCommand, 13);
        }
    }

    private bool inited;

    public bool Inited
    {
        get { return inited; }
        // Setting true runs a full Init, rebuilding all cached parts and lists; setting false runs
        // Deinit.
        set
        {
            if (value)
                Init();
            else
                Deinit();
        }
    }

    private CarAI ai;
    public AIMode AiMode
    {
      get
        {
          if (ai != null)
            return ai.Mode;
          return AIMode.None;
        }
      set
        {
          if (ai != null)
            ai.Mode = value;
        }
    }

    /// <summary>
    /// Keeps FixedUpdate idle until Init succeeds.
    /// </summary>
    void Awake()
    {
      inited = false;
    }

    // Use this for initialization
    void Start()
    {
      // Applies Normal-mode visibility to all parts at startup.
      EditMode = MechanicMode.Normal;
    }

    void OnDisable()
    {
        // Marks all parts uninitialized when the object is disabled; Init has to run again
        // afterwards.
        if (inited)
            Deinit();
    }

    #region Init & Deinit
    /// <summary>
    /// The flag stays false until every step succeeds, so an early return leaves FixedUpdate
    /// skipping the car.
    /// </summary>
    public void Init()
    {
      inited = false;

      if (frames[0] != null)
        frames[0].Clear();
      else
        frames[0] = new VFrame();

      if (frames[1] != null)
        frames[1].Clear();
      else
        frames[1] = new VFrame();

      oldFrame = frames[0];
      newFrame = frames[1];
      // frameIdx 1 matches newFrame being frames[1]; the first FixedUpdate then makes frames[1]
      // the old frame and continues the counter from 1.
      newFrame.frameCounter = 1;
      frameIdx = 1;
      oldFrame.carName = Name;
      newFrame.driverName = driver != null ? driver.Name : "N/A";

      collisions.Clear();

      // Forces a fresh lookup of the CarAI component, adding one if missing.
      GetAI (true);

      if (RigidBody == null)
        {
          rigidBody = gameObject.AddComponent<Rigidbody>();
          rigidBody.isKinematic = editMode == MechanicMode.Editing;
          rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
          rigidBody.angularDrag = 1f;
          rigidBody.drag = 0.012f;
        }

      frame = (Frame)Get ("Frame");
      // Without a Frame part nothing further is set up and the car stays uninitialized.
      if (frame == null)
        return;
      carBrand = frame.Brand.ToString();

      // Each lookup may return null; the rest of the class checks most of these before use.
      motor = (Motor)Get ("Motor");
      ignition = (Ignition)Get ("Ignition");
      gearBox = (GearBox)Get ("GearBox");
      diff = (DifferentialBox)Get ("DifferentialBox");
      steering = (Steering)Get ("Steering");
      stats = (Stats)Get ("Stats");
      body = (Body)Get ("Body");
      oil = (Oil)Get ("Oil");
      fuel = (Fuel)Get ("Fuel");
      supercharger = (Supercharger)Get ("Supercharger");
      airfilter = (AirFilter)Get ("AirFilter");
      clutchPlate = (Clutch)Get ("Clutch");
      water = (Water)Get ("Water");

      // Recreating the lists drops parts that were removed since the last Init.
      maxBrakePower = 0f;
      suspensions = new List<Suspension>();
      brakes = new List<Brake>();
      tires = new List<Tire>();
      rearTires = new List<Tire>();
      frontTires = new List<Tire>();

      // A wheel's tire and brake are looked up only when a suspension exists at that mount; mounts
      // ending in RL or RR go to rearTires.
      string[] wheelMounts = new string[] {
        "SuspensionMountFL",
        "SuspensionMountFR",
        "SuspensionMountRL",
        "SuspensionMountRR"
      };
      foreach (string mount in wheelMounts)
        {
          Suspension suspension = (Suspension)Get ("Suspension", mount);
          if (suspension != null)
            {
              suspensions.Add(suspension);

              Tire tire = (Tire)Get ("Tire", mount);
              if (tire != null)
                {
                  tires.Add(tire);
                  if (mount.EndsWith("RL") || mount.EndsWith("RR"))
                    rearTires.Add(tire);
                  else
                    frontTires.Add(tire);
                }

              Brake b = (Brake)Get ("Brake", mount);
              if (b != null)
                {
                  brakes.Add(b);
                  maxBrakePower += b.brakePower;
                }
            }
        }

      if (body)
        {
          front = VFactory.FindChild(body.transform, "front_collider");
          // Replaces the default drag of 0.012 with a value from the body's aeroForce.
          rigidBody.drag = body.aeroForce * VFactory.aerodynamicFactor * 0.001f;
        }

      // A motor without oil gets a newly created, empty oil part attached to its OilMount and
      // registered, so it is sorted and initialized with the rest.
      if (motor != null)
        {
          Oil o = (Oil)Get ("Oil");
          if (o == null)
            {
              o = (Oil)VFactory.Instance.CreatePart ("Oil", "Oil", "NicoOil");
              if (o != null)
                {
                  o.Amount = 0f;
                  o.Attach (motor.serial, "OilMount");
                  Register (o);
                }
            }
        }

      // Parts are sorted before their Init calls, so initialization runs in the order
      // VCompComparer defines.
      parts.Sort( new VCompComparer () );

      foreach (VComp comp in parts)
          comp.Init();

      com = new Vector3 (frame.CenterOfMass.x, frame.CenterOfMass.y, frame.CenterOfMass.z);

      // Needs com to be set first, since SetWeight applies it as the rigid body's center of mass.
      SetWeight ();

      if (motor != null)
        {
          maxTorque = motor.MaxTorque;
        }

      // Goes through the lightSwitch setter, which writes the value back to Stats unless parking.
      lightSwitch = stats != null ? stats.LightSwitch : false;

      frontSuspensionTravel =
        rearSuspensionTravel =
        rigthSuspensionTravel =
        leftSuspensionTravel = 0f;

      autoshiftTime = 0f;
      burnout = false;

      // Set before UpdateFrame so the first frame is filled from the fresh state.
      inited = true;

      UpdateFrame(newFrame);
    }

    /// <summary>
    /// Leaves parts in the list; only their inited flags and the collision queue are reset.
    /// </summary>
    private void Deinit()
    {
      if (parts != null)
        {
            foreach (VComp comp in parts)
                comp.Inited = false;
        }
      inited = false;
      collisions.Clear();
    }

    #endregion

    /// <summary>
    /// Total mass is each part's mass plus the body's cargo mass; e.g. frame 300, body 400 with
    /// cargo 50 and motor 200 give 950. Pass false to keep the current center of mass.
    /// </summary>
    public void SetWeight(bool COM = true)
    {
      if (rigidBody != null)
        {
          rigidBody.mass = 0f;
          foreach (VComp comp in parts)
            {
              if (comp.Id == VComponent.Body)
                {
                  Body body = (Body)comp;
                  rigidBody.mass += body.cargoMass;
                }
              rigidBody.mass += comp.mass;
            }
          if (COM)
            rigidBody.centerOfMass = com;
        }
    }

    /// <summary>
    /// A null root becomes Root and an empty mount point becomes the part id plus Mount, e.g.
    /// MotorMount. An empty root, as Add passes by default, fails the length check, so nothing is
    /// mounted. If the root or mount child is not found under this car it returns without change;
    /// on success the car needs a new Init.
    /// </summary>
    protected void SetMountPoint(VComp comp,
                               string mountRoot = "Root",
                               string mountPoint = "")
    {
      if (mountRoot == null)
        mountRoot = "Root";
      if ((mountPoint == null || mountPoint.Length == 0) && comp != null)
        mountPoint = comp.Id + "Mount";

      if (mountRoot != null && mountRoot.Length > 0 &&
          mountPoint != null && mountPoint.Length > 0 &&
          comp != null)
        {
          Transform compRoot = VFactory.FindChild(transform, mountRoot);
          if (compRoot == null)
            return;
          Transform compMount = compRoot;

          if (mountPoint.Length != 0)
            {
              compMount = VFactory.FindChild(compRoot, mountPoint);

              if (compMount == null)
                return;
            }

          comp.SetMountPoint(mountRoot, compMount);
          inited = false;
        }
    }

    /// <summary>
    /// Duplicates are detected by serial with a linear scan of parts.
    /// </summary>
    public void Register(VComp comp)
    {
      if (comp != null)
        {
          bool isORegistered = parts.Any((item) =>
                                         { return item.serial == comp.serial;});
          
          if (!isORegistered)
            {
              parts.Add(comp);
            }
        }
    }

    /// <summary>
    /// The part is registered even when SetMountPoint found no mount, and the car needs Init again.
    /// </summary>
    public void Add(VComp comp,
                    string mountRoot = "",
                    string mountPoint = "",
                    string customData = "")
    {
      if (comp == null)
        return;

      SetMountPoint (comp, mountRoot, mountPoint);

      if (customData.Length > 0)
        comp.SetCustomData(customData);

      Register(comp);

      inited = false;
    }

    /// <summary>
    /// Detaches the first part Get finds but leaves it in parts; the second argument is passed to
    /// Get as the mount root. Returns null when nothing matches.
    /// </summary>
    public VComp Remove(string id, string mountPoint = "Root")
    {
      VComp comp = Get (id, mountPoint);
      if (comp != null)
        comp.Detach ();

      inited = false;

      return comp;
    }

    /// <summary>
    /// Takes the part out of the registry without detaching it.
    /// </summary>
    public void Remove(VComp comp)
    {
      parts.Remove (comp);
      
      inited = false;
    }

    /// <summary>
    /// The new part takes the old part's mount, or keeps its own when comp is null. If detaching
    /// the old part fails, it returns false before anything else changes. The new part is added to
    /// parts without the serial check, and Init runs at once.
    /// </summary>
    public bool Replace(VComp comp, VComp newComp)
    {
      if (newComp == null)
        return false;

      string mountRoot = string.Empty;
      string mountPoint = string.Empty;

      if (comp != null)
        {
          mountRoot = comp.MountRoot;
          mountPoint = comp.MountPoint;

          if (!comp.Detach (newComp.transform.parent, true))
            return false;
        }
      else
        {
          mountRoot = newComp.MountRoot;
          mountPoint = newComp.MountPoint;
        }

      SetMountPoint(newComp, mountRoot, mountPoint);
      
      parts.Add(newComp);

      Init();

      return true;
    }

    /// <summary>
    /// Splits on dots: the last segment is the part id, and the mount root is the second segment
    /// when the first is Root, otherwise the first. Example: Root.SuspensionMountFL.Tire looks up
    /// Tire at SuspensionMountFL.
    /// </summary>
    public VComp GetByFullname(string fullname)
    {
      string[] spl = fullname.Split('.');
      if (spl.Length == 0)
        return Get(fullname);
      string mountRoot = spl[0];
      string id = spl[spl.Length-1];
      if (spl[0] == "Root")
        mountRoot = spl[1];
      else
        mountRoot = spl[0];

      return Get(id, mountRoot);
    }

    /// <summary>
    /// Matches the part id by its enum name; with Root any mount matches, otherwise the part's
    /// MountRoot must equal the given root. The first match in parts order wins, and
    /// VFactory.FindComponent is the fallback.
    /// </summary>
    public VComp Get(string id, string mountRoot = "Root")
    {
      foreach (VComp comp in parts)
        {
          if (comp.Id.ToString() == id)
            {
              if (mountRoot == "Root")
                return comp;
              else if (mountRoot != "Root" && comp.MountRoot == mountRoot)
                return comp;
            }
        }
      
      return VFactory.FindComponent(this, mountRoot, id);
    }

    /// <summary>
    /// Finds the midline segment nearest the car's front in the xz plane, projects the front onto
    /// it, and writes track position, signed lateral offset and an overtake direction into the
    /// driver.
    /// </summary>
    private void UpdatePosition()
    {
      if (driver != null && driver.car != null && driver.Midline != null && driver.Midline.Length > 0)
        {
          float distlmin = float.MaxValue;
          int nMin = -1;

          Vector3 pos = front.position;

          int count = driver.Midline.Length;
          Vector3 previousPosition = driver.Midline[0].position;
          // Compares squared distances from dist3, which rank segments the same as real distances.
          for (int i = 0; i < count-1; i++)
            {
              Vector3 currentPosition = driver.Midline[i+1].position;
              float distc = dist3(previousPosition.x,
                                  previousPosition.z,
                                  currentPosition.x,
                                  currentPosition.z,
                                  pos.x,
                                  pos.z);

              if (distc < distlmin)
                {
                  distlmin = distc;
                  nMin = i;
                }

              previousPosition = currentPosition;
            }

          // Circuits also test the closing segment from the last point back to the first.
          if (driver.trackType == TrackType.CIRCUIT)
            {
              previousPosition = driver.Midline[count-1].position;
              Vector3 currentPosition = driver.Midline[0].position;
              float distc = dist3(previousPosition.x,
                                  previousPosition.z,
                                  currentPosition.x,
                                  currentPosition.z,
                                  pos.x,
                                  pos.z);

              if (distc < distlmin)
                {
                  distlmin = distc;
                  nMin = count-1;
                }
            }

          Vector3 p = Vector3.zero;
          Vector3 l1 = driver.Midline[nMin].position;
          // The segment end wraps to point 0 when the nearest segment is the closing one.
          int n = nMin == (count - 1) ? 0 : nMin + 1;
          Vector3 l2 = driver.Midline[n].position;
          // Heights are flattened so the projection and distances are in the xz plane;
          // driver.position is stored with y 0 as well.
          l1.y = l2.y = pos.y = 0f;
          getMidlinePosition(l1, l2, pos, ref p);

          driver.positionOnMidline = p;
          driver.nextMidPoint = l2;
          driver.position = pos;
          // Distance along the track is the cumulative distance stored at the segment start plus
          // the distance from that start to the projected point.
          driver.positionOnTrack = driver.Midline[nMin].distance + Vector3.Distance(l1, p);
          // The sign comes from the 2D cross product of the segment direction and the car offset:
          // for a segment running along +z, a car at smaller x gets a positive offset. Mathf.Sign
          // returns 1 for 0.
          driver.distanceFromMidline = Vector2.Distance(new Vector2(p.x, p.z), new Vector2(pos.x, pos.z)) 
            * Mathf.Sign((l2.x-l1.x)*(pos.z-l1.z)-(l2.z-l1.z)*(pos.x-l1.x));

          // Flipping for negative offsets makes overtakeNormal point toward the positive side of
          // the segment whichever side the car is on; at zero offset it normalizes to zero.
          Vector3 overtakeNormal = pos - p;
          if (driver.distanceFromMidline < 0f)
            overtakeNormal = p - pos;
          overtakeNormal.y = 0f;
          driver.overtakeNormal = overtakeNormal.normalized;
        }

      if (isResetPosition && driver != null)
        {
          RemoveForces();
          AiMode = AIMode.Reset;
        }
      isResetPosition = false;
    }

    /// <summary>
    /// The buffers swap and the counter advances every step, even when there is no driver or the
    /// car is not initialized.
    /// </summary>
    void FixedUpdate()
    {
      oldFrame = frames[frameIdx];
      frameIdx = frameIdx == 0 ? 1 : 0;

      newFrame = frames[frameIdx];
      newFrame.Clear();
      newFrame.frameCounter = oldFrame.frameCounter + 1; 

      if (driver == null || !inited)
        return;

      UpdatePosition();

      isGrounded = CheckGrounded();
      isUpside = CheckIsUpside();

      if (inited)
          SetSurfaceData();

      // m/s to km/h: 10 m/s gives 36, clamped to 0..600.
      if (rigidBody != null)
          speed = Mathf.Clamp(rigidBody.velocity.magnitude * 3.6f, 0f, MaxSpeed);

      GetTireSlip();

      if (dynamicCOM)
        SetCenterOfMass();

      AutoShift();

      UpdateFrame(newFrame);
    }

    /// <summary>
    /// Copies this step's inputs and derived state into the given frame; airFlow is written only
    /// when there is no air filter or supercharger.
    /// </summary>
    private void UpdateFrame(VFrame frame)
    {
      frame.acceleration = acceleration;
      frame.handbrake = handBraking;
      frame.brake = brake;
      frame.clutch = clutch;
      frame.speed = speed;
      frame.isGrounded = isGrounded;
      frame.isUpside = isUpside;
      frame.surfaceType = surfaceType;

      if (airfilter == null && supercharger == null)
        frame.airFlow = .9f;
    }

    /// <summary>
    /// Per axle, takes the largest side and forward slip and the smallest surface grip, which
    /// starts at 1 so it never rises above 1. Example: rear grips 0.8 and 0.6 with side slips 0.1
    /// and 0.3 give rearGrip 0.6 and rearSideSlide 0.3; grip at or below 0 becomes 0.001.
    /// </summary>
    private void GetTireSlip()
    {
      float sideSlideRear = 0f;
      float forwardSlideRear = 0f;
      float gripRear = 1f;
      if (rearTires.Count != 0)
        {
          foreach (Tire tire in rearTires)
            {
              sideSlideRear = tire.ActualSideSlip > sideSlideRear ? tire.ActualSideSlip : sideSlideRear;
              forwardSlideRear = tire.ActualForwardSlip > forwardSlideRear ? tire.ActualForwardSlip : forwardSlideRear;
              gripRear = tire.SurfaceGrip < gripRear ? tire.SurfaceGrip : gripRear;
            }
        }
      rearSideSlide = sideSlideRear;
      rearForwardSlide = forwardSlideRear;
      rearGrip = gripRear <= 0f ? 0.001f : gripRear;

      float sideSlideFront = 0f;
      float forwardSlideFront = 0f;
      float gripFront = 1f;
      if (frontTires.Count != 0)
        {
          foreach (Tire tire in frontTires)
            {
              sideSlideFront = tire.ActualSideSlip > sideSlideFront ? tire.ActualSideSlip : sideSlideFront;
              forwardSlideFront = tire.ActualForwardSlip > forwardSlideFront ? tire.ActualForwardSlip : forwardSlideFront;
              gripFront = tire.SurfaceGrip < gripFront ? tire.SurfaceGrip : gripFront;
            }
        }
      frontSideSlide = sideSlideFront;
      frontForwardSlide = forwardSlideFront;
      frontGrip = gripFront <= 0f ? 0.001f : gripFront;

      if (tireSFX != null)
        {
          // Tire sound starts above 5 km/h and stops below it; exactly 5 leaves it as it is.
          if (speed >5 && !tireSFX.isPlaying)
            tireSFX.Play();
          else if (speed <5 && tireSFX.isPlaying)
            tireSFX.Stop();

          if (tireSFX.isPlaying)
            tireSFX.volume = (speed/100f) * VComp.SFXVolume * tireSfxOwnVolume;
        }
    }

    private bool CheckIsUpside()
    {
      // Euler z is in 0..360, so a roll strictly between 90 and 270 degrees counts as upside down;
      // 180 is upside, 45 and 300 are not.
      float rot = Mathf.Abs(transform.rotation.eulerAngles.z);
      if (rot > 90f && rot < 270)
        return true;
      return false;
    }

    public void UpdateMaterials()
    {
      if (stats != null)
        stats.ApplyMaterialFactors();
    }

    /// <summary>
    /// Uses the rigidBody field directly, then sends internal command 10 to the parts.
    /// </summary>
    public void RemoveForces()
    {
      speed = 0f;
      rigidBody.velocity = Vector3.zero;
      rigidBody.angularVelocity = Vector3.zero;
      Event(UpdateCommand.InternalCommand, 10);
    }

    private float autoshiftTime = 0f;
    /// <summary>
    /// Automatic gear choice from last step's motor data, run for a player with the auto shifter or
    /// for any non-player AI mode. Skipped without motor or gearbox, at 0 rpm, with shifting
    /// disallowed, or with the clutch pressed. After any shift, autoshiftTime blocks further timed
    /// shifts for 1.5 seconds.
    /// </summary>
    private void AutoShift()
    {
      if (motor == null || gearBox == null ||
          motor.RPM == 0f || !ShiftAllowed || clutch != 0)
        return;

      if (AiMode == AIMode.Player && 
          GM.Instance.Player.AutoShifter || AiMode != AIMode.Player)
        {
          float rpm = oldFrame.rpmMotor;
          float powerMotor = oldFrame.powerMotor;
          // Thresholds scale the motor's best and maximum rpm by powerMotor. Example: best 5000,
          // max 7000, powerMotor 1 give shiftUp70 and shiftUp80 3500, shiftUp90 2750,
          // minimalShiftDown 1500, minimalShiftUp 4900 and normalShiftUpSeconds 5460.
          float maxPower = oldFrame.rpmMotorBest * powerMotor;
          float engMaxRPM = oldFrame.rpmMotorMax * powerMotor;
          float shiftUp70 = maxPower*0.70f;
          float shiftUp80 = maxPower*0.70f;
          float shiftUp90 = maxPower*0.55f;
          float minimalShiftDown = maxPower*0.3f;
          float minimalShiftUp = engMaxRPM*0.7f;

          float normalShiftUpSeconds = engMaxRPM*0.78f;

          float interval = 1.5f;
          
          // A previous-step gear of 0 stops automatic shifting here, before newFrame.gear is
          // written and before the timer counts down.
          if (oldFrame.gear == 0)
            return;

          // First gear shifts up as soon as there is throttle and rpm passes 1500, without waiting
          // for the timer.
          if (shiftUpAllowed && 
              Gear == 1 && acceleration > 0f && rpm > 1500f)
            {
              Gear++;
              autoshiftTime = interval;
            }
          else if (shiftDownAllowed && clutch == 0 && 
              Gear > 2 &&
              ((rpm < shiftUp90 && acceleration == 0f) ||
               (rpm < shiftUp80 && acceleration > 0f) ||
               (rpm < shiftUp70 && brake > 0f)) &&
              (Gear > 3 || speed < 20f))
            {
              if (autoshiftTime <= 0f)
                {
                  if ((rpm < minimalShiftDown || (rpm < shiftUp80 && brake > 0f)) && Gear > 4)
                    Gear -= 2;
                  else
                    Gear -= 1;
                  autoshiftTime = interval;
                }
            }
          else if (Gear == 2 && speed < 10f && acceleration > 0.3f)
            {
              autoshiftTime = interval;
            }
          else if (shiftUpAllowed && Gear < gearBox.gearRatios.Length - 1 &&
                   ((rpm > minimalShiftUp && acceleration < 0.85f) 
                    || (rpm > normalShiftUpSeconds && acceleration >= 0.85f)))
            if (autoshiftTime <= 0f || (Gear == 2 && autoshiftTime <= interval/2f))
              {
                Gear++;
                autoshiftTime = interval;
              }
          // The gearbox's gear is written into newFrame, so the Gear getter (which reads oldFrame)
          // only sees it on the next physics step.
          newFrame.gear = gearBox.Gear;
          // The timer keeps counting down past zero every step this branch runs.
          autoshiftTime -= Time.fixedDeltaTime;
        }
    }

    public void DelayedIgnition(float delay)
    {
      // Sends internal command 5 after the given delay through the delayed event path.
      Event(UpdateCommand.InternalCommand, 5, delay);
    }

    public void SetProp(VProp p)
    {
      // An exception from one part is discarded and the loop continues with the next part.
      foreach (VComp comp in parts)
        {
          try
            {
              comp.SetProp(p);
            }
          catch
            {
            }
        }
    }

    #region Event
    public delegate void UpdateEvent(int carId,
                                     UpdateCommand command,
                                     float value,
                                     VComponent component,
                                     SubSystem subsystem);

    /// <summary>
    /// Static, so every car raises the same event; listeners tell cars apart by the carId argument.
    /// </summary>
    public static event UpdateEvent OnUpdateEvent;

    public void Event(UpdateCommand command,
                      float value,
                      float delay = 0f,
                      VComponent component = VComponent.All,
                      SubSystem subsystem = SubSystem.None)
    {
      // A positive delay defers the call through a coroutine that raises it later with no delay;
      // otherwise it is raised immediately when anyone is subscribed.
      if (delay > 0f)
        StartCoroutine(DelayedEvent(command, value, delay, component, subsystem));
      else if (OnUpdateEvent != null)
        OnUpdateEvent(id, command, value, component, subsystem);
    }

    private System.Collections.IEnumerator DelayedEvent(UpdateCommand command, float value, float delay, VComponent component, SubSystem subsystem)
    {
      yield return new WaitForSeconds(delay);
      Event(command, value, 0f, component, subsystem);
    }
    #endregion

    #region Collision
    public void AddCollision(SubSystem subs, VComponent comp, float mod)
    {
      // Entries are queued when there is no driver or the driver is player or race controlled; the
      // next damaging contact consumes the whole queue.
      if (driver != null && driver.AI != AIMode.Player && driver.AI != AIMode.Race)
        return;
      
      CollisionItem c = new CollisionItem();
      c.subsystem = subs;
      c.component = comp;
      c.modifier = mod;

      collisions.Add (c);
    }

    public Vector3 collisionPosition;

    private List<CollisionItem> collisions = new List<CollisionItem>();
    private class CollisionItem
    {
      public float modifier;
      public VComponent component;
      public SubSystem subsystem;
    }

    /// <summary>
    /// Uses only the first contact point. Tagged nodamage objects and the parking, stop and finish
    /// modes leave the queue untouched.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
      if (collision.contacts.Length > 0)
        {
          ContactPoint contact = collision.contacts[0];
          if (contact.otherCollider.tag == "nodamage" || AiMode == AIMode.Parking ||
              AiMode == AIMode.Stop || AiMode == AIMode.Finish)
            return;

          string thisSide = contact.thisCollider.name;
          string otherSide = contact.otherCollider.name;

          collisionVelocity = collision.relativeVelocity.magnitude;
          force = (collision.impulse * Time.fixedDeltaTime).magnitude;

          if (force > 0)
            {
              foreach (CollisionItem ci in collisions)
                {
                  // Damage scales with force and the entry's modifier and is capped at -0.7. Force
                  // 4000 with modifier 1 gives -0.5, which adds 0.05 wear; force 8000 would give
                  // -1 and is held at -0.7.
                  float f = -force * ci.modifier * 0.000125f;
                  if (f < -.7f)
                    f = -.7f;

                  collisionPosition = contact.point;

                  Event(UpdateCommand.Damage, f, 0f, ci.component, ci.subsystem);
                  if (stats != null)
                    {
                      if (ci.subsystem == SubSystem.Hull || ci.subsystem == SubSystem.None)
                        stats.Wear += Mathf.Abs(f * 0.1f);
                    }
                }
            }
          // The queue is emptied after every collision that has contacts, even when force is zero.
          collisions.Clear();
        }
    }

    void OnCollisionStay(Collision collision)
    {
    }

    void OnCollisionExit(Collision collision)
    {
      collisionVelocity = 0f;
    }
    #endregion

    #region External Functions
    /// <summary>
    /// Case-insensitive parse; Enum.Parse throws for unknown names, and a numeric string outside
    /// the defined values maps to None.
    /// </summary>
    private SubSystem ConvertStringToSubSystem(string subsystemName)
    {
      SubSystem ss = (SubSystem)Enum.Parse(typeof(SubSystem), subsystemName, true);
      return Enum.IsDefined(typeof(SubSystem), ss) ? ss : SubSystem.None;
    }

    private VComponent ConvertStringToVComp(string compName)
    {
      VComponent vc = (VComponent)Enum.Parse(typeof(VComponent), compName, true);
      return Enum.IsDefined(typeof(VComponent), vc) ? vc : VComponent.None;
    }
    #region List Functions
    /// <summary>
    /// Names that parse to None return an empty list.
    /// </summary>
    public List<VComp> GetComponentsByType(string subsystem)
    {
      SubSystem s = ConvertStringToSubSystem(subsystem);
      if (s != SubSystem.None)
        return GetComponentsByType(s);
      return new List<VComp>();
    }

    public List<VComp> GetComponentsByType(SubSystem subsystem)
    {
      List<VComp> comps = new List<VComp>();
      foreach (VComp comp in parts)
        {
          if (comp.subsystem == subsystem)
            comps.Add(comp);
        }
      return comps;
    }
    #endregion

    #region Fix

    /// <summary>
    /// A dotted name restores that single part's Modifier to 1 directly; a plain name broadcasts a
    /// Set event of 1 to every part of that component type.
    /// </summary>
    public void FixComponent(string part)
    {
      string[] spl = part.Split('.');
      if (spl.Length > 1)
        {
          VComp comp = GetByFullname (part);
          comp.Modifier = 1f;
        }
      else
        {
          VComponent comp = ConvertStringToVComp (part);
          FixComponent (comp);
        }
    }

    public void FixComponent(VComponent comp)
    {
      if (comp != VComponent.None)
        Event(UpdateCommand.Set, 1f, 0f, comp);
    }
    #endregion

    #region Event
    public void SetSFXVolume(float volume)
    {
      Event(UpdateCommand.SFXVolume, volume);
    }

    public void ChangeHeadlightShadow()
    {
      Event(UpdateCommand.HeadLightShadow, 0);
    }

    public void ChangeHeadlightOptim()
    {
      Event(UpdateCommand.HeadLightOptim, 0);
    }
    #endregion
    #endregion

    #region Math
    /// <summary>
    /// Projects p0 onto segment l1 to l2 and clamps to the endpoints; returns true only when the
    /// projection falls strictly between them. Interior results set only p.x and p.z, so p.y keeps
    /// the caller's value.
    /// </summary>
    public static bool getMidlinePosition(Vector3 l1, Vector3 l2, Vector3 p0, ref Vector3 p) 
      {
        // derived from the Paramatric equation
        // whose intersection we are trying to find
        // L1 ( l1 ) = a + (l1.x - l2.x) * t
        // p ( p0 ) = c - (l1.z - l2.z) * u
        // we derive this out by finding equations for u and t
        // and then subbing it into the other equation
        // Given the perpendicular distance in as Dist.
        // find a + (l1.x - l2.x)*t = c - (l1.z -l2.z)*u
        // find p.x + (l1.z - l2.z)*u = c - (l1.x - l2.x) * t
        bool intersection = false;

        // The second point is p0 moved along the segment's perpendicular, so e equals -f and g
        // equals d, and denom reduces to the squared segment length; it is zero only when l1 and
        // l2 coincide.
        float a = p0.x + (l1.z - l2.z);
        float c = p0.z - (l1.x - l2.x);
        float d = l2.x - l1.x;                          // compute differentials
        float f = l2.z - l1.z;
        float e = a - p0.x;
        float g = c - p0.z;
        float denom = g*d - e*f;
        if (denom == 0)
          {
            // Line already lies on the intersection
            p = l1;
            return intersection;
          }
        // This is the usual projection parameter: for l1 (0,0,0), l2 (10,0,0) and p0 (4,0,3) it
        // gives 40/100 = 0.4, so p becomes (4, y, 0).
        float PointOnLine = ((a-p0.x)*(l1.z-p0.z)-(c-p0.z)*(l1.x-p0.x)) / denom;
        if (PointOnLine < 0f)
          p = l1;
        else 
          {
            if (PointOnLine > 1f)
              p = l2;
            else
              {
                intersection = true;
                p.x = l1.x + (l2.x - l1.x) * PointOnLine;
                p.z = l1.z + (l2.z - l1.z) * PointOnLine;
              }
          }
        return intersection;
      }

    /// <summary>
    /// Squared distance from point (x, y) to the segment from (x1, y1) to (x2, y2). Example:
    /// segment (0,0)-(10,0) and point (12,3) give param 1.2, so the end (10,0) is used and the
    /// result is 4 + 9 = 13.
    /// </summary>
    private float dist3(float x1, float y1, float x2, float y2, float x, float y)
      {
        float a = x - x1;
        float b = y - y1;
        float c = x2 - x1;
        float d = y2 - y1;

        float dot = a * c + b * d;
        float len_sq = c * c + d * d;
        // A zero-length segment keeps param at -1, so the distance is measured to the first
        // endpoint.
        float param = -1f;
        if (len_sq != 0)
          //in case of 0 length line
          param = dot / len_sq;

        float xx, yy;

        if (param < 0f)
          {
            xx = x1;
            yy = y1;
          }
        else if (param > 1f)
          {
            xx = x2;
            yy = y2;
          }
        else
          {
            xx = x1 + param * c;
            yy = y1 + param * d;
          }

        float dx = x - xx;
        float dy = y - yy;
        return (dx * dx + dy * dy);
      }
    #endregion

    #region Utility Functions
    /// <summary>
    /// Gives every part, Stats included, a random condition Modifier and ages the Stats part.
    /// </summary>
    public void Randomize(float minValue = 0.75f, float maxValue = 1f,
                          bool validateMinMax = true,
                          float maxDirt = 0.1f, float maxWear = 0.3f, float maxRust = 0.1f)
    {
      foreach (VComp comp in parts)
        {
          if (validateMinMax)
            {
              // The lower bound is at least the part's maxRepairDamage plus 0.1, and the upper
              // bound never falls below it. Example: maxRepairDamage 0.8 gives a range of 0.9 to
              // 1; a maxValue under 0.9 fixes the result at 0.9.
              float cMin = Mathf.Clamp01(comp.maxRepairDamage + 0.1f);
              float iMin = cMin > minValue ? cMin : minValue;
              float iMax = Mathf.Clamp(maxValue, iMin, 1f);

              comp.Modifier = UnityEngine.Random.Range(iMin, iMax);
            }
          else
            {
              // Without validation the bounds are only clamped to 0..1, and the clamped values
              // carry over to the remaining parts.
              if (minValue < 0f)
                minValue = 0f;
              if (maxValue > 1f)
                maxValue = 1f;
              comp.Modifier = UnityEngine.Random.Range(minValue, maxValue);
            }

          if (comp.Id == VComponent.Stats)
            {
              Stats stats = ((Stats)comp);
              // Mileage becomes a random fraction of the old mileage plus 100000.
              stats.Mileage = stats.Mileage * UnityEngine.Random.value + 100000;
              stats.ModelYear ++;

              // The integer Range excludes 3, so only a roll of 2 passes, about one time in three,
              // to randomize dirt, wear and rust.
              if (UnityEngine.Random.Range(0, 3) > 1)
                {
                  stats.Dirt = UnityEngine.Random.Range(0f, maxDirt);
                  stats.Wear = UnityEngine.Random.Range(0f, maxWear);
                  stats.Rust = UnityEngine.Random.Range(0f, maxRust);
                  stats.ApplyMaterialFactors();
                }
            }
        }
    }

    /// <summary>
    /// Highest wheel point below the car, measured from the suspension parents: wheel radius plus
    /// travel plus the parent's local height plus body bottom offset. It is 0 without a body and
    /// needs the lists built by Init.
    /// </summary>
    public float GetRideHeight()
    {
      float height = 0f;

      if (body != null)
        {
          foreach (Suspension susp in suspensions)
            {
              if (susp != null)
                {
                  float wh = susp.wheel.radius + susp.travel;
                  float cary = susp.transform.parent.transform.localPosition.y + body.bottomOffset;
                  height = Mathf.Max(wh + cary, height);
                }
            }
        }

      return height;
    }

    /// <summary>
    /// Stops all motion, places the car, then lifts it so the ride height, at least minRideHeight,
    /// sits above the highest ground found under the car and its wheels. Example: ground 10, ride
    /// height 0.6 and bottom offset 0.2 give y 10.4. Without a body only the motion is stopped.
    /// </summary>
    public void SetPosition(Vector3 position, Quaternion rotation, float minRideHeight = 0f)
    {
      RemoveForces ();

      if (body != null)
        {
          Event(UpdateCommand.InternalCommand, 11);

          transform.position = position;
          transform.rotation = rotation;

          float gLevel = GetGroundLevel ();
          float rideHeight = GetRideHeight();
          rideHeight = Mathf.Clamp(rideHeight, minRideHeight, float.MaxValue);

          transform.position = new Vector3(position.x, gLevel + rideHeight - body.bottomOffset, position.z);
        }
    }

    /// <summary>
    /// Takes the highest ground sample under the car origin and each wheel collider.
    /// </summary>
    private float GetGroundLevel()
    {
        WheelCollider[] wheels = gameObject.GetComponentsInChildren<WheelCollider>();
        float gLevel = float.MinValue;
        
        gLevel = Mathf.Max(GetGroundHeight(transform.position), gLevel);
        
        if (wheels != null) {
            foreach (WheelCollider wheel in wheels)
                gLevel = Mathf.Max(GetGroundHeight(wheel.transform.position), gLevel);
        }

        return gLevel;
    }

    /// <summary>
    /// The bounds span the terrain footprint with a thin height and the test point is at y 0, so
    /// only x and z decide which terrain is sampled; the first match wins. Outside every terrain
    /// the input height is returned.
    /// </summary>
    public static float GetGroundHeight(Vector3 pos)
    {
      foreach (Terrain t in Terrain.activeTerrains)
        {
          Vector3 midPos = new Vector3(t.terrainData.size.x, 1f, t.terrainData.size.z);
          Vector3 cPos = new Vector3(t.transform.position.x + midPos.x / 2f, 0f, t.transform.position.z + midPos.z / 2f);
          Bounds b = new Bounds(cPos, midPos);

          if (b.Contains(new Vector3(pos.x, 0f, pos.z)))
            return t.SampleHeight(pos);
        }

      return pos.y;
    }

    private void SetDashVisibility()
    {
      Dashboard dashBoard = (Dashboard)Get("Dashboard");
      if (dashBoard != null)
        {
          // Canvas counts 2 and mesh 1, so the mode is 0 to 3, with both on giving 3.
          int dm = dashCanvas ? 2 : 0;
          dm += dashMesh ? 1 : 0;
          dashBoard.DashMode = (Dashboard.Mode)dm;
        }
    }

    public void SetOutline(string partFullname, bool flag)
    {
      VComp comp = GetByFullname(partFullname);
      if (comp != null)
        comp.UseOutline = flag;
    }

    /// <summary>
    /// Returns the cached CarAI unless force is set, adding the component when the object has none.
    /// </summary>
    public CarAI GetAI(bool force = false)
    {
      if (ai == null || force)
      {
        ai = gameObject.GetComponent<CarAI>();
        if (ai == null)
          ai = gameObject.AddComponent<CarAI>();
      }

      return ai;
    }
    #endregion

    public override string ToString()
    {
      return Name;
    }

    #region Temporary Save
    /// <summary>
    /// Snapshot of part properties keyed by serial, written by SaveTemp and read by LoadTemp.
    /// </summary>
    Dictionary<int, VProp> tempSave;

    public void LoadTemp()
    {
      // Parts with serial 0, or missing from the snapshot, are skipped: the lookup exception is
      // caught. Restored parts get fresh damage setup, and the motor and coolant are reset to
      // their minimum temperatures.
      if (tempSave != null)
        {
          foreach (VComp c in parts)
            {
              if (c.serial != 0)
                {
                  try
                    {
                      c.SetProp(tempSave[c.serial]);
                      c.InitDamage();
                      if (c.Id == VComponent.Motor)
                        {
                          Motor m = (Motor)c;
                          m.temperature = m.minTemperature;
                        }
                      else if (c.Id == VComponent.Water)
                        {
                          Water w = (Water)c;
                          w.Temperature = Water.MIN_TEMP;
                        }
                    }
                  catch (Exception)
                  {
                  }
                }
            }
        }
    }

    /// <summary>
    /// Sets rather than adds: a positive amount becomes the new level, capped at the tank size, so
    /// amount 30 with a 50 tank leaves 30 whatever was there; 0 or less fills the tank.
    /// </summary>
    public void Refuel(int amount = 0)
    {
      Fuel fuel = (Fuel)Get("Fuel");
      if (fuel != null)
        {
          float a = amount > 0 ? amount : fuel.maxAmount;
          fuel.Amount = a > fuel.maxAmount ? fuel.maxAmount : a;
        }
    }

    public void SaveTemp()
    {
      // Builds a new snapshot each call; a duplicate serial or a failing GetProp is skipped, so
      // the first entry for a serial is kept.
      tempSave = new Dictionary<int, VProp>();
      foreach (VComp c in parts)
        {
          if (c.serial != 0)
            {
              try { tempSave.Add(c.serial, c.GetProp()); }
              catch (Exception) { }
            }
        }
    }
    #endregion

    #region Suspension
    /// <summary>
    /// Grounded when at least one suspension reports contact; an empty list gives false.
    /// </summary>
    private bool CheckGrounded()
    {
      int i = 0;
      foreach (Suspension s in suspensions)
            if (s.IsGrounded)
                i++;

      return i >= 1;
    }
    #endregion
    #region Tire
    /// <summary>
    /// The car's surface is the highest SurfaceType value across its tires, starting from TARMAC.
    /// The temperature averages the air temperature with every tire's surface temperature. Example:
    /// air 20 and four tires at 30 give (20 + 120) / 5 = 28. When parked or not initialized it is
    /// tarmac at air temperature.
    /// </summary>
    public void SetSurfaceData()
    {
      float envAirTemp = VFactory.envAirTemperature;

      SurfaceType surface = SurfaceType.TARMAC;
      int i = 0;
      if (inited && AiMode != AIMode.Parking)
        {
          for(; i<tires.Count; i++)
            {
              var t = tires[i];
              var curSurface = t.SurfaceType;
              if (curSurface > surface)
                surface = curSurface;

              envAirTemp += t.SurfaceTemperature;
            }
        }

      surfaceType = surface;
      surfaceTemp = envAirTemp / (i +1);
    }
    #endregion
    #region Time
    /// <summary>
    /// Minutes gives the fractional hour times 60; otherwise hours fold to 12-hour form. A clock of
    /// 14.5 gives 30 minutes or 2.5 hours.
    /// </summary>
    public float GetClock(bool minutes = false)
    {
      float u = 0f;
      float hours = GM.Instance.Clock;
      if (minutes)
        u = ((hours % 1) * 60);
      else
        u = hours >= 12 ? hours - 12 : hours;

      return u;
    }
    #endregion
    #region CenterOfMass
    #region Suspension Travel
    /// <summary>
    /// Per-side suspension travel used by SetCenterOfMass and zeroed in Init.
    /// </summary>
    public float frontSuspensionTravel;
    public float rearSuspensionTravel;
    public float rigthSuspensionTravel;
    public float leftSuspensionTravel;
    #endregion
    /// <summary>
    /// Below 1 km/h it uses the Frame part's center of mass. Otherwise it shifts com along z and x
    /// by up to 15% of length and width toward the side with less suspension travel. Example:
    /// length 4 gives up to 0.6; front travel 0.1 and rear 0.05 give ratio 0.5 and move com.z back
    /// by 0.3.
    /// </summary>
    private void SetCenterOfMass()
    {
      if (suspensions == null || suspensions.Count == 0)
        return;

      Vector3 mid = frame.CenterOfMass;

      if (speed < 1f && speed > -1f)
        {
          rigidBody.centerOfMass = mid;
          return;
        }

      float hWidth = width * 0.15f;
      float hLength = length * 0.15f;
      float countFront = 0f;
      float countRear = 0f;
      float countRight = 0f;
      float countLeft = 0f;
      foreach (Suspension s in suspensions)
        {
          if (s != null)
            {
              if (s.isFront)
                {
                  frontSuspensionTravel += s.travel;
                  countFront++;
                }
              else
                {
                  rearSuspensionTravel += s.travel;
                  countRear++;
                }
              if (s.isLeft)
                {
                  leftSuspensionTravel += s.travel;
                  countLeft++;
                }
              else
                {
                  rigthSuspensionTravel += s.travel;
                  countRight++;
                }
            }
        }

      // Averages are taken only when a side has more than one suspension; with one, the sum
      // already equals that value.
      if (countFront > 1f)
        frontSuspensionTravel = frontSuspensionTravel / countFront;
      if (countRear > 1f)
        rearSuspensionTravel = rearSuspensionTravel / countRear;
      if (countRight > 1f)
        rigthSuspensionTravel = rigthSuspensionTravel / countRight;
      if (countLeft > 1f)
        leftSuspensionTravel = leftSuspensionTravel / countLeft;

      if (frontSuspensionTravel > rearSuspensionTravel)
        {
          float lerp = rearSuspensionTravel / frontSuspensionTravel;
          // Mathf.Lerp clamps its factor to 0..1, so equal travel gives no shift and zero travel
          // on the lesser side gives the full shift.
          com.z = mid.z - Mathf.Lerp(hLength, 0f, lerp);
        }
      else
        {
          float lerp = frontSuspensionTravel / rearSuspensionTravel;
          com.z = mid.z + Mathf.Lerp(hLength, 0f, lerp);
        }

      if (leftSuspensionTravel > rigthSuspensionTravel)
        {
          float lerp = rigthSuspensionTravel / leftSuspensionTravel;
          com.x = mid.x + Mathf.Lerp(hWidth, 0f, lerp);
        }
      else
        {
          float lerp = leftSuspensionTravel / rigthSuspensionTravel;
          com.x = mid.x - Mathf.Lerp(hWidth, 0f, lerp);
        }

      // com.y keeps the value copied from the frame in Init.
      rigidBody.centerOfMass = com;
    }
    #endregion

    #region Game specific
    /// <summary>
    /// A nonzero temperature goes to every tire. At 0 each tire gets a default by type: street 60,
    /// offroad 50, slick and drag 75, and any other type keeps the value last chosen in the loop.
    /// </summary>
    public void WarmpupTire(float temperature = 0f)
    {
      float tmp = temperature;

      if (tires != null && tires.Count > 0)
      {
        foreach (Tire tr in tires)
        {
            if (temperature == 0f)
            {
                switch (tr.Type)
                {
                    case Tire.TireType.street:
                        tmp = 60f;
                        break;
                    case Tire.TireType.offroad:
                        tmp = 50f;
                        break;
                    case Tire.TireType.slick:
                    case Tire.TireType.drag:
                        tmp = 75f;
                        break;
                }
            }


          tr.SurfaceTemperature = tmp;
        }
      }
    }
    #endregion
    #region Burnout
    /// <summary>
    /// Cleared by Init.
    /// </summary>
    public bool burnout;
    #endregion
  }
}
