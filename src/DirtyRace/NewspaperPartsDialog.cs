/*
 * Shows a newspaper parts ad as pageable datasheets, one per part, each paired with an optional 2D
 * or 3D preview. SetAd builds temporary parts from the ad's blueprints and item IDs, then clones
 * the datasheet template for each and reparents the part's preview into the mounts. It then opens
 * page 0 and destroys the parts. The datasheets children and the previews list stay index-aligned
 * through null placeholders, so ActivePage can toggle both by one index, while UpdateButtons keeps
 * favorites, arrows and the page counter in sync.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class NewspaperPartsDialog : MonoBehaviour
    {
        public Text speaker;
        public Text text;
        public Image favoriteOn;
		public Button prevButton;
		public Button nextButton;
		public Text pages;
		public Image favoriteOff;
		public RectTransform datasheets;
		public RectTransform template;
		public Transform previews3dMount;
		public GameObject previews2dMount;
		public RawImage render3d; 

        private Ad ad;
		/// <summary>
		/// Index into both the datasheets children and previews, assigned only inside the
		/// ActivePage setter.
		/// </summary>
		private int activePage;
		/// <summary>
		/// Grows in step with the datasheets; a null entry marks a page without a preview.
		/// </summary>
		private List<GameObject> previews = new List<GameObject>();

		private int ActivePage
		{
			get
			{
				return activePage;
			}

			// Hides the old page's datasheet and preview, clamps the new index, shows the new ones
			// and refreshes the buttons. Below 0 becomes 0, and exactly childCount becomes the
			// last page. For example, with 3 sheets on index 2, Next sets 3, which is clamped back
			// to 2.
			set
			{
				// deactivate current datasheet
				if (datasheets != null && datasheets.transform.childCount > activePage)
					datasheets.transform.GetChild(activePage).gameObject.SetActive(false);

				// deactivate current preview
				if (previews != null && previews.Count > activePage && previews[activePage] != null)
				{
					previews[activePage].SetActive(false);
					// A preview named "3D" is seen through the render3d image, so that image is
					// switched off together with it.
					if (previews[activePage].name == "3D")
						render3d.enabled = false;
				}

				activePage = value;

				// check bounds
				if (activePage < 0)
					activePage = 0;
				else if (activePage == datasheets.childCount)
					activePage = datasheets.childCount - 1;

				// enable new datasheet
				if (datasheets != null && datasheets.transform.childCount > activePage)
					datasheets.transform.GetChild(activePage).gameObject.SetActive(true);

				// enable new preview
				if (previews != null && previews.Count > activePage && previews[activePage] != null)
				{
					previews[activePage].SetActive(true);
					if (previews[activePage].name == "3D")
						render3d.enabled = true;
				}

				UpdateButtons();
			}
		}

        void Awake()
        {
			// Keeps the 3D render hidden until a page with a 3D preview is activated.
			if (render3d != null)
				render3d.enabled = false;
        }

        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
        }

		public void SetAd(string speakerName, Ad ad)
        {
            this.ad = ad;

            if (speaker != null)
                speaker.text = speakerName;

            if (text != null)
            {
                string t = string.Format("{0}\n\n{1}\n\n {2} {3}$", I18nExtension.i18n("dialog.ad_buy1.text"), ad.Title, I18nExtension.i18n("dialog.ad_buy1.text2"), ad.price);
                text.text = I18nExtension.unescape(t);
            }

            // create parts
			List<VComp> parts = new List<VComp>();

			// Blueprint parts come first, then parts built from the ad's model, item ID and brand.
			// Both kinds get the ad's modifier, and this order becomes the page order.
			if (ad.blueprints.Length > 0)
			{
				foreach (string s in ad.blueprints)
				{
					VComp blueprint = VFactory.Instance.LoadFromBlueprint(s);
					blueprint.Modifier = ad.modifier;
					parts.Add(blueprint);
				}
			}

			if (ad.items.Length > 0)
			{
				foreach (string s in ad.items)
				{
					VComp part = VFactory.Instance.CreatePart(ad.model.ToString(), s, ad.brand);
					part.Modifier = ad.modifier;
					parts.Add(part);
				}
			}

			// add datasheets
			foreach (VComp part in parts)
			{
				// Page 0 is activated only after every datasheet and preview exists, so the setter
				// can hide the others and count pages correctly.
				AddDatasheet(part);
			}

			// for init: go to first page
			ActivePage = 0;

			// destroy parts
			foreach (VComp part in parts)
			{
				// The parts are destroyed only after their previews were reparented into the
				// mounts and page 0 was shown.
				VFactory.Instance.DestroyPart(part, true);
			}
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            switch(eventName)
            {
                case "answer_favorite":
                    UpdateButtons();
                    break;
				// Buying or rejecting the ad closes the dialog by its GameObject name, as the menu
				// button does.
				case "answer_reject_ad":
				case "answer_buy_ad":
					GM.Instance.DestroyUI(name);
					break;
			}
        }

        private void UpdateButtons()
        {            
            if (ad != null)
            {
                if (favoriteOn != null)
                    favoriteOn.enabled = ad.favorite;

                if (favoriteOff != null)
                    favoriteOff.enabled = !ad.favorite;
            }
            else
            {
                favoriteOn.enabled = false;
                favoriteOff.enabled = true;
            }

			// Arrows and the counter appear only with two or more datasheets; e.g. on index 1 of 3
			// both arrows work and the counter reads "2 / 3".
			if (datasheets.transform.childCount > 1)
			{
				prevButton.gameObject.SetActive(true);
				nextButton.gameObject.SetActive(true);
				pages.gameObject.SetActive(true);
				prevButton.interactable = !(activePage == 0);
				nextButton.interactable = !(activePage == (datasheets.transform.childCount - 1));
				pages.text = string.Format("{0} / {1}", activePage + 1, datasheets.transform.childCount);
            }
            else
			{
				prevButton.gameObject.SetActive(false);
				nextButton.gameObject.SetActive(false);
				pages.gameObject.SetActive(false);
			}
        }

		public void Next()
		{
			// Goes through the ActivePage setter, so bounds and visibility are handled there.
			++ActivePage;
		}

		public void Prev()
		{
			--ActivePage;
		}

		private void AddDatasheet(VComp vcomp)
		{
			// Without a template no datasheet, preview or placeholder is added, so the part gets
			// no page.
			if (template == null)
				return;

			GameObject go = GameObject.Instantiate(template.gameObject);
			// Passing false keeps the template's local layout instead of its world position under
			// the new parent.
			go.transform.SetParent(datasheets.transform, false);

			// Fields are matched by the Text object's name, and texts with other names keep the
			// template's content.
			Text[] tts = go.GetComponentsInChildren<Text>();
			if (tts != null)
			{
				foreach (Text t in tts)
				{
					if (t.name == "data_name")
						t.text = GM.Instance.GetVCompData("name", vcomp);
					else if (t.name == "data_type")
						t.text = GM.Instance.GetVCompData("id_title", vcomp);
					else if (t.name == "data_brand")
						t.text = GM.Instance.GetVCompData("brand", vcomp);
					else if (t.name == "data_status")
						t.text = GM.Instance.GetVCompData("status", vcomp);
					else if (t.name == "data_weight")
						t.text = GM.Instance.GetVCompData("weight", vcomp);
					else if (t.name == "data_productid")
						t.text = vcomp.productID;
					else if (t.name == "data_description")
						t.text = vcomp.GetDetailedInfo(I18nExtension.i18n("vcomp.info." + vcomp.Id));
					else if (t.name == "data_installedparts")
					{
						string installedParts = string.Empty;
						foreach (VComp installed in vcomp.Parts)
						{
							// Skips the part itself and None and Oil entries; an empty list
							// shows "-".
							if (installed.serial != vcomp.serial && installed.Id != VComponent.None && installed.Id != VComponent.Oil)
							{
								if (installedParts.Length > 0)
									installedParts += ", ";

								installedParts += GM.Instance.GetVCompData("name", installed);
							}
						}
						if (installedParts.Length == 0)
							installedParts = "-";
						t.text = installedParts;
					}
				}
			}

			RectTransform[] rts = previews2dMount.GetComponentsInChildren<RectTransform>();
			if (rts != null)
			{
				// Dashboards use the "DashMount" and the listed gauges use the "GaugeMount" for
				// their 2D graphic, while any other part moves its "3D" child under the 3D mount.
				if (vcomp.Id == VComponent.Dashboard)
				{
					Dashboard dashboard = (Dashboard)vcomp;
					if (dashboard.gfx2d != null)
					{
						foreach (RectTransform rt in rts)
						{
							 if (rt.name == "DashMount")
							{
								dashboard.gfx2d.transform.SetParent(rt.transform, false);
								// The graphic is scaled down to fit a width of 256 but never
								// enlarged; e.g. a 512-wide graphic gets 0.5, while a 200-wide one
								// stays at 1.
								float scale = 256.0f / dashboard.gfx2d.sizeDelta.x;
								if (scale > 1.0f)
									scale = 1.0f;
								dashboard.gfx2d.transform.localScale = new Vector2(scale, scale);
								dashboard.gfx2d.gameObject.SetActive(false);
								previews.Add(dashboard.gfx2d.gameObject);
							}
						}
					}
				}
				else if (vcomp.Id == VComponent.RpmGauge || vcomp.Id == VComponent.Speedometer || vcomp.Id == VComponent.WaterTempGauge || vcomp.Id == VComponent.OilTempGauge || vcomp.Id == VComponent.FuelLevelGauge || vcomp.Id == VComponent.BatteryChargeGauge || vcomp.Id == VComponent.BatteryLevelGauge || vcomp.Id == VComponent.ClockGauge)
				{
					Instrument gauge = (Instrument)vcomp;
					if (gauge.gfx2d != null)
					{
						foreach (RectTransform rt in rts)
						{
							if (rt.name == "GaugeMount")
							{
								gauge.gfx2d.transform.SetParent(rt.transform, false);
								float scale = 256.0f / gauge.gfx2d.sizeDelta.x;
								if (scale > 1.0f)
									scale = 1.0f;
								gauge.gfx2d.transform.localScale = new Vector2(scale, scale);
								gauge.gfx2d.gameObject.SetActive(false);
								previews.Add(gauge.gfx2d.gameObject);
							}
						}
					}
				}
				else
				{
					Transform t3d = VFactory.FindChild(vcomp.transform, "3D");
					if (t3d != null)
					{
						t3d.SetParent(previews3dMount, false);
						// The layer is set on every descendant, since a Unity layer belongs to
						// each GameObject and is not inherited from the parent.
						SetLayerRecursively(t3d.gameObject, LayerMask.NameToLayer("Newspaper"));
						// If the part has a "PhotoTransform" child, its local position, rotation
						// and scale are copied onto the model.
						Transform tphoto = VFactory.FindChild(vcomp.transform, "PhotoTransform");
						if (tphoto != null)
						{
							t3d.localPosition = tphoto.localPosition;
							t3d.localRotation = tphoto.localRotation;
							t3d.localScale = tphoto.localScale;
						}
						// Previews start hidden, and ActivePage shows one at a time.
						t3d.gameObject.SetActive(false);
						previews.Add(t3d.gameObject);
					}
				}

				// add placeholder
				if (previews.Count < datasheets.transform.childCount)
					previews.Add(null);
            }
			
			// Each new datasheet starts hidden, and only the ActivePage setter shows one.
			go.SetActive(false);
		}

		private void SetLayerRecursively(GameObject obj, int newLayer)
		{
			obj.layer = newLayer;
			foreach (Transform child in obj.transform)
			{
				SetLayerRecursively(child.gameObject,newLayer);
			}
		}

		private void OnMenuButtonDown()
		{
			GM.Instance.DestroyUI(name);
		}
    }
}
