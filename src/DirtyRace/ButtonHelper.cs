/*
 * Gives a Unity Button extra behaviour. A click plays the UI click sound, raises the configured GM
 * event when eventName is non-empty, and can destroy the root canvas holding the button. With
 * processUIEvent set, it also listens to GM UI events whose data names this GameObject, to enable,
 * disable, show, hide or flash the button. Flashing runs FlashButton through InvokeRepeating to
 * pulse the alpha and scale of the collected icon images. StopFlash, EnableButton and
 * DisableButton restore the colours and scales saved when the images were collected.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace {
	[RequireComponent(typeof(Button)), DisallowMultipleComponent]
	public class ButtonHelper : MonoBehaviour {
		public GameEventType eventType = GameEventType.UI;
		public string eventName = string.Empty;
		public string data = string.Empty;
		public bool closeOnClick;
		public bool processUIEvent;

		/// <summary>
		/// Each entry saves an image's colour and scale as they were when collected, so the flash
		/// and disable effects can be undone.
		/// </summary>
		private List<ButtonImage> images = new List<ButtonImage>();
		private Button button;
		private UnityEngine.Events.UnityAction action;
		private float alphaInc = 0f;
		/// <summary>
		/// Seconds between FlashButton calls: 0.05 gives 20 updates per second.
		/// </summary>
		private float flashFreq = 0.05f;
		private bool flashing = false;

		/// <summary>
		/// A struct snapshot; the image is a shared reference, while color and scale keep the
		/// original values for restoring.
		/// </summary>
		struct ButtonImage
	    {
	        public Image image;
			public Color color;
			public Vector2 scale;

	        public ButtonImage(Image image)
	        {
	            this.image = image;
	            this.color = image.color;
				this.scale = image.rectTransform.localScale;
	        }
	    }

		//---------------------------------------------------------------------
		private void OnClickListener() {
			StopFlash();

			AudioManager.Instance.PlaySound("sfx.ui.onClick");

			if (!string.IsNullOrEmpty(eventName)) {
				GM.Instance.Event(eventType, eventName, data);
			}

			if (closeOnClick) {
				Close();
			}
		}

		//---------------------------------------------------------------------
		void Close() {

			// Only a root canvas, with no parent transform, is destroyed; a button under a nested
			// canvas leaves it in place.
			var canvas = GetComponentInParent<Canvas>();
			if ((canvas != null) && (canvas.transform.parent == null)) {
				Destroy(canvas.gameObject);
			}
		}

		//---------------------------------------------------------------------
		private void OnDestroy() {
			// Removes the single listener that OnEnable added.
			if ((button != null) && (action != null)) {
				button.onClick.RemoveListener(action);
			}
		}

		//---------------------------------------------------------------------
		private void OnEnable() {

			if (processUIEvent) {
				GM.OnUIEvent += ProcessUIEvent;
			}

			// The button is null only on the first enable, so the click listener is added once and
			// images are gathered once; later enables skip this block.
			if (button == null) {
				images.Clear();

				button = GetComponent<Button>();
				action = () => { OnClickListener(); };
				button.onClick.AddListener(action);

				var imgs = GetComponentsInChildren<Image>();
				// With several images, only those whose names start with "icon" (ignoring case)
				// are animated, and a single image is taken whatever its name. With no images, the
				// list stays empty.
				if (imgs.Length > 1) {
					foreach (Image i in imgs) {
						if (i.name.StartsWith("icon", true, new CultureInfo("en-US"))) {
							images.Add(new ButtonImage(i));
						}
					}
				} else if (imgs.Length == 1) {
					images.Add(new ButtonImage(imgs[0]));
				}
			}

			alphaInc = 1f;
			flashing = false;

		}

		//---------------------------------------------------------------------
		private void OnDisable() {
			if (processUIEvent) {
				GM.OnUIEvent -= ProcessUIEvent;
			}
			// Stops a FlashButton repeat that is still running.
			CancelInvoke();
		}

		public virtual void ProcessUIEvent(string eventName, string data) {
			// Ignores events that arrive before the first enable has found the button, event names
			// without the "button_" prefix, and data other than this object's name. For example,
			// ("button_flash", "Play") only reaches a button GameObject named Play.
			if (button == null || !eventName.StartsWith("button_") || data != gameObject.name)
				return;

			switch (eventName) {
				case "button_enable":
					StopFlash();
					EnableButton();
					break;
				case "button_disable":
					StopFlash();
					DisableButton();
					break;
				case "button_show":
					StopFlash();
					button.enabled = true;
					break;
				case "button_hide":
					StopFlash();
					button.enabled = false;
					break;
				case "button_flash":
					// The guard keeps a second InvokeRepeating from stacking on one that is
					// already running.
					if (!flashing) {
						flashing = true;
						EnableButton();
						alphaInc = 1f;
						InvokeRepeating("FlashButton", 0f, flashFreq);
					}
					break;
				case "button_no_flash":
					StopFlash();
					break;

			}
		}

		void FlashButton() {
			// The pulse advances only while GM reports the game running; otherwise the images keep
			// their current look.
			if (GM.Instance.IsRunning && images != null && images.Count > 0) {
				float alphaMin = 0.4f;
				float scaleMax = 1.2f;

				// The first image's alpha sets the phase for every image.
				Color c1 = images[0].image.color;
				float newAlpha = c1.a;

				flashing = true;

				// Trace: from alpha 1 the step is -0.05, so it takes about 12 ticks to reach 0.4,
				// where the step turns to +0.08 and climbs back in about 8 ticks, with the clamp
				// holding it within [0.4, 1].
				if (newAlpha >= 1f) {
					alphaInc = -0.05f;
				} else if (newAlpha <= alphaMin) {
					alphaInc = 0.08f;
				}

				newAlpha += alphaInc;
				newAlpha = Mathf.Clamp(newAlpha, alphaMin , 1f);

				// Maps alpha onto scale: Lerp(0.7, 1.2, 0.4) = 0.9 and Lerp(0.7, 1.2, 1) = 1.2,
				// applied to each image's saved scale.
				float newScale = Mathf.Lerp(0.7f, scaleMax, newAlpha);

				foreach (var imagen in images) {
					imagen.image.color = new Color(imagen.image.color.r, imagen.image.color.g, imagen.image.color.b, newAlpha);
					imagen.image.rectTransform.localScale = new Vector2(imagen.scale.x * newScale, imagen.scale.y * newScale);
				}
			}
		}


		/// <summary>
		/// Does nothing unless a flash is running; otherwise it cancels the repeat and puts back
		/// the saved colour and scale.
		/// </summary>
		private void StopFlash() {
			if (flashing) {
				CancelInvoke();
				foreach (var imagen in images) {
					imagen.image.enabled = true;
					imagen.image.color = imagen.color;
					imagen.image.rectTransform.localScale = imagen.scale;
				}
				flashing = false;
			}
		}


		private void EnableButton() {
			button.interactable = true;
			foreach (var imagen in images) {
				imagen.image.enabled = true;
				imagen.image.color = imagen.color;
				imagen.image.rectTransform.localScale = imagen.scale;
			}
		}

		private void DisableButton() {
			button.interactable = false;

			foreach (var imagen in images) {
				imagen.image.enabled = true;
				float disableAlphaColor = 0.2f;
				// Keeps the saved RGB but uses 20% of the saved alpha; for example, an alpha of 1
				// becomes 0.2.
				imagen.image.color = new Color(imagen.color.r, imagen.color.g, imagen.color.b, imagen.color.a * disableAlphaColor);
				imagen.image.rectTransform.localScale = imagen.scale;
			}
		}
	}
}
