/*
 * Shows one vehicle component in a notepad page: its details, rows for directly attached child
 * parts and empty mount points, a 2D or 3D preview, and fix, sell, remove or install actions.
 * Assigning Serial runs SetItem, which looks the part up through VFactory, remembers the first
 * serial opened since enabling, and rebuilds the page; clicking a child row assigns that row's
 * serial, moving down the part tree. HideNotepad walks back up through parentSerial to that first
 * part before closing. While GM.Installing is set the page offers install instead, and clicking an
 * empty mount row stores the target in GM.installParent and GM.installMountPoint before calling
 * GM.Instance.ShowItem.
 */
using System;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace{
	public class NotepadIteminfo : MonoBehaviour {
		
		public Button fixButton;
		public RectTransform removeLine;
		public RectTransform installLine;
		public RectTransform incompLine;
		public Text fixButtonLabel;
		
		public Text titleLabel;
		public Text productIdLabel;
		public Text weightLabel;
		public Transform previews3dMount;
		public GameObject previews2dMount;
		public RawImage render3d;
		public Text fixingPriceText;
		public Text sellPriceText;
		public RectTransform firstRow;
		public GameObject fixUI;
		public GameObject sellUI;
		public Text typeText;
		public Text brandText;
		public Text statusText;
		public Text detailText;
		
		private VComp vcomp;
		public GameObject partContainer;
		public GameObject partsItemTemplate;
		public GameObject partsEmptyTemplate;
		
		/// <summary>
		/// Offset of the next row from the template's position; Clear resets it, so each page lays
		/// out from the top.
		/// </summary>
		private Vector2 nextRawPosition = Vector2.zero;	
		
		/// <summary>
		/// Serial of the first part shown since the page was enabled; 0 means none yet, and
		/// HideNotepad uses it as the root.
		/// </summary>
		private int firstSerial;
		
		private float statusTextInterval;
		
		private GameObject activePreviewObject;
		
		/// <summary>
		/// Reads 0 when no part is loaded; assigning rebuilds the page for the given serial.
		/// </summary>
		public int Serial {
			get{ return 
					vcomp!=null ? vcomp.serial : 0; }
			set { 
					SetItem(value); }
		}

		private void Awake () {
			if(render3d!=null){
				render3d.enabled = false;
			}
		}

		/// <summary>
		/// Resetting firstSerial makes the next part opened the root of a fresh navigation.
		/// </summary>
		private void OnEnable(){
			Clear();
			GM.Instance.RegisterMenuButtonHandler (OnMenuButtonDown);
			firstSerial = 0;
			GM.Instance.Event(GameEventType.UI,"store_item_open");
		}
		void OnDisable(){
			GM.Instance.UnregisterMenuButtonHandler (OnMenuButtonDown);
			GM.Instance.Event(GameEventType.UI,"store_item_close");
		}
		
		// Update is called once per frame
		void Update () {
			// Pressing the right mouse button calls HideNotepad once, on the frame it goes down,
			// so one press steps back one level.
			if(Input.GetMouseButtonDown(1)){
				HideNotepad();
				return;
			}
		}
		/// <summary>
		/// Drops the current part, blanks the labels, hides the action areas and destroys every row
		/// under partContainer.
		/// </summary>
		private void Clear(){
			vcomp = null;
			typeText.text = string.Empty;
			brandText.text = string.Empty;
			statusText.text = string.Empty;
			typeText.text = string.Empty;
			weightLabel.text = string.Empty;
			fixingPriceText.text = string.Empty;
			detailText.text = string.Empty;
			fixUI.SetActive(false);
			fixUI.SetActive(false);
			sellUI.SetActive(false);
			removeLine.gameObject.SetActive(false);
			titleLabel.text = string.Empty;
			productIdLabel.text = string.Empty;
			nextRawPosition = Vector2.zero;
			foreach (Transform child in partContainer.transform){
				Destroy(child.gameObject);
			}
		}
		
		/// <summary>
		/// On the root part the window closes; on any other part the page moves to its parent, or
		/// to the root if it has none. E.g. opening part 10 and clicking child 25: the first call
		/// shows 10, the second closes. With no part loaded it returns to the root, or hides the
		/// items page if there is none.
		/// </summary>
		public void HideNotepad(){
			if(vcomp!=null){
				if(vcomp.serial==firstSerial){
					GM.Instance.HideWindow(name);
				}else{
					if(vcomp.parentSerial>0){
						Serial = vcomp.parentSerial;
					}else{
						Serial = firstSerial;
					}
				}
			}else{
				if(firstSerial>0){
					Serial = firstSerial;
				}else{	
					GM.Instance.HideItemsPage(gameObject);
				}
			}
		}
		
		private void SetItem(int serial){
			Clear();
			// If the lookup finds nothing the page stays cleared and firstSerial is unchanged.
			vcomp = VFactory.Instance.GetPart(serial);
			if(vcomp!=null){
				if(firstSerial==0){
					firstSerial = serial;
				}
				titleLabel.text = GM.Instance.GetVCompData("name",vcomp);
				productIdLabel.text = vcomp.productID;
				typeText.text = GM.Instance.GetVCompData("id_title",vcomp);
				brandText.text = GM.Instance.GetVCompData("brand",vcomp);
				statusText.text = GM.Instance.GetVCompData("status",vcomp);
				fixingPriceText.text = GM.Instance.GetVCompData("repaircost",vcomp);
				sellPriceText.text = GM.Instance.GetVCompData("sellprice",vcomp);
				detailText.text = vcomp.GetDetailedInfo(("vcomp.info."+vcomp.Id.ToString()).i18n());
				weightLabel.text = GM.Instance.GetVCompData("weight",vcomp);
				
				// Install mode applies when the pending mount point name starts with this part's
				// MountPoint; compatibility is checked against the part stored in
				// GM.installParent.
				if(GM.Installing && GM.installMountPoint.StartsWith(vcomp.MountPoint)){
					if(vcomp.CheckCompatibility(VFactory.Instance.GetPart(GM.installParent))==Compatibility.Compatible){
						installLine.gameObject.SetActive(true);
						incompLine.gameObject.SetActive(false);
					}else{
						installLine.gameObject.SetActive(false);
						incompLine.gameObject.SetActive(true);
					}
					removeLine.gameObject.SetActive(false);
					fixUI.SetActive(false);
					sellUI.SetActive(false);
				}else{
					installLine.gameObject.SetActive(false);
					incompLine.gameObject.SetActive(false);
					// Sell is offered only for loose parts, remove only for attached detachable
					// ones, and fix when Modifier is at least maxRepairDamage and repair has a
					// cost.
					sellUI.SetActive(vcomp.parentSerial ==0);
					removeLine.gameObject.SetActive(vcomp.parentSerial !=0 && vcomp.detachable);
					fixUI.SetActive(vcomp.Modifier >= vcomp.maxRepairDamage && vcomp.RepairCost > 0);
				}
				foreach(VComp child in vcomp.Parts){
					// Lists only parts attached directly to this one, skipping the part itself and
					// Frame and Oil components.
					if(child.serial!=vcomp.serial && child.parentSerial==vcomp.serial && child.Id!=VComponent.Frame && child.Id!=VComponent.Oil){
						AddPartRaw(child);
					}
				}
				
				// Empty mount rows follow the part rows in the same layout; the oil mount is never
				// listed.
				foreach(GameObject mountPoint in vcomp.GetMountPoints(true)){
					if(mountPoint.name!="OilMount"){
					AddEmptyRaw(mountPoint.name);
					}
				}
				
				SetPreview();
			}
		}
		
		/// <summary>
		/// The row is named after the mount, and OnClick treats any button name containing "Mount"
		/// as an empty mount.
		/// </summary>
		private void AddEmptyRaw(string mp){
			GameObject part = (GameObject) Instantiate(partsEmptyTemplate);		
			if(part!=null){
				part.transform.SetParent(partContainer.transform,false);
				part.name = mp;
				RectTransform rt = part.GetComponent<RectTransform>();
				rt.anchoredPosition = partsEmptyTemplate.GetComponent<RectTransform>().anchoredPosition + nextRawPosition;
				if(nextRawPosition.x==0){
					// Same single column wrap as AddPartRaw, but tested before stepping down, on
					// the shared nextRawPosition.
					if(nextRawPosition.y<=(rt.sizeDelta.y+2)*-10){
						nextRawPosition = new Vector2(rt.sizeDelta.x+2,0);
					}
				}
				nextRawPosition.y -= rt.sizeDelta.y+2;
				Text[] texts = part.GetComponentsInChildren<Text>();
				foreach(Text t in texts){
					if(t.name == "TypeLabel"){
						t.text = ("vcomp.mount."+mp).i18n();
					}else if(t.name=="ItemLabel"){
						t.text = "empty";
					}
				}
				part.SetActive(true);
			}
		}
		
		/// <summary>
		/// The row is named by the child's serial, which OnClick parses back to open that part.
		/// </summary>
		private void AddPartRaw(VComp comp){
			GameObject part = (GameObject) Instantiate(partsItemTemplate);			
			if(part!=null){
				part.transform.SetParent(partContainer.transform,false);
				part.name = comp.serial.ToString();
				
				RectTransform rt = part.GetComponent<RectTransform>();
				if(rt==null){
					return;
				}
				rt.anchoredPosition = partsItemTemplate.GetComponent<RectTransform>().anchoredPosition + nextRawPosition;
				// Rows step down by height plus 2; with height 20, ten rows fill y 0 to -198, y
				// then reaches -220, and the next row starts a second column at x width+2. Only
				// the first column wraps.
				nextRawPosition.y -= rt.sizeDelta.y+2;
				if(nextRawPosition.x==0){
					if(nextRawPosition.y<=(rt.sizeDelta.y+2)*-10){
						nextRawPosition = new Vector2(rt.sizeDelta.x+2,0);
					}
				}
				Text[] texts = part.GetComponentsInChildren<Text>();
				foreach(Text t in texts){
					if(t.name == "TypeLabel"){
						t.text = GM.Instance.GetVCompData("id",comp);
					}else if(t.name=="ItemLabel"){
						t.text = GM.Instance.GetVCompData("name",comp);
					}else if(t.name=="StatusLabel"){
						t.text = GM.Instance.GetVCompData("status",comp);
					}else if(t.name=="BrandLabel"){
						t.text = GM.Instance.GetVCompData("brand",comp);
					}
				}
				part.SetActive(true);
			}
		}
		
		/// <summary>
		/// Destroys the previous preview first. Dashboards and gauges get a 2D copy under DashMount
		/// or GaugeMount and the 3D view is disabled; any other part gets a copy of its "3D" child
		/// under previews3dMount and the 3D view is enabled.
		/// </summary>
		private void SetPreview(){
			if(activePreviewObject!=null){
				activePreviewObject.SetActive(false);
				GameObject.Destroy(activePreviewObject);
			}
			RectTransform[] mounts2d = previews2dMount.GetComponentsInChildren<RectTransform>();
			if(mounts2d!=null){
				if(vcomp.Id==VComponent.Dashboard){
					Dashboard dashboard = (Dashboard)vcomp;
					if(dashboard.gfx2d!=null){
						foreach(RectTransform mount in mounts2d){
							if(mount.name=="DashMount"){
								RectTransform newGfx2d = (RectTransform)Instantiate(dashboard.gfx2d.transform,Vector3.zero,Quaternion.identity);
								newGfx2d.SetParent(mount.transform,false);
							    // Shrinks wide graphics to 256 units across but never enlarges:
							    // width 512 gives 0.5, width 200 gives 1.
							    float ratio = 256/newGfx2d.sizeDelta.x;
							    if(ratio>1){
									ratio = 1;
								}
								newGfx2d.localScale = new Vector2(ratio,ratio);
								newGfx2d.gameObject.SetActive(true);
								activePreviewObject = newGfx2d.gameObject;
								render3d.enabled = false;
							}
						}
					}
				}else if(vcomp.Id==VComponent.RpmGauge || vcomp.Id==VComponent.Speedometer ||
					vcomp.Id==VComponent.WaterTempGauge || vcomp.Id==VComponent.OilTempGauge ||
					vcomp.Id==VComponent.FuelLevelGauge || vcomp.Id==VComponent.BatteryChargeGauge ||
					vcomp.Id==VComponent.BatteryLevelGauge || vcomp.Id==VComponent.ClockGauge){
					Instrument instrument = (Instrument)vcomp;
					if(instrument.gfx2d!=null){
						foreach(RectTransform mount in mounts2d){
							if(mount.name=="GaugeMount"){
								RectTransform newGfx2d = (RectTransform)Instantiate(instrument.gfx2d.transform,Vector3.zero,Quaternion.identity);
								newGfx2d.SetParent(mount.transform,false);
							    float ratio = 256/newGfx2d.sizeDelta.x;
							    if(ratio>1){
									ratio = 1;
								}
								newGfx2d.localScale = new Vector2(ratio,ratio);
								newGfx2d.gameObject.SetActive(true);
								activePreviewObject = newGfx2d.gameObject;
								render3d.enabled = false;
							}
						}
					}
				}else{
					if(vcomp.Id==VComponent.Rim){
						Rim r = (Rim)vcomp;
						// Rims rebuild their textures before being copied, so the preview shows
						// them.
						r.InitProceduralTextures();
						r.UpdateTextures(true);
					}
					Transform originalObject = VFactory.FindChild(vcomp.transform,"3D");
					if(originalObject!=null){
						Transform newObject = (Transform)Instantiate(originalObject,Vector3.zero,Quaternion.identity);
						if(newObject!=null){
							// The copy is moved to the Newspaper layer and, when the part has a
							// PhotoTransform child, takes its local position, rotation and scale.
							vcomp.RestoreInitialTransform(newObject.gameObject);
							
							newObject.SetParent(previews3dMount,false);
							SetLayerRecursively(newObject.gameObject,LayerMask.NameToLayer("Newspaper"));
							
							Transform photoTransform = VFactory.FindChild(vcomp.transform,"PhotoTransform");
							if(photoTransform!=null){
								newObject.localPosition = photoTransform.localPosition;
								newObject.localRotation = photoTransform.localRotation;
								newObject.localScale = photoTransform.localScale;
							}
							newObject.gameObject.SetActive(true);
							activePreviewObject = newObject.gameObject;
							render3d.enabled = true;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Sets the layer on the object and all its descendants, depth first.
		/// </summary>
		private void SetLayerRecursively(GameObject obj, int newLayer)
    	{
			obj.layer = newLayer;
			
			foreach (Transform child in obj.transform)  {
				SetLayerRecursively(child.gameObject, newLayer);
			}  
    	}  
		
		/// <summary>
		/// Needs mission permission and a balance of at least RepairCost; on success it deducts the
		/// cost, adds a mechanic point, sets Modifier to 1, redraws and raises "ComponentChanged"
		/// with the part's Id.
		/// </summary>
		public void OnFix(){
			if(vcomp==null){
				return;
			}else{
				Mission mission = MissionControl.Instance.Mission;
				if(mission!=null && !mission.AllowPartToFix(vcomp)){
					return;
				}

				if(GM.Instance.Player.Balance >= vcomp.RepairCost){
					GM.Instance.Player.Balance -= vcomp.RepairCost;
					GM.Instance.Player.MechanicPoints++;
					vcomp.Modifier = 1;
					Serial = vcomp.serial;

					GM.Instance.Event(GameEventType.UI,"ComponentChanged",vcomp.Id.ToString());
				}else{
					GM.Instance.Message("message.nobalance");
				}
			}
		}

		/// <summary>
		/// The serial is saved before the part is dropped, and firstSerial is reset after the
		/// Serial assignment; when serial 0 loads no part, HideNotepad then takes its no-root
		/// branch and calls HideItemsPage.
		/// </summary>
		public void OnSell(){
			if(vcomp==null){
				return;
			}
			string serial = vcomp.serial.ToString();
			vcomp = null;
			Serial = 0;
			firstSerial = 0;
			GM.Instance.Event(GameEventType.UI,"sell_item",serial);
			GM.Instance.Event(GameEventType.UI,"ComponentChanged",string.Empty);
			HideNotepad();
		}
		
		/// <summary>
		/// Needs mission permission; the part is taken out of its car's damage system before the
		/// remove events are raised and the page steps back.
		/// </summary>
		public void OnRemove(){
			if(vcomp!=null){
				Mission mission = MissionControl.Instance.Mission;
				if(mission!=null && !mission.AllowPartToRemove(vcomp)){
					return;
				}

				if(vcomp.Car!=null){
					vcomp.Car.damageSystem.Remove(vcomp);
				}
				GM.Instance.Event(GameEventType.UI,"remove_component",vcomp.serial.ToString());
				GM.Instance.Event(GameEventType.UI,"ComponentRemoved",string.Empty);
				HideNotepad();
			}
		}
		
		/// <summary>
		/// "ComponentInstalled" is raised even with no part loaded; a part with a car is added to
		/// that car's damage system.
		/// </summary>
		public void OnInstall(){
			if(vcomp!=null){
				GM.Instance.Event(GameEventType.UI,"install_component",vcomp.serial.ToString());
			}
			GM.Instance.Event(GameEventType.UI,"ComponentInstalled",string.Empty);
			if(vcomp!=null && vcomp.Car!=null){
				vcomp.Car.damageSystem.Add(vcomp);
			}
			HideNotepad();
		}

		/// <summary>
		/// Button names containing "Mount" come from empty mount rows; any other name is parsed as
		/// a part serial, and int.Parse throws if it is not a number.
		/// </summary>
		public void OnClick(Button btn){
			string data = btn.name;
			if(data.Contains("Mount")){
				if(vcomp!=null){
					GM.installParent = vcomp.serial;
					GM.installMountPoint = data;
					GM.Instance.ShowItem();				
				}
			}else{
				int serial = int.Parse(data);
				Serial = serial;
			}
		}
		
		/// <summary>
		/// The menu button steps back one level, like a right click.
		/// </summary>
		private void OnMenuButtonDown(){
			HideNotepad();
		}
	}
}
