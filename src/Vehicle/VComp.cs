using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;

namespace JALVIVIK.Vehicle {
	public class VComp : MonoBehaviour {
		public enum MountPosition {
			Center,
			Left,
			Right,
			Front,
			Rear,
			FrontLeft,
			FrontRight,
			RearLeft,
			RearRight,
			SmallInstrument,
			LargeInstrument
		}

		public delegate string GetLocalizedVCompLabel(string label);

		public static GetLocalizedVCompLabel getLocalizedVCompLabel;

		public static string prefabLocation = "Prefabs/Cars/Components/";
		protected static float sfxVolume = 1.0f;

		protected int tick;
		protected bool inited;
		protected bool outline;

		public MountPosition mountPosition;
		public bool brandDependent;
		public bool detachable = true;
		public bool receiveDamage = true;
		public bool visualDamage = true;
		public float damageFactor = 1.0f;
		public VMode visualMode = VMode.All;
		public float maxDamage = 0.5f;

		protected CarLogic car; /// who is owning this ?
		public bool isAbsolute; /// true - the position of its 3D geometry is equal in WCS to the position of the mount point, false - anchor
		[SerializeField]
		protected Brand brand;
		[SerializeField]
		protected VComponent id;

		public SubSystem subsystem;
		public string productID = "N/A";
		public float repairTime = 15;
		public float price = 1;
		public float maxRepairDamage = 0.5f; /// damage above which repair price starts reducing linearly
		public float mass = 1;
		public float requiredSpace = 1; /// space taken by an item in component storage
		[Range(0.0f, 1.0f), SerializeField]
		protected float modifier = 1.0f; /// good-to-worn ratio, used for some components for fine-tuning their parameters

		[HideInInspector]
		public float consumption;
		public float requiredAmper;
		[HideInInspector]
		public int serial; /// unique ID for component
		public int parentSerial = 0; /// serial id of owner component, can be zero

		protected string mountRoot;
		protected string mountPoint;

		public AudioSource damageSFX;

		private bool useOutline = false;

		private int defaultLayer;
		private int outlineLayer;
		private Transform parent3D;
		private List<float> damages = new List<float>();

		public bool Inited {
			get {
				return inited;
			}
			set {
				if (inited != value && value == true) {
					Init();
				} else if (value == false) {
				}

				inited = value;
			}
		}

		public bool Outline {
			get {
				return outline;
			}
			set {
				outline = value;
			}
		}

		public CarLogic Car {
			get {
				return car;
			}
		}

		public string PropName {
			get {
				return string.Format("{0}.{1}.{2}", MountRoot, MountPoint, Id.ToString());
			}
		}

		public Brand Brand {
			get {
				return brand;
			}
		}

		public VComponent Id {
			get {
				return id;
			}
		}

		public float CurrentPrice {
			get {
				var m = Mathf.Clamp(Modifier, maxDamage, 1);

				return Mathf.Lerp(0, price, (m - maxDamage) / (1.0f - maxDamage));
			}
		}

		public float SellPrice {
			get {
				float res = 0;
				foreach (var p in Parts) {
					float f = p.parentSerial == 0 ? 0.9f : 1;
					res += p.CurrentPrice * f; 
				}

				return res * 0.9f;
			}
		}

		public float TotalPrice {
			get {
				float res = 0;
				foreach (var p in Parts) {
					res += p.CurrentPrice; 
				}
				
				return res;
			}
		}

		public float Modifier {
			get {
				return modifier * InternalState(-1.0f);
			}
			set {
				modifier = Mathf.Clamp01(value);
				InternalState(modifier);
			}
		}

		public VComp Parent {
			get {
				if (parentSerial != 0) {
					return VFactory.Instance.GetPart(parentSerial);
				}

				return null;
			}
		}

		public VComp RootParent {
			get {
				if (Parent != null) {
					return Parent.RootParent;
				}

				return this;
			}
		}

		public string MountRoot {
			get {
				if (mountRoot == null || mountRoot.Length == 0) {
					mountRoot = "Root";

					switch (Id) {
						case VComponent.Brake:
						case VComponent.Hub:
						case VComponent.Tire:
						case VComponent.Rim:
						case VComponent.SwayBar:

							Suspension suspension = (Suspension)VFactory.FindComponentUp("Suspension", transform, false);
							if (suspension != null) {
								mountRoot = suspension.MountPoint;
							}

							break;
						case VComponent.AntiRollBar:
						case VComponent.Bumper:
						case VComponent.Mirror:
						case VComponent.Numberplate:
						case VComponent.Suspension:
						case VComponent.HeadLight:
						case VComponent.TailLight:
						case VComponent.HalfAxle:
							mountRoot = MountPoint;
							break;
						default:
							VComp parent = Parent;
							mountRoot = parent != null ? parent.MountPoint : mountRoot;
							break;
					}
				}
				return mountRoot;
			}
		}

		public string MountPoint {
			get {
				if (mountPoint == null || mountPoint.Length == 0) {
					switch (Id) {
						case VComponent.Supercharger:
							mountPoint = VComponent.AirFilter + GetMountPositionString();
							break;
						case VComponent.RpmGauge:
						case VComponent.Speedometer:
						case VComponent.WaterTempGauge:
						case VComponent.OilTempGauge:
						case VComponent.FuelLevelGauge:
						case VComponent.BatteryChargeGauge:
						case VComponent.BatteryLevelGauge:
						case VComponent.ClockGauge:
							mountPoint = GetMountPositionString();
							break;
						default:
							mountPoint = Id + GetMountPositionString();
							break;
					}
				}

				return mountPoint;
			}
			set {
				mountPoint = value;
			}
		}

		public VComp[] Parts {
			get {
				var lstParts = new List<VComp>();
				foreach(var part in GetComponentsInChildren<VComp>(true)) {
					lstParts.Add(part);
				}

				return lstParts.ToArray();
			}
		}

		public static float SFXVolume {
			get {
				return VComp.sfxVolume;
			}
		}

		public bool UseOutline {
			get {
				return useOutline;
			}
			set {
				useOutline = value;
				int layer = useOutline ? outlineLayer : defaultLayer;

				SetLayer(layer);
			}
		}

		public float RepairCost {
			get {
				float res = 0;

				if (Modifier < 0.995f) {
					float mod = Modifier >= maxRepairDamage ? price * (1 - Modifier) : price;
					if (Id == VComponent.Motor) {
						res = mod * 0.6f;
					} else {
						res = mod * 0.5f;
					}
				}

				return res;
			}
		}

		public float RepairTime {
			get {
				return Modifier >= maxRepairDamage ? repairTime * (1 - Modifier) : repairTime;
			}
		}

		public bool Visible3D {
			get {
				if (parent3D != null && parent3D.gameObject.activeSelf) {
					return true;
				}

				return false;
			}
			set {
				if (parent3D == null) {
					Init3D();
				}
				if (parent3D != null) {
					parent3D.gameObject.SetActive(value);
				}
			}
		}

		public bool IsWearAllowed {
			get {
				if (car != null) {
					return (car.EditMode == CarLogic.MechanicMode.Normal) && (car.AiMode != AIMode.Parking);
				} else {
					return false;
				}
			}
		}

		private void SetLayer(int layer) {
			if (parent3D == null) {
				Init3D();
			}
			if (parent3D != null) {
				var renderers = parent3D.GetComponentsInChildren<MeshRenderer>();
				foreach (var mr in renderers) {
					mr.gameObject.layer = layer;
				}
			}
		}

		public virtual void Init(VProp p) {
			Init();
			SetProp(p);
		}

		public virtual void Init() {
			if (id == VComponent.All) {
				return;
			}
			tick = 0;

			if (car == null) {
				car = (CarLogic)VFactory.FindComponentUp("CarLogic", transform, false);
			}

			inited = car != null;

			InitDamage();
			InitEmptyVComp();
			Init3D();
		}

		bool Init3D() {
			if (parent3D != null) {
				return true;
			}

			defaultLayer = LayerMask.NameToLayer("Component");
			foreach (Transform t in transform) {
				if(t.name.Trim() == "3D") {
					parent3D = t;
					break;
				}
			}

			if (parent3D != null) {
				outlineLayer = LayerMask.NameToLayer("Outline");
				MoveToLayer(transform, defaultLayer);
				return true;
			}

			return false;
		}

		public void SetLogic(bool flag) {
			inited = flag;
		}

		private void MoveToLayer(Transform root, int layer) {
			root.gameObject.layer = layer;
			foreach (Transform t in root) {
				MoveToLayer(t, layer);
			}
		}

		public virtual void SetMountPoint(string root, Transform mount) {
			mountRoot = root;

			if (mount != null) {
				var empty = mount.GetComponentInChildren<EmptyNode>(true);
				if (empty != null && empty.transform.parent == mount) {
					Destroy(empty.gameObject);
				}

				transform.SetParent(mount, false);

				VComp parent = (VComp)VFactory.FindComponentUp("VComp", transform, true);
				this.parentSerial = parent != null ? parent.serial : 0;

				mountPoint = mount.name;

				if (isAbsolute) {
					Transform t = VFactory.FindChild(transform, "3D");

					if (t != null) {
						t.localPosition = -mount.localPosition;
					}

					t = VFactory.FindChild(transform, "colliders");
					if (t != null) {
						t.localPosition = -mount.localPosition;
					}

					t = VFactory.FindChild(transform, "SFX");
					if (t != null) {
						t.localPosition = -mount.localPosition;
					}
				}
			} else {
#if UNITY_EDITOR
				Debug.LogWarning(string.Format("mount not found : {0} : {1}", this, root));
#endif
			}
		}

		public virtual bool SetMountPoint(int parent, string mountName, CarLogic owner = null) {
			VComp p = VFactory.Instance.GetPart(parent);

			if (p == null || mountName.Length == 0) {
				if (parent != 0 && id != VComponent.Frame && owner != null) {
					return false;
				}
				return true;
			}

			if (owner != null) {
				car = owner;
			} else if (p != null) {
				car = (CarLogic)VFactory.FindComponentUp("CarLogic", p.transform, false);
			} else {
				car = (CarLogic)VFactory.FindComponentUp("CarLogic", transform, false);
			}

			Transform mount = null;
			if (p.serial != 0) {
				mount = VFactory.FindChild(p.transform, mountName);
			} else if (car != null) {
				mount = VFactory.FindChild(car.transform, mountName);
			}
		
			if (mount != null) {
				foreach (Transform mPoint in mount) {
					VComp pp = mPoint.GetComponent<VComp>();
					if (pp != null && pp.GetType() != typeof(EmptyNode) && pp.GetType() != typeof(Oil)) {
					}
				}
				transform.SetParent(mount, false);
				mountPoint = mountName;

				this.parentSerial = p.serial;
				if (mount.parent != null) {
					VComp ownerComp = mount.parent.GetComponent<VComp>();
					if (ownerComp != null) {
						this.parentSerial = ownerComp.serial;
					}
				}

				mountRoot = p.MountRoot;

				if (isAbsolute) {
					Transform t = VFactory.FindChild(transform, "3D");
					if (t != null) {
						t.localPosition = -mount.localPosition;
					}

					t = VFactory.FindChild(transform, "colliders");
					if (t != null) {
						t.localPosition = -mount.localPosition;
					}

					t = VFactory.FindChild(transform, "SFX");
					if (t != null) {
						t.localPosition = -mount.localPosition;
					}
				}
			} else {
				return false;
			}

			return true;
		}

		void SetBrand(string brandName) {
			switch(brandName) {
			case "None": 
				brand = Brand.None; 
				break;

			case "Walea": 
				brand = Brand.Walea; 
				break;

			case "MuscleCar": 
				brand = Brand.MuscleCar; 
				break;

			case "SmallCar": 
				brand = Brand.SmallCar; 
				break;

			case "Buthanbang": 
				brand = Brand.Buthanbang; 
				break;

			case "Narnoo": 
				brand = Brand.Narnoo; 
				break;

			case "Wanja": 
				brand = Brand.Wanja; 
				break;

			case "Jingu": 
				brand = Brand.Jingu; 
				break;

			case "Magura": 
				brand = Brand.Magura; 
				break;

			case "Burnu": 
				brand = Brand.Burnu; 
				break;

			case "Euroa1": 
				brand = Brand.Euroa1; 
				break;

			case "Euroa2": 
				brand = Brand.Euroa2; 
				break;

			case "NicoOil": 
				brand = Brand.NicoOil; 
				break;

			case "Panania":
				brand = Brand.Panania;
				break;

			case "Camira": 
				brand = Brand.Camira; 
				break;

			case "Kanji": 
				brand = Brand.Kanji;
				break;

			default:
				break;
			}
		}

		public string GetLabelForDetailedInfo(string label) {
			if (getLocalizedVCompLabel != null) {
				return getLocalizedVCompLabel(label);
			}
			switch (label) {
				case "tiretype.street":				return "Street";
				case "tiretype.slick": 				return "Slick";
				case "tiretype.offroad": 			return "Offroad";
				case "tiretype.drag": 				return "Drag";

				case "locked.yes":					return "Yes";
				case "locked.no": 					return "No";

				case "barrels.single": 				return "Single";
				case "barrels.twin": 				return "Twin";

				case "distribution.L4": 			return "L4";
				case "distribution.L6": 			return "L6";
				case "distribution.V6": 			return "V6";
				case "distribution.V8": 			return "V8";

				case "material.plastic":	 		return "Plastic";
				case "material.leather": 			return "Leather";
				case "material.metal": 				return "Metal";
				case "material.polishedWood": 		return "Polished wood";
				case "material.carbon": 			return "Carbon";

				case "material.steel":				return "Steel";
				case "material.alloy":				return "Alloy";
				case "material.magnesium":			return "Magnesium";

				case "drivetype.NA": 				return "N/A"; 
				case "drivetype.FW":				return "FW";
				case "drivetype.RW": 				return "RW"; 
				case "drivetype.4x4":				return "4x4"; 
				
				// Generic info values
				case "misc.good": 					return "Good"; 
				case "misc.burnt": 					return "Burnt"; 
				
				// Fuel pump > fuel hose
				case "forv.yes": 					return "Yes"; 
				case "forv.no": 					return "No"; 

				// Muffler
				case "mufflertype.rear":			return "Rear";
				case "mufflertype.skirt":			return "Side";
				case "mufflertype.vertical":		return "Vertical";

				default:							return string.Empty; 
			}
		}

		public void Set(VComp newComp) {
			if (newComp.Id == Id) {
				SetProp(newComp.GetProp());
			} else {
#if UNITY_EDITOR
				Debug.LogWarning(string.Format("id mismatch : {0} : {1}", Id, newComp.Id));
#endif
			}
		}

		public virtual void SetProp(VProp newProp) {
			if (PropName.Length == 0) {
			}
			gameObject.name = newProp.GetString("name", gameObject.name);
			serial = newProp.GetInt("serial", serial);
			parentSerial = newProp.GetInt("parentSerial", parentSerial);

			mountRoot = string.Empty;
			mountPoint = newProp.GetString("mountPoint", mountPoint);

			modifier = newProp.GetFloat("modifier", modifier);

			DeserializeDamages(newProp.GetString("damages", string.Empty));

			SetBrand(newProp.GetString("brand", brand.ToString()));
		}

		public virtual VProp GetProp() {
			if (PropName.Length == 0) {
			
			}
			VProp res = new VProp();
			res.SetString("name", gameObject.name);
			res.SetString("id", id.ToString());
			res.SetString("brand", brand.ToString());
			res.SetInt("serial", serial);
			res.SetInt("parentSerial", parentSerial);
			res.SetString("mountPoint", mountPoint);
			res.SetFloat("modifier", modifier);
			res.SetString("damages", SerializeDamages());

			return res;
		}

		public bool SetCustomData(string customData) {
			VProp p = GetProp();
			if (p.SetCustomData(customData)) {
				SetProp(p);
				return true;
			}

			return false;
		}

		public VComp GetChild(string childType) {
			foreach (Transform child in transform) {
				VComp component = (VComp)child.GetComponent(childType);
				if (component != null) {
					return component;
				}
			}

			return null;
		}

		Transform GetChild(Transform tr, string childType) {
			foreach(Transform child in tr) {
				VComp component = (VComp)child.GetComponent(childType);
				if(component != null) {
					return component.transform;
				} else {
					return GetChild(child, childType);
				}
			}

			return null;
		}

		protected virtual void OnEnable() {
			CarLogic.OnUpdateEvent += ProcessUpdate;
		}

		protected virtual void OnDisable() {
			CarLogic.OnUpdateEvent -= ProcessUpdate;
		}

		public void ProcessUpdate(int carId, UpdateCommand command, float value, VComponent component, SubSystem system) {
			if (!inited) {
				return;
			}

			if (component == id && system != SubSystem.None && system != subsystem) {
				return;
			}

			if (car != null && carId == car.Id) {
				if (system == subsystem || system == SubSystem.None) {
					if (component == id || component == VComponent.All) {
						switch (command) {
							case UpdateCommand.Notify:
								break;

							case UpdateCommand.Damage:
								if (receiveDamage) {
									float damage = value * damageFactor * VFactory.damageFactor * UnityEngine.Random.Range(0.7f, 1.0f);
									if (visualDamage && Modifier > 0.99f && damage > -0.01f) {
										damage = -0.01f;
									}
									modifier += damage;
									if (damage < 0) {
										OnDamageSFX(damage);
									}
								}
								break;

							case UpdateCommand.Set:
								modifier = value;
								InternalState(value);
								break;

							case UpdateCommand.SFXVolume:
								sfxVolume = value;
								OnSFXVolumeChanged(value);
								break;

							case UpdateCommand.HeadLightShadow:
								OnHeadLightShadowChanged();
								break;

							case UpdateCommand.HeadLightOptim:
								OnHeadLightOptimChanged();
								break;

							case UpdateCommand.CameraChanged:
								OnCameraChanged(value);
								break;

							case UpdateCommand.DashboardVisibilityChanged:
								OnDashboardVisibilityChanged(value);
								break;

							case UpdateCommand.InternalCommand:
								try {
									InternalCommand((InternalCommandType)(int)value);
								} catch (Exception ex) {
#if UNITY_EDITOR
									Debug.LogWarning(ex.ToString());
#endif
								}
								break;

							default:
								break;
						}
						if (modifier < 0) {
							modifier = 0;
						}

						if (modifier > 1) {
							modifier = 1;
						}
					}
				}
			}
		}

		public override string ToString () {
			return string.Format("modifier: {0}\nserial: {1}\ninited:{2}\nconsumption:{3}", modifier, serial, inited, consumption);
		}

		public virtual void OnDamageSFX(float damage) {
			if(damageSFX != null) {
			}
		}

		public virtual void OnSFXVolumeChanged(float volume) {
		}

		public virtual void OnHeadLightShadowChanged() {
		}

		public virtual void OnHeadLightOptimChanged() {
		}

		public virtual void OnCameraChanged(float index) {
		}

		public virtual void OnDashboardVisibilityChanged(float index) {
		}

		public virtual float InternalState(float value = -1.0f) {
			return 1.0f;
		}

		public virtual void RestoreInitialTransform(GameObject obj) {
		}

		protected virtual void InternalCommand(InternalCommandType command) {
		}

		// check should we attach this component to target component at given mountpoint
		protected virtual Compatibility InternalCheckCompatibility(VComp comp) {
			if (comp != null) {
				return Compatibility.Compatible;
			}

			return Compatibility.Incompatible;
		}

		public virtual void Attach(int parentSerial, string mountPoint = "") {
			VComp parent = VFactory.Instance.GetPart(parentSerial);
			if (parent == null) {
				return;
			}
			VComp[] comps = GetComponentsInChildren<VComp>(true);

			foreach (var comp in comps) {
				comp.gameObject.SetActive(true);
				if (parent.car != null) {
					parent.car.Register(comp);
				}
				foreach (var c in parent.Parts) {
					if (parent.serial == c.parentSerial && c.serial == 0 && c.MountPoint == mountPoint) {
						if (parent.car != null) {
							parent.car.Remove(c);
						}
						Destroy(c.gameObject);
					}
				}
			}

			if (mountPoint.Length > 0) {
				SetMountPoint(parentSerial, mountPoint, parent.car);
			}
		}

		// cleanup and put inactive under parent
		public virtual bool Detach(Transform newParent = null, bool detachChilds = false) {
			if (!detachable) {
				return false;
			}
			VComp[] comps = GetComponentsInChildren<VComp>(true);

			foreach (var comp in comps) {
				if (comp.detachable && comp.serial != 0) {
					if (comp.serial == serial || detachChilds) {
						if (newParent != null) {
							transform.SetParent(newParent, false);
							gameObject.SetActive(false);
							parentSerial = 0;
							mountPoint = string.Empty;
						}
					}
				}
				comp.inited = false;
				if (comp.car != null) {
					comp.car.Remove(comp);
					comp.car = null;
				}
			}

			return true;
		}

		public Compatibility CheckCompatibility(VComp comp) {
			if (comp == null) {
				return Compatibility.Incompatible;
			}

			if (!comp.HasMountPoint(MountPoint)) {
				return Compatibility.Incompatible;
			}

			if (brandDependent && comp.brand != brand) {
				return Compatibility.Brand;
			}

			return InternalCheckCompatibility(comp);
		}

		public GameObject[] GetMountPoints(bool onlyEmpty = false) {
			List<GameObject> lst = new List<GameObject>();
			foreach (Transform child in transform) {
				if (child.name.Contains("Mount")) {
					if (onlyEmpty) {
						var comps = child.gameObject.GetComponentsInChildren<VComp>(true);
						if (comps.Length > 0 && comps[0].Id != VComponent.None) {
							continue;
						}
					}

					lst.Add(child.gameObject);
				}
			}
			return lst.ToArray();
		}

		public bool HasMountPoint(string mpname) {
			GameObject[] mps = GetMountPoints();
			if (mps != null) {
				foreach (var go in mps) {
					if (go.name.StartsWith(mpname)) {
						return true;
					}
				}
			}

			return false;
		}

		public void InitEmptyVComp() {
			foreach (Transform child in transform) {
				if (child.name.Contains("Mount")) {
					VComp[] comps = child.gameObject.GetComponentsInChildren<VComp>(true);
					if (comps.Length == 0) {
						AddEmptyNode(child.name);
					}
				}
			}
		}

		public virtual string GetDetailedInfo(string str) {
			return str;
		}

		VComp AddEmptyNode(string mPoint) {
			var node = VFactory.Instance.CreatePart("EmptyNode", "Empty", "None");
			if (node != null) {
				node.SetMountPoint(serial, mPoint, car);
				node.Init();
			}

			return node;
		}

		public void InitDamage() {
			if (car != null && car.damageSystem) {
				car.damageSystem.Repair(this);
				for (int i = 0; i < damages.Count; i += 4) {
					car.damageSystem.ApplyDamage(serial, new Vector3(damages[i], damages[i + 1], damages[i + 2]), damages[i + 3]);
				}
			}
		}

		public void Repair() {
			damages.Clear();
			if (car != null && car.damageSystem) {
				car.damageSystem.Repair(this);
			}
		}

		public bool IsDamaged() {
			return damages.Count > 0;
		}

		public void AddDamage(Vector3 hitPoint, float force) {
			damages.Add(hitPoint.x);
			damages.Add(hitPoint.y);
			damages.Add(hitPoint.z);
			damages.Add(force);
		}

		string SerializeDamages() {
			if (damages.Count == 0) {
				return string.Empty;
			}
			int start = 0;
			int length = damages.Count;
			if (damages.Count > 200) {
				length = 200;
				start = damages.Count - length;
			}

			List<float> tmp = damages.GetRange(start, length);

			byte[] data = new byte[tmp.Count * 4];
			Buffer.BlockCopy(tmp.ToArray(), 0, data, 0, data.Length);
			string base64String = System.Convert.ToBase64String(data);

			return base64String.Replace('=', ';');
		}

		void DeserializeDamages(string base64string) {
			damages.Clear();
			if (string.IsNullOrEmpty(base64string)) {
				return;
			}

			byte[] data = System.Convert.FromBase64String(base64string.Replace(';', '='));

			float[] tmp = new float[data.Length / 4];
			Buffer.BlockCopy(data, 0, tmp, 0, data.Length);
			damages.AddRange(tmp);
		}

		string GetMountPositionString() {
			string res;

			switch (mountPosition) {
				case MountPosition.Left: 
					res = "MountL"; 
					break;

				case MountPosition.Right:
				case MountPosition.Rear: 
					res = "MountR"; 
					break;

				case MountPosition.Front: 
					res = "MountF"; 
					break;

				case MountPosition.FrontRight: 
					res = "MountFR"; 
					break;

				case MountPosition.FrontLeft: 
					res = "MountFL"; 
					break;

				case MountPosition.RearLeft:  
					res = "MountRL"; 
					break;

				case MountPosition.RearRight: 
					res = "MountRR"; 
					break;

				case MountPosition.Center: 
					res = "Mount"; 
					break;

				case MountPosition.SmallInstrument:
					res = "SmallInstrumentMount";
					break;

				case MountPosition.LargeInstrument:
					res = "LargeInstrumentMount";
					break;

				default: 
					res = "<invalid_mount>"; 
					break;
			}

			return res;
		}

		public bool IsMissingAnyPart(bool includeChildren = true) {
			foreach (Transform tr in this.transform) {
				if (tr.name.Contains ("Mount")) {
					foreach (Transform mountPoint in tr.transform) {
						VComp comp = mountPoint.gameObject.GetComponent<VComp> ();
						if (comp == null || comp.serial == 0) {
							return true;
						} else {
							if (includeChildren) {
								if (comp.IsMissingAnyPart(true)) {
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		public virtual bool IsGood() {
			return Modifier > 0.95f;
		}
	}

	public class VCompComparer : IComparer<VComp> {
		public static VComponent[] initOrder = new VComponent[]{
			VComponent.Frame, 
			VComponent.Stats, 
			VComponent.Body,
			
			VComponent.Bumper,
			VComponent.Window,
			VComponent.Mirror,
			VComponent.Numberplate,
			VComponent.Cover,
			VComponent.ExhaustMidpipe,
			VComponent.Muffler,
			VComponent.Wing,
			
			VComponent.Motor, 
			VComponent.ExhaustManifold, 
			VComponent.Oil, 
			VComponent.OilFilter,
			VComponent.Carburetor, 
			VComponent.AirFilter, 
			VComponent.Supercharger, 
			VComponent.Starter, 
			VComponent.Fuel, 
			VComponent.Steering, 
			VComponent.SteeringWheel, 
			VComponent.GearBox,
			VComponent.Clutch, 
			VComponent.DifferentialBox, 
			VComponent.AntiRollBar, 
			VComponent.Suspension, 
			VComponent.Hub, 
			VComponent.HalfAxle,
			VComponent.SwayBar,
			VComponent.Brake, 
			VComponent.Rim, 
			VComponent.Tire,
			
			VComponent.Battery, 
			VComponent.Generator, 
			VComponent.Ignition, 
			VComponent.DriveShaft, 
			VComponent.Sparks, 
			VComponent.Fusebox,
			VComponent.Horn,
			VComponent.DriveBelt,
			VComponent.HeadLight, 
			VComponent.TailLight,
			
			VComponent.Dashboard, 
			VComponent.Speedometer, 
			VComponent.RpmGauge, 
			VComponent.WaterTempGauge, 
			VComponent.OilTempGauge,
			VComponent.FuelLevelGauge, 
			VComponent.BatteryChargeGauge, 
			VComponent.BatteryLevelGauge, 
			VComponent.ClockGauge, 
			
			VComponent.Radiator, 
			VComponent.Fan, 
			VComponent.Thermostat, 
			VComponent.Water, 
			VComponent.WaterPump,
			
			VComponent.Cargo, 
			VComponent.None, 
			VComponent.All, 
			VComponent.Exhaust
		};

		public VCompComparer() {
		}

		public int Compare(VComp a, VComp b) {
			return Array.IndexOf(initOrder, a.Id) - Array.IndexOf(initOrder, b.Id);
		}
	}
}
