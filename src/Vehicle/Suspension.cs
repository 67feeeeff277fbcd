using UnityEngine;

#pragma warning disable 649

using System;
using System.Xml.Serialization;

namespace JALVIVIK.Vehicle
{
    public class Suspension : VComp
    {
        #region PROPERTIES
        public float Damper {
            get { return damper * modifier; }
            set { damper = value; if (wheel != null) { SetSuspension(); } }
        }
        public float Spring {
            get { return spring * modifier; }
            set { spring = value; if (wheel != null) { SetSuspension(); } }
        }
        public bool IsGrounded { get { return grounded; } }
        public float TargetPosition {
            get { return targetPosition; }
            set { targetPosition = value; if (wheel != null) { SetSuspension(); } }
        }
        public float TravelDistance {
            get { return (wheel == null) ? travelDistance : wheel.suspensionDistance; }
            set { travelDistance = value; if (wheel != null) { wheel.suspensionDistance = travelDistance; } }
        }
        public float ForceDistance {
            get { return (wheel == null) ? forceAppPointDistance : wheel.forceAppPointDistance; }
            set { forceAppPointDistance = value; if (wheel != null) { wheel.forceAppPointDistance = value; } }
        }
        public WheelHit Hit { get { return hit; } }

        #endregion
        
        public GameObject hubMount;         // hub must be inside Hub
        
        public AudioSource creakSFX;
        AudioClip creaksfxClip;
        public float creakSfxOwnVolume = 1.0f;
        
        public AudioSource bumpSFX;
        public float bumpSfxOwnVolume = 1.0f;

        public WheelCollider wheel;

        [SerializeField] float damper = 4500.0f;
        [SerializeField] float spring = 35000.0f;
        [SerializeField] float targetPosition = 0.5f;
        [SerializeField] float travelDistance = 0.22f;       // way of suspension
        [SerializeField] float forceAppPointDistance = 0.25f;

        [HideInInspector] public bool isLeft = true;
        [HideInInspector] public bool isFront = true;

        public float toeIn = 1.0f;          // toe-in in degrees
        public float camber = 1.0f;         // camber in degrees
        public float caster = 1.0f;         // caster in dgrees

        public float travel;                // suspension travel 0 - full compressed, travelBase full extended
        public float travelRatio;
        public float travelAxisRatio;
        private Vector3 hubPos;             // local position of hubMount

        bool creak = false;
        bool bump = false;
        float bumpLimit;

        bool grounded = false;

        GameObject springObj;
        GameObject topObj;
        MeshFilter topObjMeshFilter;
        GameObject bottomObj;
        MeshFilter bottomObjMeshFilter;

        Transform targetPointTop;
        Transform targetPointBottom;

        Transform springDiscTop;
        Transform springDiscBottom;
        float springOriginalLength;

        // SwayBar
        public SwayBar targetSwaybar;

        #region A RESOURCES

        bool reInit = false;
        bool missingSwayBar = false;
        float defWheelRadius;

        Vector3 InitialTopPosition = Vector3.zero;
        Quaternion InitialTopRotation = Quaternion.identity;
        Vector3 InitialTopScale = Vector3.zero;

        Vector3 InitialBottomPosition = Vector3.zero;
        Quaternion InitialBottomRotation = Quaternion.identity;
        Vector3 InitialBottomScale = Vector3.zero;

        Vector3 InitialSpringPosition = Vector3.zero;
        Quaternion InitialSpringRotation = Quaternion.identity;
        Vector3 InitialSpringScale = Vector3.zero;

        Hub hub;
        [SerializeField]
        Tire tireR;
        Tire tireL;
        Tire tire;
        Rim rim;
        float defForceAppPointDistance;
        float defSpring;
        string axisType;     // F/R
        string wheeltype;    // FR, FL, RR, RL

        WheelHit hit;
        Vector3 wheelpos;
        Quaternion wheelrot;
        bool InitialPositionSaved = false;

        // settup bothSide for same power
        // set antirollBar force
        Suspension supsensionOther;
        JointSpring jointSpring;

        #endregion

        #region UNITY_EVENTS

        void Awake()
        {
            defForceAppPointDistance = forceAppPointDistance;
            defSpring = spring;
            inited = false;
        }

        public override void Init()
        {
            base.Init();
            if (transform.parent == null)           // spring in wheel mount
            {
                inited = false;
                return;
            }
            supsensionOther = null;

            bumpLimit = 7500 * (car.Mass / 1700);

            if (creakSFX != null)
            {
                creaksfxClip = creakSFX.clip;
                creakSFX.loop = false;
            }

            creak = false;
            bump = false;

            if (wheel == null)
            {
                wheel = gameObject.GetComponent<WheelCollider>();
                if (wheel == null)
                {
                    wheel = gameObject.AddComponent<WheelCollider>();
                }
                if (wheel == null)
                {
                    inited = false;
                    return;
                }
            }

            wheel.ConfigureVehicleSubsteps(10.0f, 100, 100);

            wheel.radius = CalculateWheelRadius();
            wheel.mass = 1.0f;
            wheel.forceAppPointDistance = forceAppPointDistance;
            wheel.brakeTorque = 10000.0f;    // jinak rotuje kolem
            wheel.motorTorque = 0.0f;
            wheel.steerAngle = 0.0f;        // predni kola
            wheel.wheelDampingRate = 0.1f; // def 0.25
            wheel.suspensionDistance = travelDistance;

            isLeft = transform.parent.name.EndsWith("L");
            isFront = transform.parent.name.EndsWith("FR") || transform.parent.name.EndsWith("FL");

            axisType = isFront ? "F" : "R";
            wheeltype = axisType + (isLeft ? "L" : "R");

            if (hubMount != null)
            {
                Transform hubTransform = VFactory.FindComponentInChild(hubMount.transform, "Hub");
                hub = null;
                if (hubTransform != null)
                {
                    hub = hubTransform.gameObject.GetComponent<Hub>();
                }

                if (hub != null)
                {
                    missingSwayBar = false;
                    foreach (Transform t in hub.transform)
                    {
                        if (t.name.StartsWith("SwayBarMount"))
                        {
                            Transform swayTransform = VFactory.FindComponentInChild(t, "SwayBar");
                            if (swayTransform == null)
                            {
                                missingSwayBar = true;
                            }
                        }
                    }
                }
                if (!reInit)
                {
                    hubPos = hubMount.transform.localPosition;
                    reInit = true;
                    if (isLeft)
                    {
                        hubMount.transform.Rotate(transform.up, 180.0f);
                        hubPos.x *= -1;
                    }
                }
            }

            // suspension connector moved to car transform
            jointSpring = new JointSpring();
            SetForces();

            // connector

            Transform restrainPoint = VFactory.FindChild(transform, "SuspensionTarget");
            if (restrainPoint != null)
            {
                targetSwaybar = (SwayBar)VFactory.FindComponentUp("SwayBar", restrainPoint, false);
                if (targetSwaybar != null)
                {
                    targetPointBottom = restrainPoint;
                }
                else {
                    targetPointBottom = null;
                }
            }
            else {
                targetSwaybar = null;
            }

            Transform targetPoint = VFactory.FindChild(car.transform, "SuspensionTarget" + wheeltype);

            if (targetPoint != null)
            {
                targetPointTop = targetPoint;

                Transform springTransform = VFactory.FindChild(transform, "Spring");
                if (springTransform != null)
                {
                    springObj = springTransform.gameObject;
                    if (!InitialPositionSaved)
                    {
                        InitialSpringPosition = springObj.transform.localPosition;
                        InitialSpringRotation = springObj.transform.localRotation;
                        InitialSpringScale = springObj.transform.localScale;
                    }
                    if (Application.isPlaying)
                        springOriginalLength = springObj.GetComponent<MeshFilter>().mesh.bounds.size.z;
                }
                else
                {
                    #if UNITY_EDITOR
                    Debug.Log("spring missing at " + wheeltype);
                    #endif
                }

                topObjMeshFilter = null;
                Transform topTransform = VFactory.FindChild(transform, "Top");
                topObj = topTransform != null ? topTransform.gameObject : null;
                if (topObj != null)
                {
                    if (!InitialPositionSaved)
                    {
                        InitialTopPosition = topObj.transform.localPosition;
                        InitialTopRotation = topObj.transform.localRotation;
                        InitialTopScale = topObj.transform.localScale;
                    }
                    topObj.transform.position = targetPoint.position;
                    if (springObj != null)
                    {
                        springDiscTop = VFactory.FindChild(topObj.transform, "SpringTarget");
                    }
                    topObjMeshFilter = topObj.GetComponent<MeshFilter>();
                }
                else
                {
                    inited = false;
                }

                bottomObjMeshFilter = null;
                Transform bottomTransform = VFactory.FindChild(transform, "Bottom");
                bottomObj = bottomTransform != null ? bottomTransform.gameObject : null;
                if (bottomObj != null)
                {
                    if (!InitialPositionSaved)
                    {
                        InitialBottomPosition = bottomObj.transform.localPosition;
                        InitialBottomRotation = bottomObj.transform.localRotation;
                        InitialBottomScale = bottomObj.transform.localScale;
                    }
                    if (restrainPoint != null)
                    {
                        bottomObj.transform.position = restrainPoint.position;
                    }
                    if (springObj != null)
                    {
                        springDiscBottom = VFactory.FindChild(bottomObj.transform, "SpringTarget");
                    }
                    bottomObjMeshFilter = bottomObj.GetComponent<MeshFilter>();
                }
                else
                {
                    inited = false;
                }
            }
            else
            {
                inited = false;
            }

            // Set camber and toe-in
            float toeIn = isLeft ? this.toeIn : -this.toeIn;
            float camber = isLeft ? -this.camber : this.camber;

            base.gameObject.transform.localRotation = Quaternion.Euler(0.0f, toeIn, camber);

            InitialPositionSaved = true;

            if (springOriginalLength == 0)
                springOriginalLength = 1.0f;
       }

        void Update()
        {
            if (inited == false || Time.timeScale == 0)
                return;

            UpdateSuspension();

            if (isFront)
            {
                float toeIn = isLeft ? this.toeIn : -this.toeIn;
                float camber = isLeft ? -this.camber : this.camber;
                camber += (camber + caster) * -car.SteerAngle;
                base.gameObject.transform.localRotation = Quaternion.Euler(0.0f, toeIn, camber);
            }
        }

        void UpdateFrame(VFrame frame)
        {
        }
        #endregion

        #region METHODS

        void UpdateSuspension()
        {
            float moveRatio = Time.deltaTime * 60.0f;

            wheelpos = Vector3.zero;

            wheel.GetWorldPose(out wheelpos, out wheelrot);

            grounded = wheel.GetGroundHit(out hit);

            travel = transform.InverseTransformPoint(wheelpos).magnitude;
            travelRatio = travel / travelDistance;

            if (supsensionOther)
            {
                travelAxisRatio = travel / supsensionOther.travel;
            }

            if (grounded)
            {
                float loadf = hit.force;
                if (tire != null && bumpSFX != null && !bump && car.speed > 20.0f && loadf > bumpLimit)
                {
                    bump = true;
                    bumpSFX.volume = ((0.1f + 0.9f * Mathf.Clamp01((loadf - bumpLimit) / (0.35f * bumpLimit))) * (bumpSfxOwnVolume * VComp.sfxVolume));
                    bumpSFX.pitch = 0.8f + car.speed / car.TopSpeed / 2.0f;
                    bumpSFX.PlayOneShot(bumpSFX.clip);
                }
                if (bump && loadf < bumpLimit * 0.9f)
                {
                    bump = false;
                }
                if (wheel.center != Vector3.zero)      // grounded
                {
                    wheel.center = Vector3.zero;            // full travel wheel and spring under ground
                }
            }
            else if (wheel.center == Vector3.zero && car.IsUpside)      // not grounded
            {
                wheel.center = new Vector3(0f, travel * targetPosition, 0f);
            }

            if (car.speed > 20.0f && Mathf.Abs(travel) < travelDistance * (0.2f + (1f - modifier) * 0.15f) && !creak && grounded)      // wheel is near by
            {
                creak = true;
                if (creakSFX != null && creaksfxClip != null)
                {
                    creakSFX.pitch = 0.75f + 0.5f * UnityEngine.Random.value;
                    float volume = (sfxVolume * creakSfxOwnVolume) * Mathf.Clamp01(1.2f - modifier);
                    creakSFX.PlayOneShot(creaksfxClip, volume);
                }
            }
            if (creak && Mathf.Abs(travel) > travelDistance * 0.7f && grounded)      // wheel is away
            {
                creak = false;
            }

            if (IsWearAllowed && car.speed > 0)
            {
                if (tick++ % 500 == 0 && modifier > 0.0f && travel != 0)
                {
                    modifier -= 0.00001f * damageFactor * VFactory.damageFactor * moveRatio;
                }
                if (travel < 0.001f)
                {
                    modifier -= 0.00001f * moveRatio;
                }
            }

            if (hubMount != null && hub != null && hub.Inited)
            {
                hubMount.transform.position = wheelpos;
                if (topObj != null)
                    topObj.transform.position = Vector3.zero;
                if (bottomObj != null)
                    bottomObj.transform.position = Vector3.zero;
                if (springObj != null)
                    springObj.transform.position = Vector3.zero;
            }

            #region SUSPENSION
            if (targetPointTop != null && topObj != null)
            {
                topObj.transform.position = targetPointTop.position;
                if (targetPointBottom != null)
                {
                    topObj.transform.LookAt(targetPointBottom.position);
                }
            }
            if (bottomObj != null)
            {
                if (targetPointBottom != null && targetSwaybar != null && targetSwaybar.Car != null)           // has it own swaybar attached?
                {
                    bottomObj.transform.position = targetPointBottom.position;           // have swaybar?
                    bottomObj.transform.LookAt(targetPointTop.position);
                }
                else
                {
                    if (topObj != null && topObjMeshFilter != null && bottomObjMeshFilter != null && targetPointTop != null)   // !somehow! not inited in other suspension
                    {
                        // set to pointTop position, topHeight, bottomHeight
                        Vector3 position = targetPointTop.position;
                        float height1 = topObjMeshFilter.mesh.bounds.size.z;       // pointTop.Size
                        float height2 = bottomObjMeshFilter.mesh.bounds.size.z;

                        position.y -= height1 + (height2 / 2.0f);
                        bottomObj.transform.position = position;

                        if (targetPointTop != null)
                        {
                            topObj.transform.LookAt(bottomObj.transform.position);
                            bottomObj.transform.LookAt(targetPointTop.position);
                        }
                    }
                }
            }

            if (springDiscTop != null && springDiscBottom != null && springObj != null)
            {
                springObj.transform.position = springDiscTop.position;
                float height = (springDiscBottom.position - springDiscTop.position).magnitude;
                springObj.transform.localScale = new Vector3(springObj.transform.localScale.x, springObj.transform.localScale.y, height / springOriginalLength);
                springObj.transform.LookAt(springDiscBottom.position);
            }
            #endregion

            SetSuspension();
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
                if (wheel != null)
                {
                    SetSuspension();
                }
            }
            catch { }
        }

        public override void Attach(int parentSerial, string mountPoint = "")
        {
            base.Attach(parentSerial, mountPoint);
            if (wheel != null) wheel.enabled = true;
        }
        public override bool Detach(Transform newParent = null, bool detachChilds = false)
        {
            reInit = false;
            if (isLeft && hubMount != null)
            {
                hubMount.transform.Rotate(transform.up, 180.0f);
                hubPos = hubMount.transform.localPosition;
            }
            if (wheel != null)
            {
                wheel.enabled = false;
                Destroy(wheel);
                wheel = null;
            }
            return base.Detach(newParent, detachChilds);
        }

        float CalculateWheelRadius()
        {
            float wheelRadius = 0.0f;
            if (rim != null)
            {
                wheelRadius += rim.radius;
            }
            if (tire != null)
            {
                wheelRadius += tire.radius;
            }

            if (wheelRadius <= 0) wheelRadius = 0.1f;

            if (tire == null)
            {
                WheelFrictionCurve frictionCurve = wheel.forwardFriction;
                if (rim != null)
                {
                    frictionCurve.asymptoteSlip = 0.2f;
                    frictionCurve.asymptoteValue = 0.4f;
                    frictionCurve.extremumSlip = 0.2f;
                    frictionCurve.extremumValue = 0.4f;
                    frictionCurve.stiffness = 0.2f;

                }
                else
                {
                    frictionCurve.asymptoteSlip = 0.1f;
                    frictionCurve.asymptoteValue = 0.2f;
                    frictionCurve.extremumSlip = 0.1f;
                    frictionCurve.extremumValue = 0.2f;
                    frictionCurve.stiffness = 0.001f;

                }
                wheel.forwardFriction = frictionCurve;
            }

            defWheelRadius = wheelRadius;

            return defWheelRadius;

        }

        public override void OnSFXVolumeChanged(float volume)
        {
            if (creakSFX != null)
            {
                creakSFX.volume = volume * creakSfxOwnVolume;
            }
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[toe]", string.Format("{0:F2}", toeIn));
            str = str.Replace("[travel]", string.Format("{0:F2}", travelDistance));
            str = str.Replace("[center]", string.Format("{0:F2}", targetPosition * 100.0f));
            str = str.Replace("[springrate]", string.Format("{0:F0}", defSpring));
            str = str.Replace("[dampingforce]", string.Format("{0:F2}", damper));
            return str;
        }

        void SetSuspension()
        {
            if (missingSwayBar)                           // if swaybar missed=disconected also spring
            {
                jointSpring.spring = 1f;
                jointSpring.damper = 1f;
                jointSpring.targetPosition = 0.99f;            // to stop spring with max compression
            }
            else {
                jointSpring.spring = Mathf.Lerp(spring * 1.6f, spring * 0.4f, travelRatio) * modifier;
                jointSpring.damper = damper * modifier;
                jointSpring.targetPosition = targetPosition;
            }

            wheel.suspensionSpring = jointSpring;
        }

        public void SetForces(bool reinitOtherSide = true)
        {
            if (car == null || wheel == null) return;

            tireR = (Tire)car.Get("Tire", "SuspensionMount" + axisType + "R");          // GET BY NAME not INDEX!
            tireL = (Tire)car.Get("Tire", "SuspensionMount" + axisType + "L");

            tire = isLeft ? tireL : tireR;

            rim = (Rim)car.Get("Rim", "SuspensionMount" + wheeltype);   // GET BY NAME not INDEX

            forceAppPointDistance = Mathf.Clamp(defForceAppPointDistance, 0.1f, travelDistance + car.CenterOfMass.y);

            if (tire == null || car.AiMode == AIMode.Parking || car.AiMode == AIMode.Stop)
            {
                if (tireL == null || tireR == null)           // compare wheel types
                {
                    spring = 80000f;            //gracefull stop in park mode
                }
            }
            else
            {
                spring = defSpring;
            }

            supsensionOther = (Suspension)car.Get("Suspension", "SuspensionMount" + axisType + (isLeft ? "R" : "L"));      //cross GET by name!
            if (supsensionOther != null)
            {
                // resolve antirollbar
                AntiRollBar antiRollBarR = (AntiRollBar)car.Get("AntiRollBar", "AntiRollBarMountR");
                AntiRollBar antiRollBarF = (AntiRollBar)car.Get("AntiRollBar", "AntiRollBarMountF");
                float AntiRollForce = 0f;
                travelAxisRatio = 0f;
                if (isFront && antiRollBarF != null)
                {
                    AntiRollForce = antiRollBarF.Power;
                }
                else if (!isFront && antiRollBarR != null)
                {
                    AntiRollForce = antiRollBarR.Power;
                }

                float suspensionPlace = car.CenterOfMass.y + travelDistance / 2f;
                forceAppPointDistance = defForceAppPointDistance + Mathf.Lerp(suspensionPlace * 0.2f, suspensionPlace * 3f, AntiRollForce / AntiRollBar.MaxAntirollValue);

                forceAppPointDistance = Mathf.Clamp(forceAppPointDistance, 0.1f, car.CenterOfMass.y + travelDistance);
            }

            // FORCE APPLICATIVE POINT
            wheel.forceAppPointDistance = forceAppPointDistance;         // point of force of spring

            if (reinitOtherSide && supsensionOther != null)
            {
                supsensionOther.SetForces(false);
            }
            SetSuspension();
        }


        protected override void InternalCommand(InternalCommandType command)
        {
            switch (command)
            {
                case InternalCommandType.AiModeChanged:
                    SetForces();
                    break;

                case InternalCommandType.RepositionCar:
                    travel = travelDistance * (1.0f - TargetPosition);
                    UpdateSuspension();
                    break;
            }
        }

        public override void RestoreInitialTransform(GameObject obj)
        {
            if (!InitialPositionSaved) return;

            foreach (Transform t in obj.transform)
            {
                switch (t.name)
                {
                    case "Top":
                        t.localPosition = InitialTopPosition;
                        t.localRotation = InitialTopRotation;
                        t.localScale = InitialTopScale;
                        break;
                    case "Bottom":
                        t.localPosition = InitialBottomPosition;
                        t.localRotation = InitialBottomRotation;
                        t.localScale = InitialBottomScale;
                        break;
                    case "Spring":
                        t.localPosition = InitialSpringPosition;
                        t.localRotation = InitialSpringRotation;
                        t.localScale = InitialSpringScale;
                        break;
                }
            }
        }
        #endregion
    }
}
