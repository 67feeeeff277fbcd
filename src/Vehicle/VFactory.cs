/*
 * Builds cars and their parts from prefabs and text blueprints, tracks each registered part by an
 * integer serial, and persists parts and cars through a SaveManager under keys prefixed by the
 * current profile. Blueprint.Load turns a comma-separated text asset from Resources into Assembly
 * records, optionally merging override lines into a template first; the LoadFromBlueprint methods
 * turn those records into parts through CreatePart. CreateCar tries saved data first and falls
 * back to the blueprint only when that fails. Serials come from a counter and a list of freed
 * serials that are reused first. Saving and loading do nothing until Init has been given a
 * SaveManager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace JALVIVIK.Vehicle {
	/// <summary>
	/// One parsed blueprint line; Blueprint.Load fills the fields from a line shaped
	/// type,mountGroup,mountPoint,prefabName,brand followed by optional custom fields.
	/// </summary>
	public class Assembly {
		public string	type;
		public string	brand;
		public string	mountGroup;
		public string	mountPoint;
		public string	prefabName;
		public string 	customData;

		public Assembly(string type, string mountGroup, string mountPoint, string prefabName, string brand, string customData) {
			this.type			= type;
			this.mountGroup		= mountGroup;
			this.mountPoint		= mountPoint;
			this.prefabName		= prefabName;
			this.brand			= brand;
			this.customData		= customData;
		}
	}

	/// <summary>
	/// Ordered part list of one blueprint; Load appends to parts, so loading twice into the same
	/// instance lists every part twice.
	/// </summary>
	public class Blueprint {
		public string				id = "TypeOfCar";
		public List<Assembly>		parts;

		public Blueprint() {
			this.parts          = new List<Assembly>();
		}

		public bool Load(string model) {
			string path         = VFactory.blueprintsPath + model;
			TextAsset asset     = Resources.Load(path) as TextAsset;
			// This returns false only when the blueprint asset or its template is missing from
			// Resources.
			if(asset==null) {
				return false;
			}

			string data         = asset.text;
			// A blueprint containing "template," is merged: each "template,X" line loads X as the
			// base text, and each other line with at least three fields replaces any base line
			// that begins with the same first three fields. For example,
			// "Engine,Body,EngineMount,V8,Acme" replaces "Engine,Body,EngineMount,V6,Acme". Only
			// the merged base text is parsed afterwards, so override lines that match no base line
			// are not added.
			if(data.Contains("template,")) {
				string dataTemplate = string.Empty;
				string[] dataLines	= data.Split('\n');

				foreach(string line in dataLines) {
					if(line.Length == 0) continue;
					if(line.StartsWith(";")) continue;
					if(line.StartsWith("//")) continue;
					if(line.StartsWith("#")) continue;
					if(!line.Contains(",")) continue;

					if(line.StartsWith("template,")) {
						if(dataTemplate.Length > 0) {
						}
						
						path = VFactory.blueprintsPath + line.Split(',')[1].Trim();

						asset = Resources.Load(path) as TextAsset;
						if(asset == null) {
							return false;
						}
						dataTemplate = asset.text;
						
					} else {
						if(dataTemplate.Length == 0) {
						}
						
						// Merge Line Into Temmplate
						string[] lineParams = line.Split(',');
						if(lineParams.Length < 3) {
							continue;
						}
						
						// Replace Line
						string pattern = string.Format("^{0}\\,{1}\\,{2}\\,.*$", lineParams[0], lineParams[1], lineParams[2]);
						dataTemplate = Regex.Replace(dataTemplate, pattern, line, RegexOptions.Multiline);
					}
				}
				
				data = dataTemplate;
			}

			// Second pass over the final text: blank and comment lines and lines with fewer than
			// five fields are skipped, and every other line becomes one Assembly in file order.
			StringReader sr = new StringReader(data);

			// Read lines
			string line1;
			int lineNumber = 0;
			while((line1=sr.ReadLine()) != null) {

				lineNumber++;

				line1 = line1.Trim ();
				string customData = string.Empty;

				if(line1.Length == 0) continue;
				if(line1.StartsWith(";")) continue;
				if(line1.StartsWith("//")) continue;
				if(line1.StartsWith("#")) continue;
				string[] lineParams = line1.Split(',');
				if(lineParams.Length < 5) {
					continue;
				}

				// Generate Custom Data, if it exists
				if(lineParams.Length > 5) {
					// Fields from index 5 on are joined untrimmed, each followed by a newline,
					// e.g. "a,b,c,d,e,x,y" gives customData "x\ny\n"; a five-field line keeps an
					// empty string.
					for (int i = 5; i < lineParams.Length; i++) {
						customData = string.Format ("{0}{1}\n", customData, lineParams[i]);
					}
				}

				if(customData.Length > 0) {
				}

				// Add To Parts
				parts.Add(new Assembly(lineParams[0].Trim(), lineParams[1].Trim(), lineParams[2].Trim(), lineParams[3].Trim(), lineParams[4].Trim(), customData));
			}

			return true;
		}
	}

	/// <summary>
	/// Singleton: the constructor is private and the only instance is created by the static field
	/// below and returned by Instance.
	/// </summary>
	public sealed class VFactory {
		
		public const ProceduralProcessorUsage ProceduralMode = ProceduralProcessorUsage.Half;
		public static bool					useAutoClutch = false;
		public static float					powerDistributionFactor = 1f;

		public static float					aerodynamicFactor = 1f;
		public static float					minAerodynamicSpeed = 30f;
		public static float					damageFactor = 0.5f;

		public static float					lightRangeFactor = 1.0f;
		public static float					lightDistanceFactor = 0.5f;

		public static float					envAirTemperature = 30f;

		public static float					tractionControl = 0f;
		
		public bool							headLightShadows;					// Shadows Settings For Head Light
		public bool							headLightOptim;						// Active Only If HeadLightShadows Param Is True 
		
		// Private Vars
		private int 						version = 1;
		/// <summary>
		/// Shared nesting count of running load or save work; the Loading property shows the
		/// progress UI while it is above zero.
		/// </summary>
		private static int 					loading = 0;
		/// <summary>
		/// Highest serial handed out so far; serial 0 is never handed out, so 0 stands for an
		/// unregistered part.
		/// </summary>
		private int							serialCounter;
		private Dictionary<int, VComp>		parts;
		/// <summary>
		/// Serials released by DestroyPart, handed out again by GetNextSerial before the counter
		/// grows.
		/// </summary>
		private List<int>					freeSerials;
		private string						profile;
		private SaveManager					saveManager;
		
		public static GameObject			progressUI = null;
		
		// Paths
		public static string				vcompPrefabPath = "Prefabs/CarComponents/";
		public static string				blueprintsPath = "Configs/Blueprints/";

		// Constructor
		VFactory() {
			Init();
			serialCounter	= 0;
			profile			= "noprofile";
			freeSerials		= new List<int>();
		}

		private static readonly VFactory instance = new VFactory();

		// Properties
		public static int Loading {
			// Clamps at zero, then shows progressUI while the count is positive and hides it at
			// zero. Callers bracket work with Loading++ and Loading--, e.g. 0 to 1 shows the UI
			// and 1 back to 0 hides it; setting -1 stores 0.
			set {
				VFactory.loading = value;
				if(VFactory.loading < 0) {
					VFactory.loading = 0;
				}
				
				if(VFactory.loading > 0) {
					if(VFactory.progressUI != null && VFactory.progressUI.activeSelf == false) {
						VFactory.progressUI.SetActive(true);
					}
				} else {
					if(VFactory.progressUI != null && VFactory.progressUI.activeSelf == true) {
						VFactory.progressUI.SetActive(false);
					}
				}
			}

			get {
				return VFactory.loading;
			}
		}

		public static VFactory Instance {
			get {
				return VFactory.instance;
			}
		}
		public int Version {
			set {
				if(value != this.version) {
				}
			}
			
			get {
				return(this.version);
			}
		}
		public int SerialCounter {
			set {
				this.serialCounter = value;
			}
			
			get {
				return(this.serialCounter);
			}
		}
		/// <summary>
		/// Comma-separated form of freeSerials for saving, e.g. "3,7" gives [3, 7] with duplicates
		/// dropped. A non-numeric entry throws inside the try, so only the serials before it are
		/// kept; the getter joins the list in its order and gives an empty string for an empty
		/// list.
		/// </summary>
		public string FreeSerials {
			set {
				this.freeSerials.Clear();
				try {
					if(value.Length > 0) {
						string[] serials = value.Split(',');
						foreach(string s in serials) {
							int sr = System.Convert.ToInt32(s);
							if(!this.freeSerials.Contains(sr)) {
								this.freeSerials.Add(sr);
							}
						}
					}
				} catch{}
			}
			
			get {
				if(this.freeSerials.Count == 0) return(string.Empty);
				string data = string.Empty;
				foreach(int i in this.freeSerials) {
					if(data.Length > 0) {
						data = data + ",";
					}
					data = data + i.ToString();
				}
				return(data);
			}
		}
		public string Profile {
			set {
				this.profile = value;
			}
		}



		// Methods
		public void Init(SaveManager sm = null) {
			// A null argument keeps the current SaveManager. loading is set directly, so
			// progressUI is not toggled, and the parts map is replaced while freeSerials and
			// serialCounter keep their values.
			if(sm != null) {
				this.saveManager = sm;
			}
			VFactory.loading = 0;
			this.parts = new Dictionary<int, VComp>();
		}

		/// <summary>
		/// Clears serial state and the profile but keeps the SaveManager; the parts themselves are
		/// not destroyed.
		/// </summary>
		public void Reset() {
			this.freeSerials.Clear ();
			this.parts.Clear ();
			this.serialCounter = 0;
			this.profile = "noprofile";
		}
		
		/// <summary>
		/// Builds "profile.id", e.g. profile "p1" and id "42" give "p1.42"; an empty profile
		/// argument uses the current profile.
		/// </summary>
		string GetProfileKey(string id, string profile="") {
			if(profile.Length == 0) {
				profile = this.profile;
			}
			return(string.Format("{0}.{1}", profile, id));
		}
		
		/// <summary>
		/// Pops freed serials from the front, dropping any that are still registered in parts, and
		/// otherwise increments the counter. Example: free list [5] with 5 still in parts and
		/// counter 9 gives 10, and the free list ends empty.
		/// </summary>
		int GetNextSerial() {
			int serial = 0;
			
			while(this.freeSerials.Count > 0) {
				serial = this.freeSerials[0];
				this.freeSerials.RemoveAt(0);
				if(!this.parts.ContainsKey(serial)) {
					break;
				}
				serial = 0;
			}
			
			if(serial == 0) {
				serial = ++this.serialCounter;
			}
			
			return(serial);
		}
		
		/// <summary>
		/// The entries are copied into a list first because DestroyPart removes from parts while
		/// looping. Without destroyFlag the parts are only forgotten when Init replaces the map,
		/// and their serials are not put back on the free list.
		/// </summary>
		public void Clear(bool destroyFlag = false) {
			if(destroyFlag == true) {
				foreach(KeyValuePair<int, VComp> kv in new List<KeyValuePair<int, VComp>>(this.parts)) {
					this.DestroyPart(kv.Value, true);
				}
			}
			
			this.Init();
		}

		/// <summary>
		/// Loads from vcompPrefabPath + brand + "/" + prefabName and looks the component up by type
		/// name. Setting the component's name renames the instantiated GameObject. Any exception,
		/// such as a missing resource, ends in null.
		/// </summary>
		public static VComp LoadPrefab(string typeName, string prefabName, string brand) {
			string assetPath = VFactory.vcompPrefabPath + brand + "/" + prefabName;
			try {
				GameObject go = GameObject.Instantiate(Resources.Load(assetPath)) as GameObject;
				if(go != null) {
					// The component is looked up by its type name inside the JALVIVIK.Vehicle
					// namespace.
					VComp c = go.GetComponent("JALVIVIK.Vehicle."+typeName) as VComp;
					if(c != null) {
						c.name = prefabName;
						return c;
					}
				} else {
				}
			} catch(System.Exception) {
			}
			return(null);
		}

		// Load Component From Its Prefab (Prefabs/)
		public static VComp LoadPrefab(string prefabName, string brand) {
			string assetPath = VFactory.vcompPrefabPath + brand + "/" + prefabName;
			try {
				GameObject go = GameObject.Instantiate(Resources.Load(assetPath)) as GameObject;
				if(go != null) {
					VComp comp = go.GetComponent<VComp>();
					if(comp != null) {
						comp.name = prefabName;
						return(comp);
					}
				} else {
				}
			} catch(System.Exception) {
			}
			return(null);
		}
		
		/// <summary>
		/// Builds container/Root/FrameMount, fills the car from saved data or else from the
		/// blueprint named by model (name when model is empty), and mounts the Frame at FrameMount.
		/// Every return path undoes the Loading++ taken at the start.
		/// </summary>
		public CarLogic CreateCar(string name, string model = "") {
			Loading++;

			if(model.Length == 0) {
				model = name;
			}
			if (name.Length == 0 || model.Length == 0) {
				Loading--;
				return(null);
			}
			GameObject container = new GameObject (name);

			GameObject rootBase = new GameObject ("Root");
			rootBase.transform.SetParent (container.transform);
			
			GameObject rootMount = new GameObject ("FrameMount");
			rootMount.transform.SetParent (rootBase.transform);

			// Add Script To Current Game Object
			CarLogic car = container.AddComponent<CarLogic>();
			car.Name = name;
			car.Model = model;
			car.damageSystem = container.AddComponent<DamageSystem>();

			if(this.Load(car) == false) {
				if(!this.LoadFromBlueprint(model, car)) {
					GameObject.Destroy(container);
					Loading--;
					return(null);
				}
			}
			
			// The car needs a Frame part at mount point Root, or no car is returned and its parts
			// are destroyed.
			VComp root = car.Get("Frame", "Root");
			if(root == null) {
				this.DestroyCar(car);
				GameObject.Destroy(container);
				Loading--;
				return(null);
			}

			// Set Transform to Mount
			root.transform.SetParent (rootMount.transform, false);

			// Init Post Assembly
			car.Init ();

			car.gameObject.SetActive (true);

			Loading--;

			return(car);
		}
		
		/// <summary>
		/// Parts whose Id is VComponent.None get serial 0 and are not registered; the rest get the
		/// next serial and are stored in parts. A serial that is somehow already taken destroys the
		/// new object and returns null.
		/// </summary>
		public VComp CreatePart(string type, string prefabName, string brand) {
			VComp comp = VFactory.LoadPrefab(type, prefabName, brand);
			if(comp != null) {
				if(comp.Id == VComponent.None) {
					comp.serial = 0;
				}else {
					comp.serial = this.GetNextSerial();
					if(!this.parts.ContainsKey(comp.serial)) {
						this.parts.Add(comp.serial, comp);
					}else {
						GameObject.Destroy(comp.gameObject);
						return null;
					}
				}
			}
			return(comp);
		}
		
		/// <summary>
		/// Also drops the entry when the stored component is gone, which covers parts whose
		/// GameObject was destroyed elsewhere.
		/// </summary>
		public VComp GetPart(int serialNumber) {
			if(this.parts.ContainsKey(serialNumber) && this.parts[serialNumber] != null) {
				return(this.parts[serialNumber]);
			}else {
				this.parts.Remove(serialNumber);
			}
			return(null);
		}
		
		/// <summary>
		/// Deactivates the car and destroys each part in car.parts without descending into
		/// children; the car's own GameObject is left for the caller to destroy.
		/// </summary>
		public void DestroyCar(CarLogic car) {
			if(car != null) {
				car.gameObject.SetActive(false);
				foreach(VComp comp in car.parts) {
					this.DestroyPart(comp,false);
				}
			}
		}
		
		/// <summary>
		/// Serial 0 is ignored, and a serial missing from parts makes the dictionary indexer throw
		/// here, outside any try.
		/// </summary>
		public void DestroyPart(int serialNumber, bool destroyChildren=true) {
			if(serialNumber != 0) {
				this.DestroyPart(this.parts[serialNumber],destroyChildren);	
			}
		}

		/// <summary>
		/// Children sharing the part's serial are skipped, and each child is destroyed without its
		/// own children. The serial is unregistered, put on the free list unless it is 0 or already
		/// there, and reset to 0 before the GameObject is destroyed. Exceptions are swallowed.
		/// </summary>
		public void DestroyPart(VComp comp, bool destroyChildren=true) {
			try {
				if(comp != null) {
					// Destroy Children
					if(destroyChildren) {
						foreach(VComp child in comp.Parts) {
							if(child.serial != comp.serial) {
								this.DestroyPart(child, false);
							}
						}
					}
					// Destroy Component
					if(this.parts.ContainsKey(comp.serial)) {
						this.parts.Remove(comp.serial);
					}					
					if(comp.serial != 0 && !this.freeSerials.Contains(comp.serial)) {
						this.freeSerials.Add(comp.serial);
					}else {
					}
					comp.serial = 0;

					// Destroy GameObject Instantiated
					GameObject.Destroy(comp.gameObject);
				}
			} catch(System.Exception){
			}
		}

		/// <summary>
		/// Reads the byte array stored at "profile.serial", rebuilds the part from the saved id,
		/// name and brand, and mounts it under the saved parentSerial and mountPoint. A failed
		/// mount destroys the part and returns null. The part is registered under comp.serial as it
		/// stands after SetProp, replacing any existing entry.
		/// </summary>
		public VComp Load(int serialNumber, CarLogic car = null) {
			if(serialNumber == 0) {
				return(null);
			}
			
			if(this.saveManager == null) {
				return(null);
			}
			
			// Get Current Profile Key-Value For Specified Serial
			string profile = this.GetProfileKey(serialNumber.ToString(), string.Empty);
			VProp prop = new VProp();
			byte[] data = this.saveManager.GetByteArray(profile, null);
			if(data == null || data.Length == 0) {
				return(null);
			}
			prop.Deserialize(data);

			// Get Parameters
			VComp comp = VFactory.LoadPrefab(prop.GetString("id"), prop.GetString("name"), prop.GetString ("brand"));
			if(comp != null) {

				// Check If Parent Exists
				bool status = comp.SetMountPoint(prop.GetInt("parentSerial", 0), prop.GetString("mountPoint"), car);
				if(status == false) {
					Instance.DestroyPart(comp);
					return(null);
				}
				// Set Prop
				comp.SetProp(prop);

				// Mount Component To Specified Mount Point
				if (car != null) {
					car.Add (comp, string.Empty, string.Empty, string.Empty);
				}
				
				// Add Part To Factory
				if(this.parts.ContainsKey(comp.serial)) {
					this.parts[comp.serial] = comp;
				}else {
					this.parts.Add(comp.serial, comp);
				}
			}
			return(comp);
		}
		
		/// <summary>
		/// Without includeChildren only the entry of comp.Parts whose serial equals comp's is
		/// written, and the loop stops there; with it, every entry is written under its own serial
		/// key. Nothing is flushed to disk here.
		/// </summary>
		public void Save(VComp comp, bool includeChildren=false) {
			if(comp == null) {
				return;
			}
			
			if(this.saveManager == null) {
				return;
			}
			
			// Get Key-Value Properties For Component
			foreach(VComp child in comp.Parts) {
				VProp prop = child.GetProp();
				if(!includeChildren && comp.serial != child.serial) {
					continue;
				}
				this.saveManager.SetByteArray(this.GetProfileKey(child.serial.ToString ()), prop.Serialize());
				if(!includeChildren) break;
			}
		}

		/// <summary>
		/// The first part created becomes the returned root, and each later part is attached to the
		/// root's serial at its mount point; mountGroup is not used. An exception stops the build
		/// and returns whatever root exists, or null.
		/// </summary>
		public VComp LoadFromBlueprint(string blueprint) {
			VComp entity = null;
			Blueprint bp = new Blueprint();

			try {
				if(bp.Load(blueprint)) {
					foreach(Assembly a in bp.parts) {
						VComp prefab = VFactory.Instance.CreatePart(a.type, a.prefabName, a.brand);
						if (prefab != null) {

							// Set Custom Data
							if(a.customData.Length > 0) {
								if(!prefab.SetCustomData(a.customData)) {
								}
							}
							
							if(entity == null) {
								entity = prefab;
							}else{
								prefab.Attach(entity.serial, a.mountPoint);
							}
						}
					}
				}
			} catch(System.Exception) {
			}
			
			return(entity);
		}

		/// <summary>
		/// Each part goes to car.Add with its mount group, mount point and custom data even when
		/// CreatePart returned null. Returns true whenever the blueprint itself loaded.
		/// </summary>
		public bool LoadFromBlueprint(string blueprint, CarLogic car) {


			Blueprint bp = new Blueprint();
			if(bp.Load(blueprint)) {
				
				for (int i = 0; i < bp.parts.Count; i++) {
					Assembly comp = bp.parts [i];
					
					VComp prefab = VFactory.Instance.CreatePart(comp.type, comp.prefabName, comp.brand);
					car.Add(prefab, comp.mountGroup, comp.mountPoint, comp.customData);
				}
				return(true);
			}
			return(false);
		}		

		
		/// <summary>
		/// The key "profile.carName" holds "name,serial1,serial2,..." as written by Save(CarLogic);
		/// index 0 is the name and is skipped. Returns true whenever at least one serial is listed,
		/// even if none of them loads. An empty or missing value deletes the key and returns false.
		/// </summary>
		public bool Load(CarLogic car) {
			if(this.saveManager == null) {
				return(false);
			}

			string profile = this.GetProfileKey(car.Name, string.Empty);

			// Load Integer Data
			string data = this.saveManager.GetString(profile);
			if(!string.IsNullOrEmpty(data)) {
				string[] dataSplitted = data.Split(',');
				if(dataSplitted.Length > 1) {

					for(int i=1; i<dataSplitted.Length; i++) {
						try { 
							VComp comp = this.Load(System.Convert.ToInt32(dataSplitted[i]), car);
							if(comp == null) continue;
						} catch(System.Exception) {
						}
					}
					return true;
				}
			}else {
				this.saveManager.DeleteKey(profile);
			}

			return(false);
		}
		
		/// <summary>
		/// Save the specified entity.
		/// </summary>
		/// <param name='comp'>
		/// Comp.
		/// </param>
		/// <param name='saveToFile'>
		/// If set to <c>true</c> save to file.
		/// </param>
		public void Save(CarLogic car, bool saveToFile=true) {
			if(car == null) {
				return;
			}
			
			if(this.saveManager == null) {
				return;
			}
			
			// A car named "Rally" whose parts have serials 1 and 4 is stored as "Rally,1,4". An
			// empty car returns before Loading++ and writes nothing.
			string data = car.Name;
			if (car.parts.Count == 0) {
				return;
			}

			Loading++;
			foreach(VComp comp in car.parts) {
				this.Save(comp);
				data = string.Format("{0},{1}", data, comp.serial);
			}
			string profile = this.GetProfileKey(car.Name, string.Empty);
			this.saveManager.SetString(profile, data);
			
			// Save To Physical File
			if(saveToFile == true) {
				this.saveManager.Save();	
			}
			Loading--;
		}

		/// <summary>
		/// Deletes all the Car related key-value and the entire hierarchy
		/// </summary>
		/// <param name='id'>
		/// Identifier.
		/// </param>
		public void DeleteCar(string car) {
			if(this.saveManager == null) {
				return;
			}
			
			try {

				// Removes every part key listed in the car's entry, then the entry itself; a
				// missing entry reads as an empty string, so no part key is touched. Deleted keys
				// are not flushed to disk here.
				string profile = this.GetProfileKey(car, string.Empty);
				string data = this.saveManager.GetString(profile);
				if(data.Length > 0) {
					string[] dataSplitted = data.Split(',');
					if(dataSplitted.Length > 1) {
						for(int i=1; i<dataSplitted.Length; i++) {
							this.saveManager.DeleteKey(this.GetProfileKey(dataSplitted[i], string.Empty));
						}
					}
				}
				this.saveManager.DeleteKey(profile);
			}catch(System.Exception) {}
		}
		
		/// <summary>
		/// Finds the child recursively.
		/// </summary>
		/// <returns>
		/// The child.
		/// </returns>
		/// <param name='parent'>
		/// Parent.
		/// </param>
		/// <param name='objName'>
		/// Object name.
		/// </param>
		public static Transform FindChild(Transform parent, string objName) {
			// Depth first: a direct match through Transform.Find wins before any descent, then
			// each child's subtree is searched in order.
			Transform exit = parent.Find(objName);
			if(exit != null) {
				return(exit);
			}
			
			foreach(Transform child in parent) {
				exit = VFactory.FindChild(child, objName);
				if(exit != null) {
					return(exit);
				}
			}
			
			return(null);
		}
		
		/// <summary>
		/// Finds the logic component recursivelly. 
		/// </summary>
		/// <returns>
		/// The logic component.
		/// </returns>
		/// <param name='car'>
		/// Car.
		/// </param>
		/// <param name='mountPoint'>
		/// Mount point.
		/// </param>
		/// <param name='compId'>
		/// Comp identifier.
		/// </param>
		public static VComp FindComponent(CarLogic car, string mountPoint, string compId) {
			if(car == null) {
				return(null);
			}
			
			// The mount point is found by name anywhere under the car, and the result is the first
			// transform below it carrying a component whose type name is compId. The cast gives
			// null when that component is not a VComp.
			Transform mpGo = FindChild(car.transform, mountPoint);
			if(mpGo == null) {
				return(null);
			}
			
			// Find Mounted component recursively
			Transform compGo = FindComponentInChild(mpGo, compId);
			if(compGo != null) {
				return(compGo.GetComponent(compId) as VComp);
			}
			return(null);
		}

		/// <summary>
		/// Find Component In Child Recursively. It returns the first component it can find
		/// It is used when we need to find an object and these components can be attached
		/// dynamically, as for example tyres.
		/// </summary>
		/// <returns>
		/// The in child.
		/// </returns>
		/// <param name='parent'>
		/// Parent.
		/// </param>
		/// <param name='compId'>
		/// Comp identifier.
		/// </param>
		public static Transform FindComponentInChild(Transform parent, string compId) {
			// All direct children are checked before recursing into the first child's subtree;
			// parent itself is never checked.
			foreach(Transform child in parent) {

				// Check if child has the component
				Component comp = child.GetComponent(compId);
				if(comp != null) {
					return(comp.transform);
				}
			}
			
			// Make Recursion
			foreach(Transform child in parent) {
				Transform t = FindComponentInChild(child, compId);
				if(t != null) {
					return(t);
				}
			}
			
			return(null);
		}

		/// <summary>
		/// Same search order as FindComponentInChild but returns the component; parent's own
		/// components are not checked.
		/// </summary>
		public static Component FindComponent(string compId, Transform parent) {

			foreach(Transform child in parent) {
				
				Component comp = child.GetComponent(compId);
				if(comp != null) {
					return(comp);
				}
			}
			
			// Make Recursion
			foreach(Transform child in parent) {
				Component comp = VFactory.FindComponent(compId, child);
				if(comp != null) {
					return(comp);
				}
			}
			
			return(null);
		}

		public static Component FindComponentUp(string compName, Transform tr, bool parentOnly = false) {
			// parentOnly only skips the starting transform; the recursion uses the default, so
			// every ancestor above is checked.
			Transform t 	= parentOnly? tr.parent : tr;
			Component comp 	= null;
			if(t != null) {
				comp = t.GetComponent (compName);
				if(comp == null && t.parent != null) {
					return(VFactory.FindComponentUp(compName, t.parent));
				}
			}
			return(comp);

		}

		public static string GetGameObjectPath(GameObject obj) {
			// Walks up to the scene root, e.g. "Wheel" under "Root" under "Car" gives
			// "/Car/Root/Wheel".
			string path = "/" + obj.name;
			while (obj.transform.parent != null) {
				obj = obj.transform.parent.gameObject;
				path = "/" + obj.name + path;
			}
			return path;
		}
		
		public bool ValidatePart(int serial) {
			// With counter 10 and free list [3]: 3 fails, 11 fails, 7 passes. Serial 0 passes
			// because it is never on the free list and never above the counter.
			if(this.freeSerials.Contains(serial)) {
				return false;
			}
			
			if(serial > this.serialCounter) {
				return false;
			}
			
			return(true);
		}
	}
}
