/*
 * Lets the user click an oil barrel. Hovering outlines it by moving it and its direct children to
 * a named layer. A click released within 5 pixels of the press opens a dialog about the barrel's
 * oil type, unless the player has a job.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.EventSystems;
using System;

namespace JALVIVIK.DirtyRace
{
	public class ActivateOilBarrel : MonoBehaviour
	{
		public enum OilTypes
		{
			Normal = 0,
			Sport = 1,
			Racing = 2

		}
		
		public OilTypes oiltype;
		public string layerName = "Outline";
		private int outlineLayer;
		private int defaultLayer;
		private bool talk;
		private Vector2 clickPosition = Vector2.zero;

		void Awake()
		{
			defaultLayer = gameObject.layer;
			// NameToLayer returns -1 when no layer has this name.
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
			// Only direct children are switched; deeper descendants keep their layer.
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

				if(GM.Instance.Player.job!=null)
				{
					GM.Instance.Dialog("Charlie", "charlie_concentrate_on_job");
				}
				else
				{
					// The key is built from the enum name in lower case, so Sport gives
					// charlie_oil_info_sport.
					GM.Instance.Dialog("Charlie", "charlie_oil_info_"+oiltype.ToString().ToLower());
				}
				// sfx
				AudioManager.Instance.PlaySound("sfx.ui.onClick");		
			}
		}
	}
}
