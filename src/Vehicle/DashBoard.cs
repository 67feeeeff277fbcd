/*
 * A car component that tracks whether the instruments are powered and manages a 2D HUD copy of
 * them. Init looks up the fusebox, motor and ignition, snaps racing-type 3D mounts onto targets in
 * the body, and records the anchored positions of named mounts under gfx2d. If any of those three
 * parts is missing, Init clears inited, so Update does nothing. Setting DashMode or
 * DashCanvasActive builds or destroys the HUD, which is a Resources prefab holding a copy of gfx2d
 * placed at origin2d.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.Vehicle {
	public class Dashboard: VComp {

		/// <summary>
		/// Added to every mount position and used as the anchored position of the HUD copy.
		/// </summary>
		[Tooltip ("Relative to screen bottom center")]
		public Vector2 origin2d = Vector2.zero;
		public DashboardType type;
		public enum DashboardType { Street, Sport, Racing }
		public enum Mode { None, Mesh, Canvas, All }

		public Canvas canvas;
		public RectTransform gfx2d;

		public GameObject hud;
		bool current;

		Mode dashMode;
		public Mode DashMode {
			get { return dashMode; }
			set {
				// Only a real change updates visibility, so assigning the current mode again does
				// nothing.
				if (dashMode != value) {
					dashMode = value;
					SetVisibility ();
				}
			}
		}

		bool dashCanvasActive;
		public bool DashCanvasActive {
			get { return dashCanvasActive; }
			set {
				if (dashCanvasActive != value) {
					dashCanvasActive = value;
					// Without a car the flag still changes, but no HUD is built or removed.
					if (car == null) return;
					if (dashCanvasActive) {
						if (gfx2d != null) ShowDashboardHUD ();
					} else {
						if (hud != null) Destroy (hud, 0f);
					}
				}
			}
		}

		public bool Current{ get { return current; } }
		Fusebox fusebox;
		Motor motor;
		Ignition ignition;

		Vector2 LargeInstrumentMount1 = Vector2.zero;
		Vector2 LargeInstrumentMount2 = Vector2.zero;
		Vector2 SmallInstrumentMount1 = Vector2.zero;
		Vector2 SmallInstrumentMount2 = Vector2.zero;
		Vector2 SmallInstrumentMount3 = Vector2.zero;
		Vector2 SmallInstrumentMount4 = Vector2.zero;
		Vector2 SmallInstrumentMount5 = Vector2.zero;

		string uiPrefabs = "Prefabs/UI/";

		public override void Init () {
			base.Init ();
			// If the flag was on, turning it off here destroys the existing HUD; on the first Init
			// it is already false and nothing happens.
			DashCanvasActive = false;
			if (inited) {
				visualMode = car.hasInterior ? VMode.All : VMode.Edit;
				fusebox = (Fusebox)car.Get ("Fusebox");
				motor = (Motor)car.Get ("Motor");
				ignition = (Ignition)car.Get ("Ignition");
				if (fusebox != null & motor != null & ignition != null) {
					// Same rule as Update: at idle with the RPM limit on, the dash is powered
					// regardless; otherwise it needs both the dash fuse and the ignition.
					current = ignition.IsLimitRPM &&
						motor.state == MotorState.Idle ?
						true : fusebox.DashFuse && car.Ignition;
				}
				// setup two instruments height from existing models
				if (type == DashboardType.Racing) {
					Body body = (Body)car.Get ("Body");
					if (body != null) {
						Transform _parent1 = body.transform.Find ("LargeInstrumentTarget1");
						Transform _parent2 = body.transform.Find ("LargeInstrumentTarget2");
						Transform _child1 = transform.Find ("LargeInstrumentMount1");
						Transform _child2 = transform.Find ("LargeInstrumentMount2");
						if (_parent1 != null && _child1 != null) {
							_child1.position = _parent1.position;
							_child1.rotation = _parent1.rotation;
						}
						if (_child2 != null && _parent2 != null) {
							_child2.position = _parent2.position;
							_child2.rotation = _parent2.rotation;
						}
					}
				}
			}
			if (canvas != null) {
                ((Behaviour)canvas).gameObject.SetActive (false);
			}
			if (gfx2d != null) {
				// Only the seven listed child names are recorded; other children are ignored, and
				// any mount not found stays at zero.
				foreach (Transform t in gfx2d.transform) {
					RectTransform rectTransform = t.gameObject.GetComponent<RectTransform> ();
					switch (t.name) {
					case "LargeInstrumentMount1":
						LargeInstrumentMount1 = rectTransform.anchoredPosition;
						break;
					case "LargeInstrumentMount2":
						LargeInstrumentMount2 = rectTransform.anchoredPosition;
						break;
					case "SmallInstrumentMount1":
						SmallInstrumentMount1 = rectTransform.anchoredPosition;
						break;
					case "SmallInstrumentMount2":
						SmallInstrumentMount2 = rectTransform.anchoredPosition;
						break;
					case "SmallInstrumentMount3":
						SmallInstrumentMount3 = rectTransform.anchoredPosition;
						break;
					case "SmallInstrumentMount4":
						SmallInstrumentMount4 = rectTransform.anchoredPosition;
						break;
					case "SmallInstrumentMount5":
						SmallInstrumentMount5 = rectTransform.anchoredPosition;
						break;
					default:
						break;
					}
				}
			}
			// This check runs after the mounts are read, so their positions are recorded even when
			// Init fails.
			if (fusebox == null || motor == null || ignition == null) {
				inited = false;
				return;
			}
		}

		void Update () {
			if (!inited) return;
			// Whenever the motor is not idle the instruments need both the dash fuse and the
			// ignition for power.
			if (motor.state != MotorState.Idle) {
				current = fusebox.DashFuse && car.Ignition;
				return;
			}
			current = ignition.IsLimitRPM ? true : fusebox.DashFuse && car.Ignition;
		}

		public Vector2 GetMount2dPos (string name) {
			switch (name) {
			case "LargeInstrumentMount1":
				return LargeInstrumentMount1 + origin2d;
			case "LargeInstrumentMount2":
				return LargeInstrumentMount2 + origin2d;
			case "SmallInstrumentMount1":
				return SmallInstrumentMount1 + origin2d;
			case "SmallInstrumentMount2":
				return SmallInstrumentMount2 + origin2d;
			case "SmallInstrumentMount3":
				return SmallInstrumentMount3 + origin2d;
			case "SmallInstrumentMount4":
				return SmallInstrumentMount4 + origin2d;
			case "SmallInstrumentMount5":
				return SmallInstrumentMount5 + origin2d;
			default:
				break;
			}
			// An unknown name gives (0,0) without origin2d, while a known but unrecorded mount
			// gives origin2d itself.
			return Vector2.zero;
		}

		void SetVisibility () {
			if (car == null) return;
			// None and Mesh remove the HUD; Canvas and All rebuild it from scratch.
			switch (dashMode) {
			case Mode.None:
				if (hud != null) Destroy (hud, 0f);
				break;
			case Mode.Canvas:
				if (gfx2d != null) ShowDashboardHUD ();
				break;
			case Mode.Mesh:
				if (hud != null) Destroy (hud, 0f);
				break;
			case Mode.All:
				if (gfx2d != null) ShowDashboardHUD ();
				break;
			}
		}

		/// <summary>
		/// Show Dashboard2D
		/// </summary>
		void ShowDashboardHUD () {
			// Any previous HUD is destroyed first, so each dashboard keeps only one; the new HUD
			// is named after the car.
			if (hud != null) Destroy (hud, 0f);
			hud = (GameObject)Instantiate ((GameObject)Resources.Load (uiPrefabs + "Dashboard"));
			if (hud == null) {
				return;
			}
			hud.name = "Dashboard" + car.name;
			if (gfx2d != null) {
				// The copy is parented under the HUD with unit scale, origin2d position and
				// gfx2d's rotation, and then the car is told that dashboard visibility changed.
				GameObject g = (GameObject)Instantiate (gfx2d.gameObject,
					                        Vector3.zero, Quaternion.identity);
				if (g != null) {
					g.transform.SetParent (hud.transform);
					g.GetComponent<RectTransform> ().localScale = Vector3.one;
					// add setting: origin anchor position
					g.GetComponent<RectTransform> ().anchoredPosition = origin2d;
					g.GetComponent<RectTransform> ().localRotation = gfx2d.localRotation;
					g.SetActive (true);
					car.Event (UpdateCommand.DashboardVisibilityChanged, 0f, 0f, VComponent.All, SubSystem.None);
				}
			}
		}

		public override void SetProp (VProp newProp) {
			// Any exception from the base property load is caught and ignored, so the call returns
			// normally.
			try {
				base.SetProp (newProp);
			} catch (System.Exception) {
				// nothing
			}
		}

		public override VProp GetProp () {
			VProp prop = base.GetProp ();
			return prop;
		}
	}

}
