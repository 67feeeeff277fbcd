/*
 * Outlines the petrol can and its direct children on hover by switching them to a named layer. A
 * click released within 5 pixels of the press gives one of three replies, chosen from the player's
 * job and the fuel of the active parking house.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.EventSystems;

namespace JALVIVIK.DirtyRace
{
	public class ActivatePetrolCan : MonoBehaviour
	{
		public string layerName = "Outline";
		private int outlineLayer;
		private int defaultLayer;
		private bool talk;
		private Vector2 clickPosition = Vector2.zero;
		
		void Awake()
		{
			// The starting layer is captured before any hover so SelectModel(false) can restore
			// it.
			defaultLayer = gameObject.layer;
			outlineLayer = LayerMask.NameToLayer(layerName);
		}
		
		// Use this for initialization
		void Start ()
		{
			talk = false;
		}
		
		void SelectModel(bool isActive)
		{
			int layer = isActive ? outlineLayer : defaultLayer;
			
			gameObject.layer = layer;
			foreach (Transform child in transform)
			{
				child.gameObject.layer = layer;					
			}
		}
		void OnMouseEnter()
		{		
			if(!EventSystem.current.IsPointerOverGameObject())
			{
				SelectModel (true);
			}
		}
		
		
		void OnMouseExit()
		{
			
			talk=false;
			SelectModel (false);
			
		}
		
		void OnMouseDown() {
			if(!EventSystem.current.IsPointerOverGameObject())
			{
				talk = true;
			}
			clickPosition = Input.mousePosition;
		}
		
		private void OnMouseUp()
		{
			if(talk && Vector3.Distance(Input.mousePosition, clickPosition) < 5.0f)
			{
				
				SelectModel (false);
				
				talk=false;


				// The checks run in order: a current job wins, then fuel below 1 gives the
				// empty-can dialog, otherwise the fuel limit is shown as a message parameter; for
				// example fuel 0.5 with no job gives the empty dialog.
				if( GM.Instance.Player.job!=null)
				{
					GM.Instance.Dialog("Charlie", "charlie_concentrate_on_job");
				}
				else if(ParkingManager.Instance.GetFuel(ParkingManager.Instance.activeParkingHouse)<1f)
				{
					GM.Instance.Dialog("Charlie", "charlie_petrol_can_empty");
				}
				else
				{
					GM.Instance.MessageWithParam("message.no_fuel_needed", ParkingManager.Instance.GetFuelLimit(ParkingManager.Instance.activeParkingHouse));     

				}
				// sfx	
				AudioManager.Instance.PlaySound("sfx.ui.onClick");	
					
			}
		}
	}
}
