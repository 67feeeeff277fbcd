/*
 * Makes a character clickable. It keeps this object on the avatar's character model and turns its
 * capsule collider off outside the normal mechanic mode. A click raises a UI event when the press
 * avoids UI and the release lands within 5 pixels of the press.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.EventSystems;

namespace JALVIVIK.DirtyRace
{
	public class ActivateAvatar : MonoBehaviour
	{
		private bool talk;
		private CapsuleCollider capsuleCollider;
		private Vector2 clickPosition = Vector2.zero;

		private JALVIVIK.Avatar.CPAvatar avatar;
		private GameObject model;
		
		void Awake()
		{
			avatar = gameObject.GetComponent<JALVIVIK.Avatar.CPAvatar>();
			if (avatar!= null)
			{
				// Without an avatar, model stays null and Update leaves the transform where it is.
				model = avatar.character;
			}else{
				model = null;
			}
			
			capsuleCollider = GetComponent<CapsuleCollider>();
			
		}
		
		void OnEnable()
		{
			// Subscribing here and unsubscribing in OnDisable means GM only calls ProcessUIEvent
			// while the component is enabled.
			GM.OnUIEvent += ProcessUIEvent;
			capsuleCollider = GetComponent<CapsuleCollider>();
		}
		
		void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;
		}
		
		
		public void ProcessUIEvent(string eventName, string data)
		{	
			switch (eventName)
			{
			case "NewMechanicMode":
				// Only the data value Normal re-enables the collider; any other mode disables it,
				// so mouse events stop reaching this object.
				if(data == "Normal")
				{
					if(capsuleCollider!=null)
					{
						capsuleCollider.enabled = true;
					}
				}
				else
				{
					if(capsuleCollider!=null)
					{
						capsuleCollider.enabled = false;
					}
				}
				break;
			}
		}
		
		// Use this for initialization
		void Start ()
		{
			talk = false;
		}
		
		// Update is called once per frame
		void Update () {
			// Follow the character
			if (model !=null)
			{
				transform.position=model.transform.position;
				transform.rotation=model.transform.rotation;
			}
		}
		
		void OnMouseExit()
		{
			talk=false;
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
			// The press position is stored as a Vector2, so only x and y are compared; a drag of 5
			// pixels or more is not a click.
			if(talk && Vector3.Distance(Input.mousePosition, clickPosition) < 5.0f)
			{
				talk=false;

                GM.Instance.Event(GameEventType.UI, "charlie", string.Empty);
				// sfx
				AudioManager.Instance.PlaySound("sfx.ui.onClick");
			}
		}
	}
}
