/*
 * Process-wide singleton that controls which camera is active. A camera set is a scene object
 * whose children are cameras. Init switches to a set from the Cams component, activates its first
 * child and binds a car. SetCamera swaps the active child and reapplies render settings, and
 * NextCamera cycles through children marked iteratable. ToggleSpecialMode swaps to a mode-named
 * set and later restores the saved mode, set, car and camera name. SetCamera raises a delayed
 * "Camera/UpdateProperties" UI event that comes back through ProcessUIEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;

using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public sealed class CameraManager
	{
		/// <summary>
		/// Created eagerly; its constructor runs once and subscribes to GM.OnUIEvent.
		/// </summary>
		private static readonly CameraManager instance = new CameraManager();

		public enum CMMode {Normal, Drive, Free, TV, Walk};

		private CMMode cmmode = CMMode.Normal;
		public CMMode Cmmode
		{
			get {return cmmode;}
			set
			{
				if(value != cmmode)
				{
					cmmode = value;

					if (cmmode != CMMode.Drive || cmmode != CMMode.Free) 
					{
						Car = null;
					}
				}
			}
		}

	    private string activeCameraSet = string.Empty;
		public string CameraSet { get { return activeCameraSet; } }
		private GameObject cameras;

		private Cams sceneCameraSets;
		public Cams SceneCameraSets { get { return sceneCameraSets; } set { sceneCameraSets = value; } }

		private Camera activeCamera;
		public Camera ActiveCamera {get {return activeCamera;}}

		public float headAngle = 0f;

		/// <summary>
		/// -1 means unset and is replaced by max(500 + q²·60, 1040) from the quality level: q 3
		/// gives 1040, q 5 gives 2000. The setter stores the value in the profile and updates the
		/// far plane only when the value changes.
		/// </summary>
		public float drawDistance
        {
            get
            {
                if(Profile.VisualQualitySettings.drawDistance == -1)
                {
                    int qLevel = QualitySettings.GetQualityLevel();
                    Profile.VisualQualitySettings.drawDistance = Mathf.Max(500 + (qLevel * qLevel * 60), 1040);
                }

                return Profile.VisualQualitySettings.drawDistance;
            }
            set
            {
				if(Profile.VisualQualitySettings.drawDistance != value)
                {
                    Profile.VisualQualitySettings.drawDistance = value;
                    SetFarClipPlane();
                }
            }
        }

		private CarLogic car;
		/// <summary>
		/// Null clears both car and body. A new car is accepted only if its "Body"/"Root" part
		/// exists and has cameraMounts; otherwise the previous car stays. On acceptance, the active
		/// camera's control gets the target and body, and the set root's control gets the target
		/// only.
		/// </summary>
		public CarLogic Car
		{
			get{ return car;}
            set
			{
				if (value == null) 
				{
					car = null;
					body = null;
				} 
				else if (car != value) 
				{
					Body newBody = (Body)value.Get ("Body", "Root");
					if (newBody == null) 
					{
						return;
					}
					
					if (newBody.cameraMounts == null) 
					{
						return;
					}
					
					body = newBody;
					car = value;
					if(activeCamera != null)
					{
						ACameraControl cc = activeCamera.gameObject.GetComponent<ACameraControl>();
						if(cc != null){cc.Target = car.transform; cc.body = body;}
					}

					if(cameras != null)
					{
						ACameraControl cc = cameras.gameObject.GetComponent<ACameraControl>();
						if(cc != null){cc.Target = car.transform;}
					}
				}
			}
		}

		/// <summary>
		/// Position of the active camera among the set's children; NextCamera scans from here.
		/// </summary>
		private int index;
		
		/// <summary>
		/// State saved on entering a special mode and restored when leaving it.
		/// </summary>
		CMMode oldmode;
		private GameObject oldset;
		private CarLogic oldcar = null;
		private string oldcameraname = null;
		private bool specialMode;
        private Body body;
		
		private CameraManager()
		{         
			index = 0;
			car = null;
			activeCamera = null;
			activeCameraSet = string.Empty;
			specialMode = false;
		    GM.OnUIEvent += ProcessUIEvent; 			
        }

		~CameraManager()
		{
			GM.OnUIEvent -= ProcessUIEvent; 
		}
        
		public static CameraManager Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Drive mode needs a car, either passed in or already held. Returns true only when the
		/// named set exists and has children; the UI is re-enabled and special mode cleared even
		/// when it returns false.
		/// </summary>
		public bool Init(string newSet, CMMode mode, CarLogic newcar = null)
		{
			if (mode == CMMode.Drive) 
			{
				if(newcar == null && Car == null)
				{
					return false;
				} 
				else if(newcar == null)
				{
					newcar = Car;
				}					
			}

			ToggleUI(true);

			specialMode = false;

            if (newSet.Length > 0 && sceneCameraSets != null)
			{
				// Disables the outgoing set's cameras and its control before switching.
				if(cameras != null && cameras.transform.childCount != 0)
				{
					foreach(Transform child in cameras.transform)
					{
						child.gameObject.SetActive(false);
					}					
					ACameraControl cc = cameras.gameObject.GetComponent<ACameraControl>();
					if(cc != null){cc.enabled = false;}
				}
				
				GameObject go = sceneCameraSets.GetCameraSet(newSet);

				if(go != null && go.transform.childCount != 0)
				{
					cameras = go;
					// All cameras start inactive; SetCamera then activates the first child with
					// init true, so it does not try to deactivate the previous camera again.
					foreach(Transform child in cameras.transform)
					{
						child.gameObject.SetActive(false);
					}

                    // The mode is set before SetCamera so the Drive-specific setup (dashboard, car
                    // mounts) runs for the new camera.
                    Cmmode = mode;
					SetCamera(cameras.transform.GetChild(0).name, true);
					index = 0;
                    
					if(newcar != null)
                    {
						// Called after SetCamera so the mount wiring reaches the newly active
						// camera.
						ChangeCar(newcar);
                    }

					activeCameraSet = newSet;

					ACameraControl cc = cameras.gameObject.GetComponent<ACameraControl>();
                    if (cc != null && newcar != null)
                    {
                        cc.enabled = true;
                        cc.Target = newcar.transform;
                    }

                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Runs when the event raised by SetCamera arrives 0.01 s later: it applies quality-based
		/// occlusion and turns motion blur back on after SetCamera disabled it.
		/// </summary>
		private void ProcessUIEvent(string eventName, string data)
		{
			if(eventName == "Camera" && data == "UpdateProperties")
			{
				UpdateCameraProperties();

				var cmpp = activeCamera.gameObject.GetComponent<PostProcessingBehaviour>();
				cmpp.profile.motionBlur.enabled = true;
			}
		}

		/// <summary>
		/// In Drive mode this also rewires the active camera to the new car's mounts.
		/// </summary>
		public void ChangeCar(CarLogic newCar)
		{
			Car = newCar;
			if(cmmode == CMMode.Drive)
			{				
				SetCarCameraTransform();
			}
		}

		public bool SetAudio(Camera cam, bool flag)
		{
			var al = cam.GetComponent<AudioListener>();
			if(al != null)
			{
				al.enabled = flag;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Looks a child up by name, counting the children before it to get its index; an empty
		/// name picks the first child. init skips deactivating the current camera.
		/// </summary>
		public void SetCamera(string name = "", bool init = false)
		{
			if(cameras == null)
			{
				return;
			}

			if(cmmode == CMMode.Drive && car != null)
			{
				// The dashboard canvas is hidden only for cockpit cameras on cars that have an
				// interior.
				if(name.Contains("Cockpit") && car.hasInterior)
				{
					car.DashCanvas = false;
				}
				else
				{
					car.DashCanvas = true;
				}
			}
			
			if(activeCamera != null && !init)
			{
			    activeCamera.gameObject.SetActive(false);
			}

			Camera target = null;
			int newindex = 0;
			if(name.Length > 0)
			{
				foreach(Transform child in cameras.transform)
				{
					if(child.gameObject.name == name)
					{
						target = child.gameObject.GetComponent<Camera>();
						break;
					}

					newindex++;
				}
			}
			else
			{
				if(cameras.transform.GetChild(0) != null)
				target = cameras.transform.GetChild(0).gameObject.GetComponent<Camera>();
			}
			
			if(target != null)
			{
				specialMode = false;
				activeCamera = target;

				if(cmmode == CMMode.Drive)
				{					
				    SetCarCameraTransform();
				}

                activeCamera.gameObject.SetActive(true);
				index = newindex;
                
                // set params
                activeCamera.allowHDR = true;
                activeCamera.allowMSAA = false;
                activeCamera.renderingPath = RenderingPath.DeferredShading;                
                SetFarClipPlane();
				DisableAmbientOcclusion();
                UpdatePostProcessingStack();
                var controller = activeCamera.gameObject.GetComponent<PostProcessingBehaviour>();
				controller.profile.motionBlur.enabled = false;

				// Queues the UpdateProperties event through GM with a 0.01 s delay; ProcessUIEvent
				// handles it.
				GM.Instance.Event(GameEventType.UI, "Camera", "UpdateProperties", 0.01f);

				// Only explicit (non-init) picks in the "Set_Race" set are stored as the profile's
				// drive camera.
				if(cameras.name == "Set_Race" && !init)
				{
					Profile.driveCamera = name;
				}
			}
		}

        private void SetFarClipPlane()
        {
            // Cameras in the "Set_Garage" set keep their own far clip plane.
            if (cameras != null && cameras.name != null && cameras.name.Trim() != "Set_Garage")
            {
                activeCamera.farClipPlane = drawDistance;
            }
        }
		
		public void UpdatePostProcessingStack()
		{
			if(activeCamera == null)
			{
				return;
			}

			// setup post-processing stack
            var controller = activeCamera.gameObject.GetComponent<PostProcessingBehaviour>();
            if (controller == null)
            {
                controller = activeCamera.gameObject.AddComponent<PostProcessingBehaviour>();
                var profile = Resources.Load<PostProcessingProfile>("Prefabs/Post-Processing Profile");
                controller.profile = profile;
            }

            // Antialiasing is on for any profile level above 0.
            controller.profile.antialiasing.enabled = Profile.VisualQualitySettings.currentAntialiasLevel > 0;
		}

		private void DisableAmbientOcclusion()
		{
			if(activeCamera == null)
			{
				return;
			}

			var ao = activeCamera.GetComponent<AmplifyOcclusionEffect>();
			if(ao != null)
			{
				ao.enabled = false;
			}
		}

		private void UpdateCameraProperties()
        { 
                if(activeCamera == null)
			    {return;}

                int qLevel = QualitySettings.GetQualityLevel();
				AmplifyOcclusionEffect ao = activeCamera.GetComponent<AmplifyOcclusionEffect>();
				if(ao != null)
				{
					// FASTEST and FAST disable occlusion, SIMPLE uses low samples, GOOD and
					// BEAUTIFUL medium, FANTASTIC high; any other level leaves the effect
					// unchanged.
					switch((QualityType) qLevel)
                            {
					case QualityType.FASTEST:
					case QualityType.FAST:
                            		ao.enabled = false;
                            		break;
					case QualityType.SIMPLE:
						ao.enabled = true;
						ao.SampleCount = AmplifyOcclusionBase.SampleCountLevel.Low;
                                		break;
					case QualityType.GOOD:
					case QualityType.BEAUTIFUL:
                                		ao.enabled = true;
						ao.SampleCount = AmplifyOcclusionBase.SampleCountLevel.Medium;
                                		break;
					case QualityType.FANTASTIC:
						ao.enabled = true;
						ao.SampleCount = AmplifyOcclusionBase.SampleCountLevel.High;
						break;
					}
				}
        }

		public void NextCamButtonPressed()
		{
			if(cmmode == CMMode.Drive)
			{
				NextCamera(true);
			}
		}

		/// <summary>
		/// Scans forward from index+1, then wraps from 0 to index-1, taking the first child whose
		/// control is iteratable; the current camera is never reselected. Example: 4 children,
		/// index 2, only child 0 iteratable: child 3 is checked, then the wrap picks 0. In Drive
		/// mode without force, the forward loop returns on its first pass, so only a camera at the
		/// last index reaches the wrap.
		/// </summary>
		public void NextCamera(bool force)
        {
            if (activeCamera == null)
            {
                return;
            }

            Camera cam = null;
            if (cameras != null)
            {
                for (int i = index + 1; i < cameras.transform.childCount; ++i)
                {
                    if (cmmode == CMMode.Drive && !force)
                    {
                        return;
                    }

                    Transform child = cameras.transform.GetChild(i);
                    if(IsIterable(child))
                    {                       
                        cam = child.gameObject.GetComponent<Camera>();
                        index = i;
                        break;
                    }
                }

                if (cam == null)
                {
                    for (int i = 0; i < index; ++i)
                    {
                        Transform child = cameras.transform.GetChild(i);
                        if (IsIterable(child))
                        {
                            cam = child.gameObject.GetComponent<Camera>();
                            index = i;
                            break;
                        }
                    }
                }

                if (cam != null && cameras != null)
                {
                    // SetCamera recomputes index from the name.
                    SetCamera(cameras.transform.GetChild(index).gameObject.name);
                }
            }
		}

        /// <summary>
        /// A child counts only if it has an ACameraControl with iteratable set.
        /// </summary>
        private bool IsIterable(Transform tr)
        {
            if(tr != null)
            {
                var cc = tr.gameObject.GetComponent<ACameraControl>();
                if(cc != null && cc.iteratable)
                {
                    return true;
                }
            }            
                        
            return false;
        }
		
		/// <summary>
		/// Pairs the active camera with the body's mount group of the same name. car is assigned
		/// before CameraMounts because the mount setter reads the car's position.
		/// </summary>
		public void SetCarCameraTransform()
		{
            if (activeCamera == null || body == null) { return; }            


            foreach(Transform child in body.cameraMounts)
			{
				// if the camera mounts (body part that contains all the mount transforms) 
				// is the same we're trying to set and the activecam is the camera that 
				// needs to be set, set it...
				if(child.gameObject.name == activeCamera.gameObject.name)
				{                                       
					CameraControlCar ccc = activeCamera.GetComponent<CameraControlCar>();
					if(ccc != null)
					{                        
						ccc.car = car;
						ccc.CameraMounts = child;
						ccc.body = body;
					}
				}
			}
		}

		/// <summary>
		/// Only in Drive mode with a car, and only if the active camera has a CameraControlCar.
		/// </summary>
		public void SetCameraDirection(string direction)
		{
			if(cmmode == CMMode.Drive && car != null)
			{
				CameraControlCar cc = activeCamera.gameObject.GetComponent<CameraControlCar>();
				if(cc != null)
				{
					cc.SetDirection(direction);
				}
			}
		}

		public void SetTransform(Vector3 pos, Quaternion rot, Transform target = null)
		{
			if(activeCamera != null)
			{
				activeCamera.gameObject.transform.position = pos;
				activeCamera.gameObject.transform.rotation = rot;

				if(target != null)
				{
					activeCamera.gameObject.transform.LookAt(target);
				}
			}
		}

		public void SetNearClipping(float nearClipping)
		{
			if(activeCamera != null)
			{
				activeCamera.nearClipPlane = nearClipping;
			}
		}

		/// <summary>
		/// Acts as a toggle. While a special mode is on, only a call with that same mode exits it.
		/// Entering needs a "Set_"+mode set; it saves the mode, set, car and camera name and
		/// activates the first camera. In Free mode it also aims at the saved or player car and
		/// pauses the game. Entering hides the UI; exiting restores the saved state and UI,
		/// resuming the game for Free.
		/// </summary>
		public void ToggleSpecialMode(CMMode mode)
		{
			if(specialMode && mode != Cmmode)
			{
				return;
			}

			if(specialMode)
			{
				Cmmode = oldmode;
				oldmode = CMMode.Free;

				if(oldcar != null)
				{
					Car = oldcar;
					oldcar = null;
				}

				if(cameras != null)
				{					
					cameras = oldset;
					oldset = null;
				}

				if(oldcameraname.Length > 0)
				{
					SetCamera(oldcameraname);
					oldcameraname = string.Empty;
				}

                ToggleUI(true);

                if (mode == CMMode.Free)
                {
                    GM.Instance.Play();
                }

				specialMode = false;
			}
			else
			{
                GameObject go = sceneCameraSets.GetCameraSet(mode.ToString());
				if(go != null)
				{
					oldmode = cmmode;
					oldset = cameras;
					oldcar = car;

					oldcameraname = activeCamera != null ? activeCamera.name : string.Empty;

					Cmmode = mode;
				    cameras = go;

				    SetCamera();

					Transform tr = null;

					if(oldcar != null)
					{
						tr = oldcar.transform;
					}
					else if(GM.Instance.Player != null && GM.Instance.Player.car != null)
					{
						tr = GM.Instance.Player.car.transform;
					}

					ACameraControl cc = activeCamera.gameObject.GetComponent<ACameraControl>();
					if(cc != null)
					{
						if(mode == CMMode.Free)
						{
							cc.Target = tr;
						}
					}

					if(mode == CMMode.Free)
					{
						GM.Instance.Pause();
					}

					ToggleUI(false);

					specialMode = true;
				}
			}
		}

		/// <summary>
		/// Canvases hidden by ToggleUI(false); only those that were enabled are kept, so restoring
		/// re-enables just them.
		/// </summary>
		private List<Canvas> canvases;

		private void ToggleUI(bool flag)
		{
			if(flag)
			{
				if(canvases != null)
				{
					foreach(Canvas canvas in canvases)
					{
						if(canvas != null)
						{
							canvas.enabled = true;
						}
					}
				}
			}
			else
			{
				canvases = new List<Canvas>(MonoBehaviour.FindObjectsOfType(typeof(Canvas)) as Canvas[]);
				// Iterates backwards so RemoveAt does not shift unvisited entries.
				for(int i = (canvases.Count - 1); i >= 0; --i)
				{
					if(canvases[i].enabled)
					{
						canvases[i].enabled = false;
					}
					else
					{
						canvases.RemoveAt(i);
					}
				}
			}
		}
	}
}
