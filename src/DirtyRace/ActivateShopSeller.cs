/*
 * Makes the shop seller clickable. Hovering outlines the avatar's character model and its direct
 * children while no ShopUI is open. A click released within 5 pixels of the press opens the
 * shopseller dialog under the avatar's name. Both hover and press depend on GM's IsValidClick.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.EventSystems;

namespace JALVIVIK.DirtyRace
{
	public class ActivateShopSeller : MonoBehaviour
	{
		private bool talk;
		public string layerName = "Outline";
		private int outlineLayer;
		private int defaultLayer;
		private Vector2 clickPosition = Vector2.zero;
		[SerializeField]
		private JALVIVIK.Avatar.CPAvatar avatar;
		private GameObject model;

		public JALVIVIK.Avatar.CPAvatar Avatar {
			set {
				avatar = value;
				// If the avatar or its character is missing, model becomes null and defaultLayer
				// keeps its last value, so SelectModel does nothing.
				if ((avatar != null) && (avatar.character != null)) {
					model = avatar.character;
					if (model != null) {
						defaultLayer = model.layer;
					}
				} else {
					model = null;
				}
			}
		}

		void Awake()
		{
			this.Avatar = avatar; // To initialize defaultLayer, if possible
			outlineLayer = LayerMask.NameToLayer(layerName);
		}
		
		void SelectModel(bool isActive)
		{
			int layer = isActive ? outlineLayer : defaultLayer;

			if (model != null) {
				model.layer = layer;
				foreach (Transform child in model.transform) {
					child.gameObject.layer = layer;
				}
			}
		}
		// Use this for initialization
		void Start ()
		{
			talk = false;
		}
		
		void OnMouseEnter()
		{		
			if (GM.Instance.IsValidClick && (GM.Instance.GetUI("ShopUI") == null)) {
				SelectModel(true);
			}
		}

		void OnMouseExit()
		{
			talk=false;
			SelectModel(false);
		}

		void OnMouseDown()
		{
			if (GM.Instance.IsValidClick) {
				talk = true;
			}
			clickPosition = Input.mousePosition;
		}
		
		private void OnMouseUp()
		{
			if(talk && Vector3.Distance(Input.mousePosition, clickPosition) < 5.0f)
			{
				SelectModel(false);

				talk=false;

				// The speaker is the avatar's object name, so an avatar must be set by the time of
				// the click.
				GM.Instance.Dialog(avatar.name, "shopseller");

				// sfx
				AudioManager.Instance.PlaySound("sfx.ui.onClick");
			}
		}
	}
}
