/*
 * Drives a car from a fixed-step AI loop: it follows a waypoint line, overtakes slower cars, picks
 * a target speed and sets the CarLogic's steering, throttle, brake and clutch. SetWaypoints loads
 * the waypoints and their ground-level target points, and assigning Mode puts the car into a
 * state. FixedUpdate then calls Ai, which locates the car on the target line, chooses an aim point
 * through SetMovingWaypoint or the overtake methods, checks opponents and steers. It then hands
 * desiredSpeed, brakingDistance and freeDistance to SetSpeed. Overtake flags live on the Driver
 * objects, where other cars' AI read them, and a car that stays stuck is moved back onto the track
 * through Reset mode; event handlers switch lights by time of day and give AI cars pit service on
 * new laps.
 */
using UnityEngine;
using System.Collections.Generic;
using JALVIVIK;
using JALVIVIK.DirtyRace;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Expects a CarLogic on the same GameObject. The Driver is cached only in the Mode setter, so
    /// Ai does nothing until Mode is first assigned, and FixedUpdate skips everything until
    /// OnEnable has found the steering component.
    /// </summary>
    public class CarAI : MonoBehaviour
    {
        // Link to vehicle logic component
        public CarLogic car;
        /// <summary>
        /// Set by MatchingSpeed when the car cannot brake down to a slower car ahead in time; Ai
        /// clears it at the start of each step, and while it is set SetSpeed applies full brake and
        /// SteerCar shifts the aim point sideways.
        /// </summary>
        public bool emergency;
        /// <summary>
        /// Skill scale, default 1: it multiplies the friction used for braking distances, the speed
        /// SetSpeed aims for (floored at minRequiredSpeed) and the throttle allowed while sliding.
        /// </summary>
        public float npcSkill = 1f;
    
        // Vehicle parameters
        public float speed, prevSpeed;              
        /// <summary>
        /// Speed target produced by CalculateDesiredSpeed and consumed by SetSpeed; OnEnable seeds
        /// it with 600, the value this code uses as unlimited, and other cars' AI read it in
        /// OvertakeDecision.
        /// </summary>
        public float desiredSpeed = 0f;
        /// <summary>
        /// Speed limit from the active waypoint, or from the next brake point once that is within
        /// braking range; a negative waypoint speed becomes 600. Other cars read it via GetAI to
        /// judge whether this car runs well below its limit.
        /// </summary>
        public float wpSpeed;
        /// <summary>
        /// Half-width of the usable lane, replaced by trackWidth * 0.7 / 2 when Race or Player mode
        /// is entered with a race present; a 12-wide track gives 4.2.
        /// </summary>
        private float laneWidth = 3f;
        /// <summary>
        /// Lateral band around the midline, recomputed from laneWidth every step: 0.8 of it on
        /// straights, 0.45 in curves, and during an overtake in a curve 0.55 on the curve's side or
        /// 0.25 otherwise.
        /// </summary>
        private float freeLaneWidth = 3f;
        /// <summary>
        /// Fixed own-car dimensions used in gap tests (two lengths, 13, counts as too close), reset
        /// spacing and side sensitivity.
        /// </summary>
        private float carLength = 6.5f;
        private float carWidth = 3.5f;
        /// <summary>
        /// Extra margin added to an opponent's footprint when deciding whether a side lane has room
        /// to pass.
        /// </summary>
        private float overtakeDistance = 1.5f;
        /// <summary>
        /// Lowest speed CalculateDesiredSpeed normally aims for, and the speed below which a
        /// blocked opponent is followed instead of passed.
        /// </summary>
        private float minRequiredSpeed = 40f;
        /// <summary>
        /// Margin below an opponent's waypoint speed or AI target speed that decides whether it
        /// counts as slow enough to pass or to brake for.
        /// </summary>
        private float minSpeedDifference = 30f;
        /// <summary>
        /// Distance to whatever the car must slow for; shared by CalculateDesiredSpeed,
        /// MatchingSpeed and SetSpeed within one step, and zeroed once the braking distance already
        /// fits.
        /// </summary>
        public float freeDistance = 0f;
        /// <summary>
        /// Distance needed to slow from the current speed to the next limit, from
        /// GetRequiredBrakingDistance; SetSpeed compares it with freeDistance.
        /// </summary>
        public float brakingDistance = 0f;
        /// <summary>
        /// Copy of the last throttle and brake sent to the car; Ai reads brake above 0.5 to cut
        /// throttle, and SetSpeed eases throttle from the stored acceleration.
        /// </summary>
        public float acceleration;
        public float brake;
        /// <summary>
        /// Waypoint at the end of the target-line segment nearest the car's front; it supplies
        /// curve flags, speed, brake value and brake point.
        /// </summary>
        public AIWaypoint activeWaypoint;
        /// <summary>
        /// Waypoint at the start of that segment; with activeWaypoint it gives the track direction
        /// for placing an overtake target and shows whether a curve starts at the active waypoint.
        /// </summary>
        private AIWaypoint previousActiveWaypoint;
        /// <summary>
        /// Mode to return to after a reset; the setter records it only when leaving a non-Reset
        /// mode, so repeated Reset requests keep the original.
        /// </summary>
        private AIMode oldmode;
        /// <summary>
        /// Smoothed aim point SteerCar steers toward; written by SetTargetPos and, in an emergency,
        /// by SteerCar itself.
        /// </summary>
        public Vector3 targetPointPos;
        /// <summary>
        /// Vector3.zero marks that no previous aim exists, so the first SetTargetPos call snaps
        /// instead of blending.
        /// </summary>
        private Vector3 prevTargetPoint = Vector3.zero;
        /// <summary>
        /// Twice the look-ahead from SetMovingWaypoint; used as the forward window for front
        /// obstacles and as the lap-wrap window in GetMidDistanceFrom.
        /// </summary>
        private float lookForwardDistance = 0f;
        /// <summary>
        /// Per-step lists of opponents ahead in the forward window and alongside; CheckOpponents
        /// clears and refills them.
        /// </summary>
        private List<Driver> frontObstacle;
        private List<Driver> sideObstacle;

        //OVERTAKE
        private float maxPositionOnTrack = 0f;
        /// <summary>
        /// Car front projected onto the target line plus the segment index, refreshed at the start
        /// of each Ai step; SetMovingWaypoint starts its walk from it.
        /// </summary>
        private CarPosition currentCarPos = null;
        /// <summary>
        /// Waypoints in child order with their index set; targetPointList holds their ground
        /// positions at the same indices, which SetActiveWaypoint and SetMovingWaypoint rely on.
        /// </summary>
        private List<AIWaypoint> waypointList = new List<AIWaypoint>();
        private List<Vector3> targetPointList = new List<Vector3>();
        /// <summary>
        /// Opponent the overtake logic works against; set by OvertakeDecision and switched to
        /// closestOpponent during Overtaking. Ending an overtake does not clear it, so
        /// CalculateDesiredSpeed keeps using it for braking checks until a mode change does.
        /// </summary>
        private Driver opponentToOvertake;
        /// <summary>
        /// Nearest opponent in the forward window; CheckOpponents clears it each step unless an
        /// overtake is running, so mid-overtake it keeps the last car found.
        /// </summary>
        private Driver closestOpponent;
        /// <summary>
        /// While true, Ai calls Overtaking instead of OvertakeDecision and skips the racing-line
        /// target.
        /// </summary>
        private bool overtakeInProgress = false;
        /// <summary>
        /// True while passing is held off: the car follows the racing line and matches the
        /// opponent's speed.
        /// </summary>
        public bool overtakeWait = false;

        public bool IsOvertaking
        {
            get
            {
                return this.overtakeInProgress;
            }
        }

        /// <summary>
        /// Side chosen by a forced overtake, -1 left, 1 right, 0 none; kept across steps so a
        /// forced pass stays on one side until an abort or a free-side decision clears it.
        /// </summary>
        public int lastForcedSide = 0;

        /// <summary>
        /// Tire components found at the four suspension mounts by GetTires; mounts without a tire
        /// are left out.
        /// </summary>
        private List<Tire> tires;
        private Race race;
        private float actualTireStiffness;
        private bool steer = true;
        /// <summary>
        /// Counts steps spent stuck; after more than resetStuckCount of them the car switches to
        /// Reset mode and the count restarts.
        /// </summary>
        private int stuckCount = 0;
        private int resetStuckCount = 300;
        private Steering steering;
        private GearBox gBox;
        private Driver driver;
        /// <summary>
        /// Set by CheckOpponents when a front obstacle is under two car lengths away; MatchingSpeed
        /// then follows 5 below the opponent instead of 2, and SetSpeed scales its braking distance
        /// by 0.9 instead of 1.2.
        /// </summary>
        private bool opponentToClose = false;
        private bool isFrontWheelDrive = false;
        /// <summary>
        /// Tire type captured when entering Ready mode; GetSurfaceFrictionFactor combines it with
        /// the surface.
        /// </summary>
        private Tire.TireType tireType;

        // Mode
        private AIMode mode;
        /// <summary>
        /// Assigning a mode caches the driver, sets lights for AI drivers, puts the car's controls
        /// into that mode's state, stores the mode and sends the car an internal update event.
        /// Awake writes the field directly, so this setup only runs on assignment.
        /// </summary>
        public AIMode Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                // With no CarLogic the assignment is ignored and the mode stays as it was.
                if (this.car != null)
                {
                    driver = car.Driver;
                    if (driver != null && !driver.isPlayer)
                    {
                        // AI drivers switch lights on for any time of day other than DAY; the
                        // player's lights are left alone.
                        if (GM.Instance.TimeOfDay != GM.TimeOfDayEnum.DAY)
                            car.lightSwitch = true;
                        else 
                            car.lightSwitch = false;
                    }
                    switch(value)
                    {
                        // Start grid: overtake state cleared, brakes locked and first gear with
                        // light throttle so AI cars can rev (Revving takes over each step); the
                        // player's car is put in neutral with shifting allowed instead.
                        case AIMode.Ready:
                            opponentToOvertake = null;
                            closestOpponent = null;
                            overtakeInProgress = false;
                            tireType = car.TireType;
                            car.brakeLock = true;
                            car.RemoveForces();
                            car.Gear = (int)GearBox.Gears.D1;
                            car.handBraking = 0f;
                            car.acceleration = 0.3f;
                            car.SteerAngle = 0f;
                            car.clutch = 1;
                            isFrontWheelDrive = car.IsFrontWheelDrive;
                            if (car == GM.Instance.Player.car)
                            {
                                car.acceleration = 0f;
                                car.Gear = (int)GearBox.Gears.N;
                                car.ShiftAllowed = true;
                            }
                            if (!this.car.Ignition)
                            {
                                if (driver.isPlayer)
                                {
                                    this.car.Ignition = true;
                                }
                                else
                                {
                                    // AI engines start after a random delay between 0 and 1,
                                    // staggering the grid; the player's engine starts at once.
                                    this.car.DelayedIgnition(UnityEngine.Random.Range(0f, 1f));
                                }
                            }
                            break;

                        // Player and Race share this setup: brakes released, clutch engaged,
                        // shifting allowed. A running engine that is not idle has its ignition
                        // switched off and straight back on.
                        case AIMode.Player:
                        case AIMode.Race:
                            opponentToOvertake = null;
                            closestOpponent = null;
                            overtakeInProgress = false;
                            car.handBraking = 0f;
                            car.brakeLock = false;
                            car.brake = 0f;
                            car.clutch = 0;
                            car.ShiftAllowed = true;
                            car.SteerAngle = 0f;
                            if ((car.motor != null) && 
                                (car.motor.state != MotorState.Idle) && 
                                 car.Ignition)
                            {
                                this.car.Ignition = false;
                            }

                            if (!car.Ignition)
                            {
                                this.car.Ignition = true;
                            }

                            
                            if (race == null)
                            {
                                race = RaceManager.Instance.Race;
                            }
                            // Without a race the previous laneWidth and maxPositionOnTrack stay in
                            // place.
                            if (race != null)
                            {
                                maxPositionOnTrack = race.MaxPositionOnTrack;
                                laneWidth = race.trackWidth * 0.7f / 2f;
                                freeLaneWidth = laneWidth;
                            }
                            // AI cars get a partial pit service (fluids and tires, no repairs) on
                            // entering a driving mode.
                            if (!driver.isPlayer)
                            {
                                PitWork(false);
                            }
                            GetTires();
                            break;

                        // Hard stop: neutral, handbrake, brake lock, no shifting and ignition off;
                        // Ai then keeps the handbrake applied each step.
                        case AIMode.Stop:
                            opponentToOvertake = null;
                            closestOpponent = null;
                            overtakeInProgress = false;
                            car.Gear = (int)GearBox.Gears.N;
                            car.clutch = 0;
                            car.RemoveForces();
                            car.handBraking = 1f;
                            car.brake = 0f;
                            car.brakeLock = true;
                            car.acceleration = 0f;
                            car.ShiftAllowed = false;
                            this.car.Ignition = false;
                            car.SteerAngle = 0f;
                            break;

                        // Finish keeps the current gear and overtake state; only brakes and clutch
                        // are released so the car can drive on to its stop.
                        case AIMode.Finish:
                            car.handBraking = 0f;
                            car.brakeLock = false;
                            car.brake = 0f;
                            car.clutch = 0;
                            car.ShiftAllowed = true;
                            GetTires();
                            break;

                        // A player reset during a race is refused when the race forbids it; the
                        // early return leaves the mode unchanged and sends no update event.
                        case AIMode.Reset:   
                            opponentToOvertake = null;
                            closestOpponent = null;
                            overtakeInProgress = false;

                            if (RaceManager.Instance.IsRacing &&
                                driver == GM.Instance.Player)
                            {
                                race = RaceManager.Instance.Race;
                                if (!race.playerResetAllowed)
                                {
                                    return;
                                }
                            }

                            if (this.mode != AIMode.Reset)
                            {
                                this.oldmode = this.mode;
                            }
                            break;

                        // Parked: neutral with handbrake, brake lock and ignition off; FixedUpdate
                        // also holds the car still in this mode.
                        case AIMode.Parking:
                            car.SteerAngle = 0f;
                            car.handBraking = 1f;
                            car.brakeLock = true;
                            car.brake = 0f;
                            car.acceleration = 0f;
                            car.Gear = (int)GearBox.Gears.N;
                            this.car.Ignition = false;
                            break;
                    }
                    // The mode is stored only after its case runs, so the Reset case can still
                    // compare against the mode being left.
                    this.mode = value;
                    car.Event(UpdateCommand.InternalCommand, 10f, 0f, VComponent.All, SubSystem.None);
                }
            }
        }


        /// <summary>
        /// Awake this instance.
        /// </summary>
        public void Awake()
        {
            // Builds the working lists and finds the CarLogic on this GameObject. Mode is set to
            // Parking through the field, bypassing the setter, so no car setup runs and driver
            // stays null until Mode is assigned.
            waypointList = new List<AIWaypoint>();
            targetPointList = new List<Vector3>();
            frontObstacle = new List<Driver>();
            sideObstacle = new List<Driver>();
            car = this.gameObject.GetComponent<CarLogic>();
            race = RaceManager.Instance.Race;
            mode = AIMode.Parking;
        }


        /// <summary>
        /// OnEnable this instance.
        /// </summary>
        public void OnEnable()
        {
            // Subscriptions are paired with OnDisable so a disabled AI stops reacting to
            // time-of-day and lap events.
            GM.OnGameEvent       += ProcessGameEvent;
            GM.OnRaceEvent       += ProcessRaceEvent;
            if (car != null)
            {
                // The brake is applied on enable, and the steering and gearbox components are
                // looked up here; FixedUpdate does nothing while steering is missing.
                car.brake = 1f;
                // Get vehicle inner components
                steering = (Steering)car.Get("Steering", "Root");
                gBox     = (GearBox)car.Get("GearBox", "Root");
                isFrontWheelDrive = car.IsFrontWheelDrive;
                desiredSpeed = 600f;
            }
        }


        /// <summary>
        /// OnDisable this instance.
        /// </summary>
        public void OnDisable()
        {
            GM.OnRaceEvent       -= ProcessRaceEvent;
            GM.OnGameEvent       -= ProcessGameEvent;
        }


        /// <summary>
        /// GetTires method.
        /// </summary>
        private void GetTires()
        {
            // The list is rebuilt on every call; without a CarLogic it stays empty.
            string[] tirePoints = new string[]{      
                "SuspensionMountFL", "SuspensionMountFR", 
                "SuspensionMountRL", "SuspensionMountRR"
            };
            tires = new List<Tire>();
            foreach (string name in tirePoints)
            {
                if (car == null) 
                {
                    return;
                }
                Tire tire = (Tire)car.Get("Tire", name);
                if (tire != null) 
                {
                    tires.Add(tire);
                }
            }
        }


        /// <summary>
        /// LogWaypoints method.
        /// </summary>
        private void LogWaypoints ()
        {
            if (waypointList != null && waypointList.Count > 0)
            {        
                foreach (AIWaypoint wp in waypointList)
                {
                }
            }
        }


        /// <summary>
        /// SetWaypoints method.
        /// </summary>
        public void SetWaypoints(GameObject wpList)
        {
            // A race is required because the brake-point search depends on its track type; without
            // one the method returns before touching the waypoint list.
            if (race == null) 
            {
                race = RaceManager.Instance.Race;
            }
            if (race == null) 
            {
                return;
            }
            waypointList.Clear();
            if (wpList != null)
            {
                // Children are taken in hierarchy order, and each waypoint's index is its place in
                // that order.
                foreach (Transform t in wpList.transform)
                {
                    AIWaypoint wp = t.gameObject.GetComponent<AIWaypoint>();
                    if (wp != null && waypointList != null)
                    {
                        wp.index = waypointList.Count;
                        waypointList.Add(wp);
                    }
                }

                // For each waypoint, finds the next other waypoint with speed above -1 (so 0
                // counts), wrapping on circuits but stopping at the last waypoint on stages. With
                // speeds [-1, -1, 80, -1, -1] on a circuit, waypoints 0, 1, 3 and 4 get waypoint
                // 2, while waypoint 2 finds no other and keeps its previous nextBrakepoint.
                for (int i = 0; i < waypointList.Count; i++)
                {
                    AIWaypoint comparePoint = waypointList[i];
                    int numWps = (race.trackType == TrackType.CIRCUIT) ? waypointList.Count : (waypointList.Count - i);
                    // positionOnTrack is measured against this car's driver midline by
                    // GetPositionOnTrack.
                    comparePoint.positionOnTrack = GetPositionOnTrack(comparePoint.transform.position);
                
                    for (int y = 0; y < numWps; y++)
                    {
                        AIWaypoint origin = waypointList[(y + i) % waypointList.Count];
                        if (origin != null && (origin.speed > -1) && origin != comparePoint)
                        {
                            comparePoint.nextBrakepoint = origin;
                            break;
                        }
                    }
                }
            }
            // Target points are rebuilt after every call, which also resets activeWaypoint to the
            // first waypoint when there are any.
            SetTargetpoints();
        }
        

        /// <summary>
        /// GetPositionOnTrack method.
        /// </summary>
        public float GetPositionOnTrack(Vector3 position)
        {
            // Returns the distance along the driver's midline to the point nearest position: finds
            // the closest midline segment in the XZ plane, projects the position onto it and adds
            // that segment's stored start distance. Returns 0 when there is no midline.
            if (car != null && car.Driver.Midline != null && car.Driver.Midline.Length > 0)
            {
                Midpoint[] midline = car.Driver.Midline;

                float minDistance = float.MaxValue;
                int nearest = -1;

                int size = midline.Length;
                Vector3 linePoint1 = midline[0].position;

                // Each segment's squared XZ distance comes from dist3; the smallest wins and
                // nearest keeps its start index.
                for (int i = 0; i < size - 1; ++i)
                {
                    Vector3 linePoint2 = midline[i + 1].position;
                    float distance = dist3(
                        linePoint1.x,
                        linePoint1.z,
                        linePoint2.x,
                        linePoint2.z,
                        position.x, 
                        position.z
                    );
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        nearest = i;
                    }
                    linePoint1 = linePoint2;
                }

                // On circuits the closing segment from the last midline point back to the first is
                // also tested; its index is size - 1, and ix2 then wraps to 0.
                if (driver.trackType == TrackType.CIRCUIT)
                {
                    linePoint1 = midline[size - 1].position;
                    Vector3 linePoint2 = midline[0].position;
                    float distance = dist3(
                        linePoint1.x,
                        linePoint1.z,
                        linePoint2.x,
                        linePoint2.z,
                        position.x, 
                        position.z
                    );
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        nearest = size - 1;
                    }
                }

                Vector3 lineIntersection = Vector3.zero;
                Vector3 p1 = midline[nearest].position;
                int ix2 = nearest == (size - 1) ? 0 : nearest + 1;
                Vector3 p2 = midline[ix2].position;
                // Heights are zeroed so the projection and distance are measured flat.
                p1.y = 0;
                p2.y = 0;
                position.y = 0;
                CarLogic.getMidlinePosition(p1, p2, position, ref lineIntersection);
                // If the nearest segment starts at distance 340 and the projection lies 12 units
                // along it, the result is 352.
                return midline[nearest].distance + Vector3.Distance(p1, lineIntersection);
            }
            else
            {
                return 0f;
            }
        }


        /// <summary>
        /// SetTargetpoints method.
        /// </summary>
        public void SetTargetpoints ()
        {
            // Rebuilds targetPointList index-aligned with waypointList, each point placed on the
            // ground below its waypoint.
            targetPointList.Clear();
            if (targetPointList != null && waypointList.Count > 0)
            {
                for (int i = 0; i < waypointList.Count; i++)
                {
                    AIWaypoint wp = waypointList[i];
                    targetPointList.Add(TerrainTools.GetGroundPosition(wp.transform.position));
                }
                activeWaypoint = (waypointList.Count > 0) ? waypointList[0] : null;
            }
        }

        /// <summary>
        /// FixedUpdate this instance.
        /// </summary>
        private void FixedUpdate()
        {
            // Nothing runs until the CarLogic and its steering component are found.
            if (car == null || steering == null)
            {
                return;
            }

            // Before the car is initialised or while parked, the car is held with brakes locked,
            // no throttle and ignition off, and speed reads 0.
            if (!car.Inited || car.AiMode == AIMode.Parking)
            {
                car.brakeLock = true;
                car.acceleration = 0f;
                car.Ignition = false;
                speed = 0;
                return;
            }

            // Negative car speed is read as 0, so reversing counts as standing still in every
            // speed test that follows.
            speed     = Mathf.Max(0f, car.speed);
            prevSpeed = speed;
            Ai();
        }


        /// <summary>
        /// Ai method.
        /// </summary>
        private void Ai()
        {
            // One control step: locate the car on the target line, apply mode rules, pick an aim
            // point (racing line or overtake), check opponents, steer, decide a target speed, set
            // throttle and brake, then watch for a stuck car. driver is null until Mode is first
            // set, and Player mode leaves the car to the player.
            if (driver == null || Mode == AIMode.None || Mode == AIMode.Player )
            {
                return;
            }

            // Must come first: activeWaypoint and currentCarPos feed every later step.
            SetActiveWaypoint();
            // Blocked flags and emergency hold for one step only; CheckOpponents and MatchingSpeed
            // set them again if they still apply.
            driver.blockedLeft = false;
            driver.blockedRight = false;
            emergency = false;
            steer = true;

            // PER STATUS
            switch (Mode)
            {
                // Reset replaces the whole step; ResetCar ends by restoring the previous mode.
                case AIMode.Reset:
                    ResetCar();
                    return;

                case AIMode.Finish: 
                    if (!car.Ignition)
                    {
                        car.DelayedIgnition(0.3f);
                    }
                break;

                // With the engine off while racing, the car is put in neutral and the stored brake
                // set to 1 while the delayed ignition is pending.
                case AIMode.Race:
                    if (!car.Ignition)
                    {
                        car.Gear = (int)GearBox.Gears.N;
                        brake = 1f;
                        car.DelayedIgnition(0.3f);
                    }
                    break;

                // Stop holds the handbrake and skips all driving logic.
                case AIMode.Stop:
                    car.handBraking = 1;
                    car.brake = 0;
                    car.acceleration = 0f;
                    return;

                // On the grid the clutch is held and brakes applied while Revving keeps AI engines
                // on throttle.
                case AIMode.Ready:
                    car.clutch = 1;
                    car.brake = 1f;
                    Revving();
                    return;

                default:
                break;
            }

            // Vehicle caching infos
            if (tires != null)
            {
                actualTireStiffness = 0f;    
                foreach (Tire tire in tires)
                {
                    actualTireStiffness += tire.WheelC.sidewaysFriction.stiffness;
                }
                actualTireStiffness /= tires.Count;
            }


            // Driving into the racing line
            if (!overtakeInProgress)
            {
                // Skipped during an overtake because Overtaking sets its own aim point, or calls
                // SetMovingWaypoint itself while waiting.
                SetMovingWaypoint();
            }

            // Get opponents positions
            CheckOpponents();

            // Overtake decisions
            if (!overtakeInProgress)
            {
                // Reset situation
                driver.overtakeLeft = false;
                driver.overtakeRight = false;
                driver.canOvertakeLeft = false;
                driver.canOvertakeRight = false;
                overtakeWait = false;

                // Flags are cleared first so a new decision never inherits the previous side; an
                // overtake starts only if CheckOpponents found a closest opponent.
                OvertakeDecision();
            }
            else
            {
                // Overtake move into the driver
                Overtaking();
            }

            if (steer)
            {
                // Moving vehicle into the racing line
                SteerCar();
            }

            // Calculating speed based on targetpoint position
            CalculateDesiredSpeed();

            // Throttle is cut while the gearbox shifts or the last brake command was above 0.5,
            // otherwise the clutch is engaged; the cut lasts only where SetSpeed leaves throttle
            // untouched, as it does below target while shifting.
            if ((gBox && gBox.Shifting) || brake > 0.5f)
            {
                car.acceleration = 0f;
            }
            else
            {
                car.clutch = 0;
            }

            // Setting final motor forces
            SetSpeed();

            // Vehicle Idle/stucked into the track? Reset the car
            if ((speed < 5f && car.acceleration > 0f) ||
                 (car.IsUpside || !car.IsGrounded && speed < 5f))
            {
                // Reset trigers 
                if (Mode != AIMode.Stop && Mode != AIMode.Reset && Mode != AIMode.Finish) 
                {
                    // Wait few seconds, then reset
                    if (stuckCount++ > resetStuckCount)
                    {
                        // Reached when the car is slow under throttle, upside down, or airborne
                        // and slow, on the 302nd such step, since the count before incrementing is
                        // compared with 300; at a 0.02 s fixed step that is about 6 s. The count
                        // restarts and Reset mode takes over.
                        stuckCount = 0;
                        Mode = AIMode.Reset;
                    }
                }
            }
        }


        /// <summary>
        /// Signed gap along the midline from this driver to opponent, positive when the opponent is
        /// ahead. Near the start line the side that just crossed gets a lap added: with a 1000
        /// track and lookForwardDistance 100, driver at 20 and opponent at 950 give 950 - 1020 =
        /// -70, the opponent just behind. Returns 0 for null, car-less or self.
        /// </summary>
        private float GetMidDistanceFrom(Driver opponent)
        {
            if (opponent != null && opponent.car != null && opponent != driver)
            {
                float driverDistance = driver.positionOnTrack;
                float opponentDistance = opponent.positionOnTrack;

                // Lap Change offset
                if (driverDistance < lookForwardDistance && opponentDistance > (maxPositionOnTrack - lookForwardDistance))
                {
                    driverDistance += maxPositionOnTrack;
                }
                else
                {
                    if (opponentDistance < lookForwardDistance && driverDistance > (maxPositionOnTrack - lookForwardDistance))
                    {
                        opponentDistance += maxPositionOnTrack;
                    }
                }

                return opponentDistance - driverDistance;
            }
            return 0f;
        }


        /// <summary>
        /// ResetCar method.
        /// </summary>
        private void ResetCar()
        {
            // Puts a stuck car back on the track beside the midline, unless other moving cars are
            // close behind or ahead along the midline.
            if (race == null) 
            {
                race = RaceManager.Instance.Race;
            }
            if (race != null && driver != null && driver.Midline != null && driver.Midline.Length > 0)
            {
                bool clearPlace = true;
                float minDistance = float.MaxValue;

                // A car faster than 20 whose gap lies between one car length behind and minOffset
                // ahead blocks the reset; minOffset is 250 when that car is the player, else 150,
                // and is cut to 30% (75 or 45) when this car is the player.
                for (int y = 0; y < race.drivers.Count; y++)
                {
                    Driver opponent = race.drivers[y];
                    if (opponent != null && opponent.car != null && opponent != driver)
                    {
                        float dist = GetMidDistanceFrom(opponent);
                        float minOffset = (opponent.car.Driver.isPlayer) ? 250f : 150f;
                        minOffset *= (driver.isPlayer) ? 0.3f : 1f;
                        if (dist > -carLength && dist < minOffset && opponent.car.speed > 20f)
                        {
                            minDistance = (dist < minDistance) ? dist : minDistance;
                            clearPlace = false;
                        }
                    }
                }

                Vector3 resetPoint = Vector3.zero;
                // The reset spot is offset from the midline along overtakeNormal by laneWidth -
                // carWidth; a 4.2 lane gives 0.7.
                Vector3 offset = driver.overtakeNormal * (laneWidth - (carWidth * 1f));
                if (!clearPlace)
                {
                    // When blocked, an AI car returns to its previous mode and retries after being
                    // stuck again; the player's car stays in Reset and retries every step.
                    if (!driver.isPlayer)
                        Mode = oldmode;
                    return;
                }

                resetPoint = driver.positionOnMidline + offset;
                Vector3 nextResetPoint = driver.nextMidPoint + offset;


                bool wrongDir = true;
                // The spot steps back one car length along the midline direction until no other
                // car is within 1.5 car lengths (9.75).
                Vector3 teleportDireciton = (nextResetPoint - resetPoint).normalized * carLength;
                while (wrongDir)
                {
                    wrongDir = false;
                    foreach (Driver opponent in race.drivers)
                    {
                        if (opponent != driver)
                        {
                            if ((opponent.car.transform.position - resetPoint).magnitude < carLength * 1.5f)
                            {
                                resetPoint -= teleportDireciton;
                                wrongDir = true;
                                break;
                            }
                        }
                    }
                }
                // Heading is taken perpendicular to overtakeNormal in the ground plane: a normal
                // of (1, 0, 0) faces (0, 0, -1).
                Quaternion car2nextWp = Quaternion.LookRotation(new Vector3(driver.overtakeNormal.z, 0, -driver.overtakeNormal.x));
                car.SetPosition(resetPoint, car2nextWp, 0f);
            }
            else
            {
                // Without race or midline data the car is only righted in place, keeping its
                // heading.
                car.SetPosition(transform.position, Quaternion.Euler(0f, transform.rotation.eulerAngles.y, 0f), 0f);
            }
            // FixCar clears forces and sets neutral, and assigning the old mode reruns that mode's
            // setup.
            FixCar();
            Mode = oldmode;
        }

        
        /// <summary>
        /// Revving method.
        /// </summary>
        private void Revving()
        {
            // AI specific revving
            if (!driver.isPlayer)
            {
                // AI cars only: held clutch, first gear and half throttle make them rev on the
                // grid; the player's car is untouched.
                car.clutch = 1;
                if (car.Gear != (int)GearBox.Gears.D1)
                {
                    car.Gear = (int)GearBox.Gears.D1;
                }
                car.acceleration = 0.5f;
            }
        }


        /// <summary>
        /// SetActiveWaypoint method.
        /// </summary>
        private void SetActiveWaypoint()
        {
            // Locates the car's front on the target line. With nearestLine 3 of 10 waypoints, the
            // previous waypoint is 2 and the active one 4; nearestLine 0 gives previous 9, and
            // nearestLine 9 gives active 0. Without target points both stay as they were.
            currentCarPos = FindCarPositionOnTargetLine(car.front.position);
            if (currentCarPos == null || driver == null) 
            {
                return;
            }
            int currentWPId = currentCarPos.nearestLine;
            previousActiveWaypoint = (currentWPId == 0) ? waypointList[waypointList.Count - 1] : waypointList[currentWPId - 1];
            activeWaypoint = (currentWPId == waypointList.Count - 1) ? waypointList[0] : waypointList[currentWPId + 1];
        }


        /// <summary>
        /// SetMovingWaypoint method.
        /// </summary>
        private void SetMovingWaypoint()
        {
            // Picks the racing-line aim point by walking a look-ahead distance along the target
            // points from the car's projected position, then blends it into targetPointPos.
            if (currentCarPos == null || driver == null) 
            {
                return;
            }
            int curLine = currentCarPos.nearestLine;
            Vector3 position = currentCarPos.pos;
            Vector3 target = targetPointPos;

            if (this.emergency)
            {
                target = new Vector3(position.x + 4f, position.y, position.z + 5f);
            }

            // The active waypoint's curve and no-overtake flags are published on the driver, where
            // other cars' AI also read them.
            driver.leftCurve    = activeWaypoint.leftCurve;
            driver.rightCurve   = activeWaypoint.rightCurve;
            driver.noOvertake   = activeWaypoint.noOvertake;

            float wpLookAhead = 0f;
            float lookAhead = 0f;
            freeLaneWidth = laneWidth * 0.8f;
            lookAhead = 15f;

            // Look-ahead grows with speed: in curves speed / 5 clamped to 10..100, on straights
            // speed / 2 clamped to 40..200. At speed 150 that is 30 in a curve or 75 on a
            // straight, making lookForwardDistance 60 or 150.
            if (driver.leftCurve || driver.rightCurve)
            {
                lookAhead = wpLookAhead + Mathf.Clamp((car.speed) / 5f, 10f, 100f);
                freeLaneWidth = laneWidth * 0.45f;
            }
            else
            {
                lookAhead = wpLookAhead + Mathf.Clamp((car.speed) / 2f, 40f, 200f);   
            }

            lookForwardDistance = lookAhead * 2f;

            if (overtakeInProgress)
            {
                if (driver.leftCurve || driver.rightCurve)
                {
                    freeLaneWidth = (driver.rightCurve && driver.overtakeRight || driver.leftCurve && driver.overtakeLeft) ? laneWidth * 0.55f : laneWidth * 0.25f;    
                }
            }

            // When the car is inside the free band and not waiting, and the end of its current
            // segment is at least lookAhead away, that point becomes the aim and the walk below is
            // skipped.
            if (race != null && Mathf.Abs(driver.distanceFromMidline) < freeLaneWidth && !overtakeWait)
            {
                Vector3 nextTargetPoint = targetPointList[(curLine + 1) % targetPointList.Count];
                float dist = (
                    new Vector2(this.transform.position.x, this.transform.position.z) -
                    new Vector2(nextTargetPoint.x, nextTargetPoint.z)
                    ).sqrMagnitude;
                if (dist >= (lookAhead * lookAhead))
                {
                    target = nextTargetPoint;
                    lookAhead = 0f;
                }
            }

            // Walks segment ends forward, wrapping at the end of the list and spending lookAhead
            // on each leg; the leg that would overshoot is cut at the remaining distance. With
            // lookAhead 75, next point 30 away and the one after 60 beyond, the aim lands 45 along
            // the second leg. A waypoint lookAhead other than -1 caps what remains.
            while (lookAhead > 0f)
            {
                curLine++;
                if (curLine == targetPointList.Count)
                {
                    curLine = 0;
                }

                target = targetPointList[curLine];
                float targetDistance = Vector2.Distance(
                    new Vector2(target.x, target.z),
                    new Vector2(position.x, position.z)
                );
                if (targetDistance >= lookAhead)
                {
                    target = position + (target - position).normalized * lookAhead;
                    lookAhead = 0f;
                }
                else
                {
                    lookAhead -= targetDistance;
                    AIWaypoint CurrWaypoint = (curLine == waypointList.Count) ? waypointList[0] : waypointList[curLine];
                    if (CurrWaypoint.lookAhead != -1f)
                    {
                        lookAhead = Mathf.Min(CurrWaypoint.lookAhead, lookAhead);
                    }
                }
                position = target;
            }

            // Blend factor 50 × fixedDeltaTime; at a 0.02 s step that is 1, so the racing-line
            // point is taken unblended.
            SetTargetPos(target, 50f);
        }


        /// <summary>
        /// CheckOpponents method.
        /// </summary>
        private void CheckOpponents()
        {
            // Classifies every other driver by along-track gap and lateral offset, fills
            // sideObstacle and frontObstacle, sets the driver's blocked flags and takes the
            // nearest front car as closestOpponent.
            if (driver == null) 
            {
                return;
            }

            frontObstacle.Clear();
            sideObstacle.Clear();
            if (race == null)
            {
                race = RaceManager.Instance.Race;
            }
            // Needs at least two drivers; otherwise the lists stay empty and closestOpponent keeps
            // its value.
            if (race == null || race.drivers == null || race.drivers.Count < 2 || car == null) 
            {
                return;
            }

            float nearest = float.MaxValue;
            float nearestSide = float.MaxValue;
            opponentToClose = false;

            if (!overtakeInProgress)
            {
                closestOpponent = null;
            }
            for (int y = 0; y < race.drivers.Count; y++)
            {
                if (race.drivers[y] != driver && race.drivers[y] != null)
                {
                    Driver opponent = race.drivers[y];
                    if (opponent.car == null) 
                    {
                        continue;
                    }
                    float opponentSideDistance = GetSideDistance(opponent.car, driver.car, true);
                    float opponentMidDistance = GetMidDistanceFrom(opponent);

                
                    // Alongside means ahead by less than the opponent's length plus 2 and within
                    // carWidth + 1 (4.5) sideways. A car with the larger distanceFromMidline
                    // blocks the left, one with the smaller blocks the right, and equal offsets
                    // block neither.
                    if (opponentMidDistance > 0f && opponentMidDistance < opponent.car.length + 2f && opponentSideDistance < carWidth + 1f)
                    {
                        // Blocked sides
                        sideObstacle.Add(opponent);
                        if (opponentMidDistance < nearestSide)
                        {
                            nearestSide = opponentMidDistance;
                        }
                        if (opponent.distanceFromMidline > driver.distanceFromMidline)
                        {
                            driver.blockedLeft = true;
                        }
                        else if (opponent.distanceFromMidline < driver.distanceFromMidline)
                        {
                            driver.blockedRight = true;
                        }   
                    }


                    // Ahead within lookForwardDistance, within 4.5 sideways and not more than 10
                    // faster than this car; a gap under two car lengths (13) also sets
                    // opponentToClose.
                    if (opponentMidDistance > 0f && opponentMidDistance < lookForwardDistance && (driver.car.speed > opponent.car.speed - 10f && opponentSideDistance < carWidth + 1f))
                    {
                        frontObstacle.Add(opponent);
                        if (opponentSideDistance < carWidth + 2f && opponentMidDistance < carLength * 2f)
                        {
                            opponentToClose = true;
                        }
                        if (opponentMidDistance < nearest)
                        {
                            closestOpponent = opponent;
                            nearest = opponentMidDistance;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Lateral offset of front in rear's local frame: cos(atan2(z, x)) × magnitude equals the
        /// local x when the height difference is 0, positive to rear's right. A local position (3,
        /// 0, 4) gives 3. With useAbs the side is dropped.
        /// </summary>
        private float GetSideDistance(CarLogic front, CarLogic rear, bool useAbs = true)
        {
            Transform opponent     = front.transform;
            Transform driverToMove = rear.transform;
            Vector3 inversePoint = driverToMove.InverseTransformPoint(opponent.position);
            float angle  = Mathf.Atan2(inversePoint.z, inversePoint.x);
            float fuicX = Mathf.Cos(angle) * inversePoint.magnitude;
            
            return (useAbs) ? Mathf.Abs(fuicX): fuicX;
        }


        private bool VectorIntersection(Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3)
        {
            if (v0 == v2 || v0 == v3 || v1 == v2 || v1 == v3)
            {
                return false;
            }

            float dX10 = v1.x - v0.x;
            float dY10 = v1.y - v0.y;
            float dX32 = v3.x - v2.x;
            float dY32 = v3.y - v2.y;

            float denominator = dY32 * dX10 - dX32 * dY10;
            if (denominator == 0.0f)       // parallel; 
            {
                return false;
            }

            float dX02 = v0.x - v2.x;
            float dY02 = v0.y - v2.y;
            float ua = (dX32 * dY02 - dY32 * dX02) / denominator;
            float ub = (dX10 * dY02 - dY10 * dX02) / denominator;

            if (ua >= 0.0f && ub >= 0.0f)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// OvertakeDecision method.
        /// </summary>
        private void OvertakeDecision()
        {
            // Starts an overtake against closestOpponent and chooses a side. overtakeInProgress is
            // set even when no side is free; the car then either waits behind or is forced to one
            // side.
            if (driver == null || closestOpponent == null) 
            {
                overtakeInProgress = false;
                overtakeWait = false;
                return;
            }
            opponentToOvertake = closestOpponent;
            CarLogic opponentCarLogic = opponentToOvertake.car;
            overtakeInProgress = true;
            overtakeWait = false;
    
            // turningFactor is 0 when the cars point the same or opposite ways and 1 when square
            // to each other; 45 or 135 degrees gives 0.5. The footprint across the lane runs from
            // width to length: width 2, length 4.5 at 45 degrees gives 3.25, plus the 1.5 margin
            // makes 4.75.
            float angle = Vector3.Angle(transform.forward, opponentCarLogic.transform.forward);
            angle = (angle > 180)? angle - 180: angle;
            float turningFactor = (angle <= 90f) ? angle / 90 : (Mathf.Abs(90f - (angle - 90)) / 90);

            float opponentSize  = Mathf.Clamp(                      // Opponent carsize bas on turning factor
                opponentCarLogic.width + (turningFactor * (opponentCarLogic.length - opponentCarLogic.width)),
                opponentCarLogic.width,
                opponentCarLogic.length
            );
            opponentSize = opponentSize + overtakeDistance;
            // In a curve an opponent must be more than 20 slower to be passed on the outside of
            // the curve; on straights the side tests do not use this value.
            float opponentSpeedCoeff = (driver.leftCurve || driver.rightCurve) ? 20f: 1f;
            float sideDist           = GetSideDistance(opponentCarLogic, car, false);

            // Dynamic free-lane width
            freeLaneWidth = laneWidth;
            // Determine if blocked on sides or not
            float leftFree   = freeLaneWidth - (opponentToOvertake.distanceFromMidline);
            // Room on each side of the opponent within the lane, positive distanceFromMidline
            // being left: laneWidth 4.2 and the opponent at +1 leave 3.2 left and 5.2 right, so a
            // 4.75 footprint only fits right.
            float rightFree  = freeLaneWidth + (opponentToOvertake.distanceFromMidline);
            bool canLeft     = false;
            bool canRight    = false;

                
            // Sides are tested only when the opponent is off a no-overtake waypoint or more than
            // 30 below its own waypoint speed; otherwise both stay closed.
            if ( !opponentToOvertake.noOvertake || 
                opponentToOvertake.car.speed < opponentCarLogic.GetAI(false).wpSpeed - minSpeedDifference)
            {
                canLeft = (
                    (leftFree > opponentSize) && 
                    (!driver.rightCurve || (driver.rightCurve && opponentCarLogic.speed < car.speed - opponentSpeedCoeff)) && 
                    (!driver.blockedLeft && !opponentToOvertake.blockedLeft)
                );
                
                 canRight = (
                    (rightFree > opponentSize) && 
                    (!driver.leftCurve || (driver.leftCurve && opponentCarLogic.speed < car.speed - opponentSpeedCoeff)) && 
                    (!driver.blockedRight && !opponentToOvertake.blockedRight)
                );
                
                driver.canOvertakeLeft = canLeft;
                driver.canOvertakeRight = canRight;
            }

            // When both sides fit, the car keeps the side it already holds relative to the
            // opponent, a larger distanceFromMidline meaning left.
            if (canLeft && canRight)
            {
                if (driver.distanceFromMidline > opponentToOvertake.distanceFromMidline)
                {
                    driver.overtakeLeft = true;
                    driver.overtakeRight = false;
                }
                else
                {
                    driver.overtakeLeft = false;
                    driver.overtakeRight = true;
                }
                lastForcedSide = 0;
            }
            else
            {
                driver.overtakeLeft = canLeft;
                driver.overtakeRight = canRight;

                // With no side free, an opponent under 40 or already within 30 of its own AI
                // target speed is followed at matched speed. Otherwise a side is forced: left if
                // left was forced before or either car is in a left curve, else right by the same
                // rule, else away from the opponent's lateral offset, where 0 sets both flags and
                // records left.
                if (!canLeft && !canRight)
                {
                    float OpponentAIDesiredSpeed = opponentCarLogic.GetAI(false).desiredSpeed;
                    if (opponentCarLogic.speed < minRequiredSpeed || (OpponentAIDesiredSpeed > 0f && OpponentAIDesiredSpeed < 600f && opponentCarLogic.speed > (OpponentAIDesiredSpeed - minSpeedDifference)))
                    {
                        overtakeWait = true;
                        // Reset forced sife
                        lastForcedSide = 0;
                        MatchingSpeed(opponentToOvertake);
                    }
                    else
                    {
                        if (lastForcedSide < 0 || driver.leftCurve || opponentToOvertake.leftCurve)
                        {
                            driver.overtakeLeft = true;
                            driver.overtakeRight = false;
                            lastForcedSide = -1;
                        }
                        else if (lastForcedSide > 0 || driver.rightCurve || opponentToOvertake.rightCurve)
                        {
                            driver.overtakeLeft = false;
                            driver.overtakeRight = true;
                            lastForcedSide = 1;
                        }
                        else
                        {
                            driver.overtakeRight = (sideDist <= 0f) ? true : false;
                            driver.overtakeLeft = (sideDist >= 0f) ? true : false;
                            lastForcedSide = (driver.overtakeLeft) ? -1 : 1;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Overtaking method.
        /// </summary>
        private void Overtaking()
        {
            if (driver == null || !overtakeInProgress || (closestOpponent == null && opponentToOvertake == null))
            {
                overtakeInProgress = false;
                overtakeWait = false;
                lastForcedSide = 0;
                return;
            }

            // Next WP curve and forced direction doesnt match: reset
            if (activeWaypoint.leftCurve && !previousActiveWaypoint.leftCurve && driver.overtakeRight)
            {
                // A left curve starting at the active waypoint ends a pass on the right; the next
                // check does the same for a right curve and a pass on the left.
                overtakeInProgress = false;
                overtakeWait = false;
                lastForcedSide = 0;
                return;
            }

            // Next WP curve and forced direction doesnt match: reset
            if (activeWaypoint.rightCurve && !previousActiveWaypoint.rightCurve && driver.overtakeLeft)
            {
                overtakeInProgress = false;
                overtakeWait = false;
                lastForcedSide = 0;
                return;
            }

            // Switch opponent faster than previous
            if (closestOpponent != null) 
            {
                // The nearest front car replaces the target, so a newly closer car takes over the
                // pass.
                opponentToOvertake = closestOpponent;
            }
            	
            // Getting target properties
            CarLogic opponentCarLogic = opponentToOvertake.car;
            float opponentMidDist    = GetMidDistanceFrom(opponentToOvertake);
            float opponentWidth      = opponentCarLogic.width;
            float opponentHalfWidth = opponentWidth * 0.5f;
            float opponentLength     = opponentCarLogic.length;
            // Search range is 0.8 × speed (80 at speed 100), cut to a fifth (16) when either car
            // is in a curve; the pass ends if the opponent is further away or less than half its
            // width ahead.
            float overtakeSearchDist = 80f * speed * 0.01f;

            // Disable in cornering
            if (driver.leftCurve || driver.rightCurve || opponentToOvertake.rightCurve || opponentToOvertake.leftCurve)
            {
                overtakeSearchDist *= 0.2f;
            }
            
            // Overtake off distance: set inactive
            if (opponentMidDist < opponentHalfWidth || opponentMidDist > overtakeSearchDist)
            {
                overtakeInProgress = false;
                overtakeWait = false;
                lastForcedSide = 0;
                return;
            }

            // Wait to overtake	
            if (overtakeWait && !driver.leftCurve && !driver.rightCurve)
            {
                // Retry overtake decision
                OvertakeDecision();
                // While waiting on a straight the decision was just redone and alone shapes this
                // step, so a wait turns into a pass as soon as a side opens.
                return;
            }

            float sideSensitivity   = (opponentWidth + (carWidth)) * 0.7f;
            float opponentSideDist  = GetSideDistance(opponentCarLogic, this.car, true);
            // Further reasons to hold back: finishing on a circuit behind a car above 40, being
            // within its length and within 0.7 of the two widths sideways (3.85 for a width of 2),
            // following a braking car in a curve, or a no-overtake car still within 30 of its
            // waypoint speed.
            if (mode == AIMode.Finish && race.trackType == TrackType.CIRCUIT && opponentCarLogic.speed > minRequiredSpeed)
            {
                overtakeWait = true;
            }
            else if ((opponentMidDist > overtakeSearchDist && opponentSideDist > sideSensitivity))
            {
                overtakeWait = false;
            }
            else if ((opponentMidDist < opponentLength && opponentSideDist < sideSensitivity))
            {
                overtakeWait = true;
            }
            else if ((opponentToOvertake.rightCurve || opponentToOvertake.leftCurve) && opponentCarLogic.brake > 0.4f)
            {
                overtakeWait = true;
            }
            else if (opponentToOvertake.noOvertake)
            {
                if (opponentCarLogic.speed > opponentCarLogic.GetAI(false).wpSpeed - minSpeedDifference)
                {
                    overtakeWait = true;
                }
            }

            if (!overtakeWait)
            {
                Vector3 target = Vector3.zero;

                // Get tow-sides working values
                float overtakeSide               = (driver.overtakeLeft) ? 1 : -1;
                // overtakeSide is +1 for left and -1 for right. NX is where this car's side would
                // need to sit, the opponent's offset plus its width and margin toward that side;
                // RangeX is the room on that side, halved in a curve. Left pass, opponent at +1,
                // width 2: NX 4.5 against room 3.36 - 1 = 2.36, so alongside it the car waits.
                float opponentSizeR              = overtakeDistance + opponentWidth;
                float opponentOvertakeSideNX     = opponentToOvertake.distanceFromMidline + (opponentSizeR * overtakeSide);
                float opponentOvertakeSideRangeX = (freeLaneWidth - (opponentToOvertake.distanceFromMidline * overtakeSide));

                if (opponentToOvertake.leftCurve || opponentToOvertake.rightCurve)
                {
                    // Be cool on this
                    opponentOvertakeSideRangeX *= 0.5f;
                }

                if (
                    (opponentOvertakeSideNX > opponentOvertakeSideRangeX) && 
                    (opponentMidDist < opponentLength)
                    ) 
                {
                    overtakeWait = true;
                }
                else
                {
                    // Aim point: from the opponent, 3 lengths ahead along the previous-to-active
                    // waypoint direction while the gap is under three lengths (level with it
                    // otherwise), and sideways by the smaller of the room and twice its width.
                    // latOffset points right of the track direction, so subtracting it with side
                    // +1 moves the aim left.
                    Transform opponent = opponentCarLogic.transform;
                    float StrechedFreeX = Mathf.Min(opponentOvertakeSideRangeX, opponentCarLogic.width * 2f);
                    float StrechedFreeZ = (opponentMidDist < opponentCarLogic.length * 3) ? opponentCarLogic.length * 3f : 0f;
                    Vector3 direction = (activeWaypoint.transform.position - previousActiveWaypoint.transform.position).normalized;
                    direction.y = 0f;
                    Vector3 latOffset = new Vector3(direction.z, 0f, -direction.x);
                    target = opponent.position + (direction * (StrechedFreeZ)) - (latOffset * StrechedFreeX * overtakeSide);
                    // Blend factor 20 instead of 50 makes the overtake aim move gradually, 0.4 of
                    // the way per step at a 0.02 s step.
                    SetTargetPos(target, 20f);
                }
            }
            else
            {
                // While waiting the car follows the racing line and, once within one opponent
                // length, matches speed.
                SetMovingWaypoint();
                if (opponentMidDist < opponentLength)
                {
                    MatchingSpeed(opponentToOvertake);
                }
            }
        }
        
       
        /// <summary>
        /// SetTargetPos method.
        /// </summary>
        private void SetTargetPos(Vector3 pos, float speed)
        {
            // Moves the aim point toward pos by fixedDeltaTime × speed of the remaining way;
            // Vector3.Lerp clamps that factor to 1.
            if (prevTargetPoint != Vector3.zero)
            {
                targetPointPos = Vector3.Lerp(prevTargetPoint, pos, Time.fixedDeltaTime * speed);
            }
            else
            {
                targetPointPos = pos;
            }
            prevTargetPoint = targetPointPos;
        }

        /// <summary>
        /// MatchingSpeed method.
        /// </summary>
        private float MatchingSpeed(Driver op)
        {        
            // Reacts only to a slower opponent. If braking to its speed needs at least the
            // straight-line gap plus 12, it raises emergency and, when the opponent is above its
            // floor (waypoint speed - 30, at least 40), aims 5 below it when too close or 2 below
            // otherwise, never under 20. Returns desiredSpeed, unchanged when nothing applies.
            if (op.car.speed < speed)
            {
                float opponentBreakDistance = GetRequiredBrakingDistance(this.speed, op.car.speed);
                float opponentDesiredSpeed = Mathf.Max(op.car.GetAI(false).wpSpeed - minSpeedDifference, minRequiredSpeed);
                freeDistance = (op.car.transform.position - this.transform.position).magnitude;
                // Braking from 100 to 60 with friction factor 5 needs about 65, so a 50 gap (62
                // with the margin) triggers the emergency.
                if (opponentBreakDistance >= freeDistance + 12f)
                {
                    this.emergency = true;
                    if (op.car.speed > opponentDesiredSpeed)
                    {                         
                        desiredSpeed = (opponentToClose) ? op.car.speed - 5f : op.car.speed - 2f; 
                        if (desiredSpeed < minRequiredSpeed / 2f)
                        {
                            desiredSpeed = minRequiredSpeed / 2f;
                        }
                    }
                }
                else 
                {
                    freeDistance = 0f;
                    this.emergency = false;
                }
            }
            return desiredSpeed;
        }

        /// <summary>
        /// SteerCar method.
        /// </summary>
        private void SteerCar()
        {
            // Turns the aim point into a steering command: bearing to the point, nudged away from
            // blocked sides, scaled by the steering's maximum angle, limited by speed and eased in
            // at a speed-dependent rate.
            float maxSteer = 50;
            Vector3 relativePoint = targetPointPos;
        
            // In an emergency the aim shifts 5 along world x, to +x when blocked on the left and
            // to -x otherwise, and 1 back along world z; the shifted point is stored as the new
            // aim.
            if (emergency)
            {
                if (driver.blockedLeft)
                {
                    relativePoint = new Vector3(targetPointPos.x + 5f, targetPointPos.y, targetPointPos.z - 1f);
                }
                else 
                {
                    relativePoint = new Vector3(targetPointPos.x - 5f, targetPointPos.y, targetPointPos.z - 1f);
                }
                targetPointPos = relativePoint;
            }

            Vector3 inversePoint = transform.InverseTransformPoint(targetPointPos);
            // inversePoint.x / magnitude is the sine of the bearing, so 45 means full lock: a
            // point at local (5, 0, 10) gives about 20.1.
            float angle      = inversePoint.x / inversePoint.magnitude * 45f;

            if (driver.blockedLeft)
            {
                angle += 0.75f;
            }
            if (driver.blockedRight)
            {
                angle -= 0.75f;
            }
            
            // Normalised to -1..1, then capped at 1 - speed / 400 with a floor of 0.2: at speed
            // 200 at most half lock, from 320 upward 0.2.
            angle = Mathf.Clamp(angle / steering.steerMaxAngle, -1f, 1f);
            float limit = Mathf.Clamp((1f - (speed / 400f)), 0.2f, 1f);
            angle = Mathf.Clamp(angle, -limit, limit);
            // Steering rate falls from 50 at rest to 2.5 at speed 600; at 300 it is 26.25, so with
            // a 0.02 s step the wheel covers about half the remaining gap each step.
            maxSteer = Mathf.Lerp(maxSteer, maxSteer * 0.05f, Mathf.Clamp01(speed / 600f));
            steering.steerAngle = Mathf.Lerp(steering.steerAngle, angle, Time.deltaTime * maxSteer);
        }


        /// <summary>
        /// CalculateDesiredSpeed method.
        /// </summary>
        private void CalculateDesiredSpeed()
        {
            // Derives desiredSpeed and the brakingDistance/freeDistance pair from the active
            // waypoint, its next brake point and any opponent being passed; SetSpeed turns the
            // result into pedals.
            freeDistance = 0f;
            if (activeWaypoint == null)
            {
                return;
            }
            float desiredBraking = 0f;
            // desiredBraking is a cap applied at the end: in an emergency the opponent's speed -
            // 10 (at least 20); when finishing half the previous step's waypoint speed, up to 80;
            // when waiting behind a car more than 30 below its waypoint speed, its speed - 4 (at
            // least 40), which also ends the wait.
            if (emergency)
            {
                overtakeWait = false;
                desiredBraking = Mathf.Max(opponentToOvertake.car.speed - 10f, minRequiredSpeed / 2f);
            }
            else if (mode == AIMode.Finish)
            {
                desiredBraking = Mathf.Clamp(wpSpeed * 0.5f, 0f, 80f);
            }
            else if (overtakeWait && opponentToOvertake != null && opponentToOvertake.car.speed < opponentToOvertake.car.GetAI(false).wpSpeed - minSpeedDifference)
            {
                overtakeWait = false;
                desiredBraking = Mathf.Max(opponentToOvertake.car.speed - 4f, minRequiredSpeed);
            }

            AIWaypoint target = activeWaypoint;
            brakingDistance   = 0f;
            freeDistance      = 0f;

            if (target != null)
            {
                // No desired speed set into the waypoint
                if (target != null && target.nextBrakepoint != null && target.nextBrakepoint.speed <= 0)
                {
                    return;
                }
                wpSpeed = (target.speed < 0) ? 600f : target.speed;
                // Spread braking distance on the track
                if (target.nextBrakepoint != null && 
                    target.nextBrakepoint != target && 
                    target.nextBrakepoint.speed < wpSpeed && 
                    target.nextBrakepoint.speed < speed)
                {
                    // Braking is spread ahead when the next brake point is slower than both the
                    // current limit and this car: from 150 toward 80 with factor 5 the car needs
                    // about 164, so once closer than that the brake point's speed becomes the
                    // limit.
                    brakingDistance = GetRequiredBrakingDistance(this.speed, target.nextBrakepoint.speed);
                    freeDistance = (target.nextBrakepoint.transform.position - this.transform.position).magnitude;
                    if (freeDistance < brakingDistance)
                    {
                        wpSpeed = (target.nextBrakepoint.speed < 0) ? 600f : target.nextBrakepoint.speed;
                    }
                }
                else
                {
                    // Otherwise distances and limit come from the active waypoint itself.
                    brakingDistance = GetRequiredBrakingDistance(this.speed, target.speed);
                    freeDistance = (target.transform.position - this.transform.position).magnitude;
                    wpSpeed = (target.speed < 0) ? 600f : target.speed;
                }
            }

            // Set desired speed
            if (opponentToOvertake != null && overtakeInProgress && overtakeWait)
            {
                // While waiting behind an opponent during an overtake the speed comes from
                // MatchingSpeed; otherwise the limit is clamped to 40..600.
                desiredSpeed = MatchingSpeed(opponentToOvertake);
            }
            else
            {
                desiredSpeed = Mathf.Clamp(wpSpeed, minRequiredSpeed, 600);
            }

            if (desiredSpeed < speed)
            {
                // When slowing, the opponent being passed also counts: the longer braking distance
                // and the shorter gap are kept.
                if (opponentToOvertake != null)
                {
                    float opBrakingDistance = GetRequiredBrakingDistance(this.speed, opponentToOvertake.car.speed);
                    brakingDistance = Mathf.Max(opBrakingDistance, brakingDistance);
                    freeDistance = Mathf.Min((opponentToOvertake.car.transform.position - this.transform.position).magnitude, freeDistance);
                }
                // If braking already fits in the room ahead, freeDistance is zeroed; at the finish
                // of a stage, time or practice run desiredSpeed also drops to 0 so the car stops.
                if (brakingDistance < freeDistance)
                {
                    if (mode == AIMode.Finish)
                    {
                        // Force stop at the end of the track
                        if (race.trackType == TrackType.STAGE || race.RaceMode == Race.Mode.TIME || race.RaceMode == Race.Mode.PRACTICE)
                        {
                            desiredSpeed = 0f;
                        }
                    }
                    freeDistance = 0f;
                }
            }

            // Clamp
            if(desiredBraking > 0 && desiredSpeed > desiredBraking)
            {
                desiredSpeed = desiredBraking;
            }
        }


        /// <summary>
        /// GetBrakeStop method.
        /// </summary>
        private float GetBrakeStop()
        {
            // Ek=0.5 * m * v^2 in J	 
            float em = 0.5f * car.Mass * car.speed * car.speed;
            float EfPowerMax = car.MaxBrakePower;
            float em_car = Mathf.Clamp01(em / EfPowerMax);
            return em_car;
        }


        /// <summary>
        /// GetRequiredBrakingDistance method.
        /// </summary>
        private float GetRequiredBrakingDistance(float currentSpeed, float targetSpeed)
        {
            // Braking distance (v² - t²) / (2 × f × 9.81), with f the surface factor × 5 ×
            // npcSkill × frontGrip; from 100 to 60 with f = 5 that is 6400 / 98.1, about 65.
            // Returns 0 when no slowing is needed or a speed is invalid, 100 without brake power,
            // and never less than 1.
            if (currentSpeed <= 0 || currentSpeed < targetSpeed || targetSpeed < 0)
            {
                return 0f;
            }

            if (car.MaxBrakePower <= 0)
            {
                return 100f;
            }

            float frictionFactor = GetSurfaceFrictionFactor();
            frictionFactor *= 5 * npcSkill * car.frontGrip;
            
            float distance = ((currentSpeed * currentSpeed) - (targetSpeed * targetSpeed)) / (2 * frictionFactor * 9.81f);
            return distance < 1f ? 1f : distance;
        }

        /// <summary>
        /// SetSpeed method.
        /// </summary>
        private void SetSpeed()
        {
            // Order matters: emergency, waypoint brake and end-of-stage coasting return early;
            // otherwise the car accelerates below its target or brakes above it, and the brake is
            // finally reduced while steering.
            if (emergency)
            {
                car.acceleration = 0f;
                car.brake = 1f;
                return;
            }

            // A waypoint brake value applies whenever the car is finishing or above its target;
            // throttle a is eased by a factor of a, so 0.8 becomes 0.48.
            if ((activeWaypoint.brake > 0f) && (mode == AIMode.Finish || desiredSpeed < car.speed))
            {
                car.brake = activeWaypoint.brake;
                car.acceleration = Mathf.Lerp (car.acceleration, car.acceleration * 0.5f, car.acceleration);
                acceleration = car.acceleration;
                brake = car.brake;
                return;
            }

            // Without a race, or when a stage is finished by anyone but the winner, the car coasts
            // with both pedals released.
            if (race == null || (race.trackType == TrackType.STAGE && mode == AIMode.Finish && driver.result.position > 1))
            {
                // FINAL HERE!
                acceleration       = 0f;
                brake              = 0f;
                car.acceleration   = acceleration;
                car.brake          = brake;
                return;
            }

            // The aimed speed is the target scaled by skill, never below 40: 120 at skill 0.9
            // gives 108.
            float DesiredFix           = Mathf.Max(minRequiredSpeed, desiredSpeed * npcSkill);
            // Mid-shift neither branch runs, and the pedals stay as the cut in Ai left them.
            if (speed < DesiredFix && gBox != null && !gBox.Shifting)
            {
                car.brake = 0f;
                
                // Skid on acceleration
                float forcedAccMask      = 0.1f;
                // Slide thresholds per drive layout and surface: front slide above forcedAccMask
                // or rear slide above npcDriftMask counts as sliding. Rear drive uses 0.1/0.2 on
                // tarmac and 0.09/0.16 elsewhere; front drive 0.095/0.28 on tarmac and 0.17/0.25
                // elsewhere, and uses front grip instead of rear.
                float npcDriftMask       = 0.2f;
                float tireGrip           = car.rearGrip;
                // Front wheel
                if (isFrontWheelDrive)
                {
                    tireGrip         = car.frontGrip;
                    if (car.Surface == SurfaceMap.SurfaceType.TARMAC || car.Surface == SurfaceMap.SurfaceType.RACETARMAC)
                    {
                        forcedAccMask    = 0.095f;
                        npcDriftMask     = 0.28f;
                    }
                    else
                    {
                        forcedAccMask    = 0.17f;
                        npcDriftMask     = 0.25f;
                    }
                }
                // Rear wheel
                else
                {
                    if (car.Surface != SurfaceMap.SurfaceType.TARMAC && car.Surface != SurfaceMap.SurfaceType.RACETARMAC)
                    {
                        forcedAccMask    = 0.09f;
                        npcDriftMask     = 0.16f;
                    }
                }
                // General Handling
                if (car.rearSideSlide > 0.5f && car.frontSideSlide > 0.5f)
                {
                    // Both axles sliding past 0.5 cuts throttle completely.
                    car.acceleration     = 0f;
                }
                else
                {
                    // Above 40 and sliding past a threshold, throttle falls from the grip-based
                    // maximum to 0 as the mean slide reaches 0.5: a maximum of 0.9 with mean slide
                    // 0.25 gives 0.45. Upshifts are blocked meanwhile.
                    if ((car.rearSideSlide > npcDriftMask || car.frontSideSlide > forcedAccMask) && speed > minRequiredSpeed)
                    {
                        float slideDrift     = (car.rearSideSlide + car.frontSideSlide) / 2;
                        float maxAcceleration = GetSurfaceFrictionFactor();
                        maxAcceleration *= tireGrip;                         // Tire grip adaptation
                        maxAcceleration *= npcSkill;                         // Driver error
                        // Empirical overtake cornering help
                        if (overtakeInProgress && overtakeWait)
                        {
                            maxAcceleration *= 0.8f;
                        }
                        car.acceleration = Mathf.Clamp01(Mathf.Lerp(maxAcceleration, 0f, slideDrift * 2f));
                        car.shiftUpAllowed = false;
                    }
                    else
                    {
                        // Driver skills handling
                        float rate = (overtakeInProgress && overtakeWait) ? 40f : 10f;
                        // Without sliding, full throttle when the room exceeds braking needs by
                        // over 50; otherwise throttle eases from 1 toward 0.1 as speed nears the
                        // target, four times faster while waiting. At a 0.02 s step, rate 0.2,
                        // speed 100 and target 108, throttle is about 0.83.
                        rate *= Time.fixedDeltaTime;
                        if (freeDistance - brakingDistance > 50f)
                        {
                            car.acceleration = 1f;
                        }
                        else
                        {
                            car.acceleration = Mathf.Lerp(1f, 0.1f, (speed / DesiredFix) * rate );
                            car.ShiftAllowed = true;
                        }
                    }
                }
            }
            else if (speed >= DesiredFix && speed > 0)
            {
                // At or above the target: freeDist is at least 2, and the local brake is a braking
                // distance, scaled by 0.9 when waiting or close and by 1.2 otherwise.
                float freeDist = Mathf.Max(2f, freeDistance);
                float brake = GetRequiredBrakingDistance(speed, DesiredFix);
                brake *= (overtakeWait || opponentToClose) ? 0.9f : 1.2f;
                float realDesiredFix = DesiredFix > 0f ? DesiredFix : 1f;
                // Within 5 over the target, or with room to slow, throttle stays between 60% and
                // 100% of last step's value by target/speed; otherwise the brake is (1 -
                // target/speed) × 5 within 0.3..0.95, so speed 120 at target 108 gives 0.5 and
                // speed 150 gives 0.95.
                if (speed - DesiredFix < 5f || freeDist >= brake)
                {
                    car.acceleration = Mathf.Lerp(acceleration * 0.6f, acceleration, realDesiredFix / speed);
                    car.brake = 0f;
                }
                else
                {
                    car.brake = Mathf.Clamp(((1f - (DesiredFix / speed)) * 5f), 0.3f, 0.95f);
                    car.acceleration = 0f;
                }
            }
            // Brake shrinks with steering: a steer angle of 0.4 leaves 60% of it. The results are
            // mirrored into the fields read on the next step.
            car.brake *= (1 - Mathf.Abs(car.SteerAngle));
            acceleration         = car.acceleration;
            brake                = car.brake;
            prevSpeed = speed;
        }
   

        /// <summary>
        /// GetSurfaceFrictionFactor method.
        /// </summary>
        private float GetSurfaceFrictionFactor()
        {
            // Grip factor from the surface and the tire type stored in Ready mode, lowered further
            // for front drive on tarmac and rear drive on loose surfaces; unlisted surfaces give
            // 1. Gravel with slicks on a rear-drive car gives 0.4 × 0.95 = 0.38.
            float npcSurfaceMask = 1;
            switch (car.Surface)
            {
                // Tarmac base
                case SurfaceMap.SurfaceType.TARMAC:
                    switch (tireType)
                    {
                        case Tire.TireType.street:
                            npcSurfaceMask = 1f;
                            break;
                        case Tire.TireType.slick:
                        case Tire.TireType.drag:
                            npcSurfaceMask = 1f;
                            break;
                        case Tire.TireType.offroad:
                            npcSurfaceMask = 0.9f;
                            break;
                    }

                    if (isFrontWheelDrive)
                    {
                        npcSurfaceMask *= 0.9f;
                    }
                    break;

                case SurfaceMap.SurfaceType.RACETARMAC:
                    switch (tireType)
                    {
                        case Tire.TireType.street:
                            npcSurfaceMask = 1f;
                            break;
                        case Tire.TireType.slick:
                        case Tire.TireType.drag:
                            npcSurfaceMask = 1f;
                            break;
                        case Tire.TireType.offroad:
                            npcSurfaceMask = 1f;
                            break;
                    }
                    if (isFrontWheelDrive)
                    {
                        npcSurfaceMask *= 0.95f;
                    }
                    break;

                // Mud
                case SurfaceMap.SurfaceType.GRAVEL:
                case SurfaceMap.SurfaceType.DIRT:
                case SurfaceMap.SurfaceType.SALTLAKE:
                    switch (tireType)
                    {
                        case Tire.TireType.street:
                            npcSurfaceMask = 0.7f;
                            break;
                        case Tire.TireType.slick:
                        case Tire.TireType.drag:
                            npcSurfaceMask = 0.4f;
                            break;
                        case Tire.TireType.offroad:
                            npcSurfaceMask = 0.8f;
                            break;
                    }

                    if (!isFrontWheelDrive)
                    {
                        npcSurfaceMask *= 0.95f;
                    }
                    break;

                case SurfaceMap.SurfaceType.MUD:
                case SurfaceMap.SurfaceType.SNOW:
                case SurfaceMap.SurfaceType.SAND:
                case SurfaceMap.SurfaceType.GRASS:
                    switch (tireType)
                    {
                        case Tire.TireType.street:
                            npcSurfaceMask = 0.7f;
                            break;
                        case Tire.TireType.slick:
                        case Tire.TireType.drag:
                            npcSurfaceMask = 0.6f;
                            break;
                        case Tire.TireType.offroad:
                            npcSurfaceMask = 0.9f;
                            break;
                    }
                    if (!isFrontWheelDrive)
                    {
                        npcSurfaceMask *= 0.9f;
                    }
                    break;
            }
            return npcSurfaceMask;
        }


        private float ActiveWaypointMidlineDistance()
        {
            float minDist = float.MaxValue;
            int nIndex = -1;
            Vector3 aiPosition = activeWaypoint.transform.position;

            int iSize = driver.Midline.Length;
            for (int i = 0; i < iSize - 1; ++i)
            {
                Vector3 p0 = driver.Midline[i].position;
                Vector3 p1 = driver.Midline[i + 1].position;
                float d    = dist3(p0.x, p0.z, p1.x, p1.z, aiPosition.x, aiPosition.z);
                if (d < minDist) 
                {
                    minDist = d;
                    nIndex  = i;
                }
            }

            if (driver.trackType == TrackType.CIRCUIT)
            {
                Vector3 p0 = driver.Midline[iSize - 1].position;
                Vector3 p1 = driver.Midline[0].position;
                float d    = dist3(p0.x, p0.z, p1.x, p1.z, aiPosition.x, aiPosition.z);
                if (d < minDist)
                {
                    minDist = d;
                    nIndex  = iSize - 1;
                }
            }

            Vector3 lineIntersection = Vector3.zero;
            Vector3 p1n = driver.Midline[nIndex].position;
            int nIndex2 = (nIndex == (iSize - 1)) ? 0 : (nIndex + 1);
            Vector3 p2n = driver.Midline[nIndex2].position;
            p1n.y = 0;
            p2n.y = 0;
            aiPosition.y = 0;
            CarLogic.getMidlinePosition (p1n, p2n, aiPosition, ref lineIntersection);

            return Vector2.Distance(
                new Vector2(lineIntersection.x, lineIntersection.z), 
                new Vector2(aiPosition.x, aiPosition.z)
            ) * Mathf.Sign((p2n.x - p1n.x) * (aiPosition.z - p1n.z) - (p2n.z - p1n.z) * (aiPosition.x - p1n.x));
        }

        /// <summary>
        /// Vector angle based method.
        /// </summary>
        private float GetSignedAngle(Quaternion q1, Quaternion q2)
        {
            // Basically the same as: float angle = Vector3.SignedAngle ( q1 * Vector3.forward, q2 * Vector3.forward, Vector3.up );
            Vector3 v1 = q1 * Vector3.forward;
            Vector3 v2 = q2 * Vector3.forward;
            float angle1 = Mathf.Atan2(v1.x, v1.z) * Mathf.Rad2Deg;
            float angle2 = Mathf.Atan2(v2.x, v2.z) * Mathf.Rad2Deg;
            float result = Mathf.DeltaAngle(angle1, angle2);    
            return result;
        }

        /// <summary>
        /// FindCarPositionOnTargetLine method.
        /// </summary>
        private CarPosition FindCarPositionOnTargetLine(Vector3 pos)
        {
            // Projects pos onto the nearest target-line segment in XZ and returns the point with
            // the segment's start index; segment i runs from point i to i + 1. Returns null with
            // no target points.
            int iSize = targetPointList.Count;
            if (iSize < 1)
            {
                return null;
            }

            float minDist = float.MaxValue;
            int nIndex = -1;

            Vector3 p0 = targetPointList[0];
            for (int i = 0; i < iSize - 1; ++i)
            {
                Vector3 p1 = targetPointList[i + 1];
                float d = dist3(p0.x, p0.z, p1.x, p1.z, pos.x, pos.z);
                p0 = p1;
                if (d < minDist)
                {
                    minDist = d;
                    nIndex = i;
                }
            }

            // The closing segment back to the first point is tested on circuits and also when no
            // race is known.
            if (race == null || race.trackType == TrackType.CIRCUIT)
            {
                p0 = targetPointList[iSize - 1];
                Vector3 p1 = targetPointList[0];
                float d = dist3(p0.x, p0.z, p1.x, p1.z, pos.x, pos.z);
                if (d < minDist)
                {
                    minDist = d;
                    nIndex = iSize - 1;
                }
            }

            Vector3 lineIntersection = Vector3.zero;
            Vector3 p1n = targetPointList[nIndex];
            int nIndex2 = (nIndex == (iSize - 1)) ? 0 : (nIndex + 1);
            Vector3 p2n = targetPointList[nIndex2];
            // The closing segment's end wraps to point 0.
            getTargetLinePosition(p1n, p2n, pos, ref lineIntersection);
            return new CarPosition(lineIntersection, nIndex);
        }

        /// <summary>
        /// getTargetLinePosition method.
        /// </summary>
        private bool getTargetLinePosition(Vector3 l1, Vector3 l2, Vector3 p0, ref Vector3 p)
        {
            // Projects p0 onto segment l1-l2 in XZ. The perpendicular helper point makes the
            // denominator the squared segment length, so u is the projection parameter: l1
            // (0,0,0), l2 (10,0,0) and p0 (4,0,3) give u = 0.4 and p at x 4, z 0. Outside 0..1, p
            // snaps to an end and false is returned; inside, only x and z are written, so p keeps
            // its incoming y.
            bool pointOnSegment = false;

            float x = p0.x + (l1.z - l2.z);
            float z = p0.z - (l1.x - l2.x);

            float dx = l2.x - l1.x;
            float dz = l2.z - l1.z;

            float gx = x - p0.x;
            float gz = z - p0.z;

            float denominatorg = gz*dx - gx*dz;
            if (denominatorg == 0)
            {
                p = l1;
                return pointOnSegment;
            }
            float u = (((x - p0.x) * (l1.z - p0.z)) - ((z - p0.z) * (l1.x - p0.x))) / denominatorg;
            if (u < 0)
            {
                p = l1;
            }
            else if (u > 1)
            {
                p = l2;
            }
            else
            {
                pointOnSegment = true;
                p.x = l1.x + (l2.x - l1.x) * u;
                p.z = l1.z + (l2.z - l1.z) * u;
            }
            return pointOnSegment;
        }

        /// <summary>
        /// dist3 method.
        /// </summary>
        float dist3(float x1, float y1, float x2, float y2, float x, float y)
        {
            // Squared distance from (x, y) to segment (x1, y1)-(x2, y2), fine for comparisons.
            // Segment (0,0)-(10,0): point (5,3) projects at param 0.5 and gives 9; point (-2,1)
            // clamps to the start and gives 5. A zero-length segment keeps param -1 and measures
            // to the start point.
            float A = x   - x1;
            float B = y   - y1;
            float C = x2  - x1;
            float D = y2  - y1;
            float dot    = A * C + B * D;
            float len_sq = C * C + D * D;
            float param  = -1;
            if (len_sq != 0) //in case of 0 length line
            {
                param    = dot / len_sq;
            }

            float xx, yy;

            if (param < 0)
            {
                xx = x1;
                yy = y1;
            }
            else if (param > 1)
            {
                xx = x2;
                yy = y2;
            }
            else
            {
                xx = x1 + param * C;
                yy = y1 + param * D;
            }

            float dx = x -  xx;
            float dy = y -  yy;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Follows time-of-day changes for AI drivers: lights on at DAWN, SUNSET and NIGHT, off at
        /// DAY; other values and events leave them unchanged.
        /// </summary>
        public void ProcessGameEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "TimeOfDay":

                    if (car.Driver != null && !car.Driver.isPlayer)
                    {
                        switch (data)
                        {
                            case "DAWN":
                            case "SUNSET":
                            case "NIGHT":
                                car.lightSwitch = true;
                                break;
                        }
                    }
                    if (car.Driver != null && !car.Driver.isPlayer)
                    {
                        switch (data)
                        {
                            case "DAY":
                                car.lightSwitch = false;
                                break;
                        }
                    }
                    break; 
            }
        }

        /// <summary>
        /// On a NewLap event whose data is this driver's name, an AI car gets a full pit service.
        /// </summary>
        public void ProcessRaceEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "NewLap":
                    if (data == driver.Name && !driver.isPlayer)
                    {
                        PitWork(true);
                    }
                    break;

            }
        }
        
        /// <summary>
        /// PitWork method.
        /// </summary>
        public void PitWork(bool fullupdate = true)
        {
            // Always runs: fuel under 10 gets 15 more; oil below 90% or with modifier below 0.9 is
            // refilled and its modifier set to 0.9, lowering a higher one; water goes to 90%;
            // tires are raised to at least 0.7 and refilled.
            if (car.fuel != null && car.fuel.Amount < 10f)
            {
                
                car.fuel.Amount += 15f;
            }
            if (car.oil != null)
            {
                if (car.oil.Amount < (car.oil.MaxAmount * 0.9) || car.oil.Modifier < 0.9f)
                {
                    car.oil.Amount = car.oil.MaxAmount;
                    car.oil.Modifier = 0.9f;
                }
            }
            if (car.water != null && car.water.Amount < (car.water.maxAmount * 0.9))
            {
                car.water.Amount = (car.water.maxAmount * 0.9f);
            }
            if (car.tires != null && car.tires.Count > 0)
            {
                foreach (Tire t in car.tires)
                {
                    if (t.Modifier < 0.7f)
                    {
                        t.Modifier = 0.7f;
                    }
                    t.Refill();
                }
            }

            // Full service only: components below a threshold are raised, body from under 0.9 to
            // 0.95, air filter from under 0.8 to 0.9, engine, ignition, gearbox and steering to
            // 0.9, clutch to 0.8, brakes from under 0.8 to 0.9.
            if (fullupdate)
            {
                if (car.body != null && car.body.Modifier < 0.9f)
                {
                    car.body.Modifier = 0.95f;
                }
                if (car.airfilter != null && car.airfilter.Modifier < 0.8f)
                {
                    car.airfilter.Modifier = 0.9f;
                }
                if (car.motor != null && car.motor.Modifier < 0.9f)
                {
                    car.motor.Modifier = 0.9f;
                }
                if (car.ignition != null && car.ignition.Modifier < 0.9f)
                {
                    car.ignition.Modifier = 0.9f;
                }
                if (car.gearBox != null && car.gearBox.Modifier < 0.9f)
                {
                    car.gearBox.Modifier = 0.9f;
                }
                if (car.steering != null && car.steering.Modifier < 0.9f)
                {
                    car.steering.Modifier = 0.9f;
                }
                if (car.clutchPlate != null && car.clutchPlate.Modifier < 0.8f)
                {
                    car.clutchPlate.Modifier = 0.8f;
                }
                if (car.brakes != null && car.brakes.Count > 0)
                {
                    foreach (Brake b in car.brakes)
                    {
                        if (b.Modifier < 0.8f)
                        {
                            b.Modifier = 0.9f;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// FixCar method.
        /// </summary>
        private void FixCar()
        {
            // Readies a car just reset: forces removed, neutral, no throttle, handbrake or
            // steering. AI cars are also repaired: parts under 0.7 go to 0.88 for electric, hull
            // and cooling, else 0.8; engine, water and radiator temperatures are set to 85 and
            // water and oil refilled.
            if (car != null)
            {
                car.RemoveForces();
                car.acceleration = 0f;
                car.handBraking = 0f;
                car.SteerAngle = 0f;
                car.Gear = (int)GearBox.Gears.N;
                if (!car.Driver.isPlayer)
                {
                    foreach (VComp comp in car.parts)
                    {
                        if (comp.Modifier < 0.7f)
                        {
                            comp.Modifier = (((comp.subsystem == SubSystem.Electric) ||
                                              (comp.subsystem == SubSystem.Hull) ||
                                              (comp.subsystem == SubSystem.Cooling))) ? 0.88f : 0.8f;
                        }
                        if (comp.Id == VComponent.Motor)
                        {
                            Motor motor = (Motor)comp;
                            motor.temperature = 85f;
                        }
                        else if (comp.Id == VComponent.Water)
                        {
                            Water water = (Water)comp;
                            water.Amount = water.maxAmount;
                            water.Temperature = 85;
                        }
                        else if (comp.Id == VComponent.Oil)
                        {
                            Oil oil = (Oil)comp;
                            oil.Amount = oil.MaxAmount;
                        }
                        else if (comp.Id == VComponent.Radiator)
                        {
                            Radiator rad = (Radiator)comp;
                            rad.Temperature = 85;
                        }
                    }
                }
            }
        }        


        /// <summary>
        /// OnDrawGizmos method.
        /// </summary>
        public void OnDrawGizmos()
        {
            // The aim point on the ground is drawn blue while following the line, red once a side
            // is chosen and yellow while waiting, with a red line to the driver's midline
            // position.
            if (car != null && mode != AIMode.Player && mode != AIMode.Reset && driver != null)
            {
                Gizmos.color = Color.blue;
                if (driver.overtakeLeft || driver.overtakeRight)
                {
                    Gizmos.color = Color.red;
                }
                if (overtakeWait)
                {
                    Gizmos.color = Color.yellow;
                }
                Gizmos.DrawSphere(TerrainTools.GetGroundPosition(targetPointPos), 0.5f);
                Gizmos.color = Color.red;
                Gizmos.DrawLine (this.car.transform.position, driver.positionOnMidline);
            }
        }

        
        /// <summary>
        /// CarPosition class.
        /// </summary>
        public class CarPosition
        {
            /// <summary>
            /// Result of projecting a point onto the target line: pos is the projected point and
            /// nearestLine the index of the segment's start point.
            /// </summary>
            public Vector3 pos;
            public int nearestLine;
            public CarPosition(Vector3 pos, int nearest)
            {
                this.pos = pos;
                this.nearestLine = nearest;
            }
        }
    }
}
