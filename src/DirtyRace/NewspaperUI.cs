/*
 * Builds a paged newspaper of car and part ads from the shared Newspaper model and runs its UI.
 * Awake clones one layout prefab per entry in pages and sorts their AdvSlots children into
 * used-car slots, new-car slots and part columns. OnEnable then clears those slots and fills them
 * again. Car ads go into fixed slots, while part ads, category headers and filler placeholders
 * stack top to bottom through the columns using a shared column cursor, and columns left empty
 * shrink the page count. UI events handle ad selection, buying, favourites, paging and paid
 * re-rolls, while Update keeps the buy button's cooldown and ad expiry current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using JALVIVIK.DirtyRace;
using CP.ProChart;

namespace JALVIVIK.DirtyRace
{
	public class NewspaperUI : MonoBehaviour
	{
		/// <summary>
		/// Page kinds; each entry in pages picks which layout prefab Awake clones for that page.
		/// </summary>
		public enum Layout
		{
			CARS = 0,
			CARS_PARTS = 1,
			PARTS = 2
		}

		/// <summary>
		/// Order of pages in the newspaper; Awake creates one page per entry whose layout prefab is
		/// set.
		/// </summary>
		public List<NewspaperUI.Layout> pages = new List<NewspaperUI.Layout> ();
		public GameObject pageParent;
		public Button nextButton;
		public Image nextIcon;
		public Button prevButton;
		public Image prevIcon;
		public Text pageNumberLeft;
		public Text pageNumberRight;
		public GameObject advCar;
		public GameObject advParts;
		public GameObject advCategory;
		public GameObject[] placeholders;
		public GameObject layoutCars;
		public GameObject layoutCarsParts;
		public GameObject layoutParts;
		public bool useLog = false;
		public float newspaperRefreshInterval = 60f;
		public float adExpireTime = 60f;
		public float newspaperPrice = 2f;

		/// <summary>
		/// Shared model taken from GM in Awake; it holds the active page, refresh time, expiry
		/// counter and ads, and most methods return early without it.
		/// </summary>
		private Newspaper newspaper = (Newspaper)null;
		/// <summary>
		/// Cloned page objects in the order of pages; only the active one is kept active.
		/// </summary>
		private List<GameObject> pagesObjects = new List<GameObject> ();
		/// <summary>
		/// Pages at the end that navigation leaves out, set by FillPartsSection from how many
		/// columns stayed empty.
		/// </summary>
		private int hiddenPages = 0;

		private List<GameObject> usedCarSlots = (List<GameObject>)null;
		private List<GameObject> newCarSlots = (List<GameObject>)null;
		/// <summary>
		/// Part columns from all pages in page order, so the parts section flows from one page into
		/// the next.
		/// </summary>
		private List<RectTransform> columns = (List<RectTransform>)null;
		private List<Ad.Category> currentParts = (List<Ad.Category>)null;

		private Ad[] usedCarAds = (Ad[])null;
		private Ad[] newCarAds = (Ad[])null;
		private Ad[] partAds = (Ad[])null;

		/// <summary>
		/// Fill cursor shared by FillPartsSection and DisplayAds: the column being filled and the
		/// height already used in it, measured down from its top.
		/// </summary>
		private int currentColumn = 0;
		private float positionInColumn = 0f;
		private string newspaperPath = "Newspaper/";

		/// <summary>
		/// Ad picked in SelectItem; the dialog answer events in ProcessUIEvent act on it.
		/// </summary>
		private string selectedAdId = null;
		/// <summary>
		/// Frame counter that lets Update check expiry on every tenth frame only.
		/// </summary>
		private int tick = 0;
		/// <summary>
		/// Resources folder prefix for ad photos; DisplayAds appends Ad.image to it.
		/// </summary>
		public static string carPhotoPath = "Newspaper/Image/";

		/// <summary>
		/// Getting returns 0 when there is no model; setting hides the old page, clamps the index
		/// into the visible range, sets the arrow buttons and shows the new page.
		/// </summary>
		public int ActivePage {
			get {
				if (newspaper == null)
					return 0;

				return newspaper.activePage;
			}

			set {
				if (newspaper == null)
					return;

				// Visible page count; for example 3 built pages with hiddenPages 1 gives 2, so
				// setting 5 is clamped to 1 and the next arrow is dimmed.
				int pageCount = pagesObjects.Count - hiddenPages;

				// The stored page can be past the visible count after hiddenPages grows, so the old
				// page is hidden whenever its index is still inside the built pages.
				if (newspaper.activePage >= 0 && newspaper.activePage < pagesObjects.Count)
					pagesObjects [newspaper.activePage].SetActive (false);

				newspaper.activePage = value;
				nextButton.interactable = true;
				nextIcon.color = Color.white;
				prevButton.interactable = true;
				prevIcon.color = Color.white;

				// Both clamps run before the page is shown, so next and previous events past
				// either end leave the page where it is.
				if (newspaper.activePage < 0)
					newspaper.activePage = 0;
				if (newspaper.activePage == 0) {
					prevButton.interactable = false;
					prevIcon.color = new Color (1f, 1f, 1f, 0.3f);
				}

				if (newspaper.activePage > pageCount - 1)
					newspaper.activePage = pageCount - 1;
				if (newspaper.activePage == pageCount - 1) {
					nextButton.interactable = false;
					nextIcon.color = new Color (1f, 1f, 1f, 0.3f);
				}
				if (pageCount > newspaper.activePage)
					pagesObjects [newspaper.activePage].SetActive (true);

				// Printed page numbers come in pairs starting at 12: page 0 shows 12 and 13, and
				// page 1 shows 14 and 15.
				int leftPageNumber = 12 + newspaper.activePage * 2;
				pageNumberLeft.text = string.Format ("{0}", leftPageNumber);
				pageNumberRight.text = string.Format ("{0}", leftPageNumber + 1);
			}
		}

		/// <summary>
		/// Takes the model, checks inspector references, builds all pages and sorts their slots;
		/// Unity runs this before OnEnable, which fills those slots.
		/// </summary>
		private void Awake ()
		{
			newspaper = GM.Instance.Newspaper;

			if (this.advCar == null)
				Debug.LogError ("| NewspaperUI | avdCar not set");
			if (this.advParts == null)
				Debug.LogError ("| NewspaperUI | avdParts not set");
			if (this.advCategory == null)
				Debug.LogError ("| NewspaperUI | avdCategory not set");
			if (this.layoutCars == null)
				Debug.LogError ("| NewspaperUI | layoutCars not set");
			if (this.layoutCarsParts == null)
				Debug.LogError ("| NewspaperUI | layoutCarsParts not set");
			if (this.layoutParts == null)
				Debug.LogError ("| NewspaperUI | layoutParts not set");
			if (this.pageParent == null)
				Debug.LogError ("| NewspaperUI | pageParent not set");
			if (this.nextButton == null)
				Debug.LogError ("| NewspaperUI | nextButton not set");
			if (this.nextIcon == null)
				Debug.LogError ("| NewspaperUI | nextIcon not set");
			if (this.prevButton == null)
				Debug.LogError ("| NewspaperUI | prevButton not set");
			if (this.prevIcon == null)
				Debug.LogError ("| NewspaperUI | prevIcon not set");
			if (this.pageNumberLeft == null)
				Debug.LogError ("| NewspaperUI | pageNumberLeft not set");
			if (this.pageNumberRight == null)
				Debug.LogError ("| NewspaperUI | pageNumberRight not set");
			if (this.buyNewspaper == null)
				Debug.LogError ("| NewspaperUI | buyNewspaper not set");
			if (this.buyNewspaperPrice == null)
				Debug.LogError ("| NewspaperUI | buyNewspaperPrice not set");
			if (this.buyNewspaperLabel == null)
				Debug.LogError ("| NewspaperUI | buyNewspaperLabel not set");
			if (this.buyNewspaperProgressBg == null)
				Debug.LogError ("| NewspaperUI | buyNewspaperProgressBg not set");
			if (this.buyNewspaperProgress == null)
				Debug.LogError ("| NewspaperUI | buyNewspaperProgress not set");
			if (this.line1 == null)
				Debug.LogError ("| NewspaperUI | line1 not set");
			if (this.line2 == null)
				Debug.LogError ("| NewspaperUI | line2 not set");
			if (this.line3 == null)
				Debug.LogError ("| NewspaperUI | line3 not set");
			if (this.placeholders.Length == 0)
				Debug.LogError ("No placeholders added, add at least one.");

			// Seeds the progress pie chart with a single value so UpdateBuyButton only has to
			// change its ChartSize.
			if (this.buyNewspaperProgress != null) {
				dataSet [0] = 50f;
				this.buyNewspaperProgress.SetValues (ref this.dataSet);
				this.buyNewspaperProgress.SetColor (0, Color.white);
			}

			this.UpdateBuyButtonSprites ();
			this.UpdateBuyButton ();

			// placeholderOrder is static, so it is filled with random placeholder indices once and
			// reused by later instances; a first entry still at 0 lets a later Awake roll it
			// again.
			if (NewspaperUI.placeholderOrder [0] == 0 && this.placeholders.Length > 1) {
				for (int index = 0; index < NewspaperUI.placeholderOrder.Length; ++index)
					NewspaperUI.placeholderOrder [index] = UnityEngine.Random.Range (0, this.placeholders.Length);
			}
			foreach (NewspaperUI.Layout page in this.pages) {
				GameObject original = (GameObject)null;
				switch (page) {
				case NewspaperUI.Layout.CARS:
					original = this.layoutCars;
					break;
				case NewspaperUI.Layout.CARS_PARTS:
					original = this.layoutCarsParts;
					break;
				case NewspaperUI.Layout.PARTS:
					original = this.layoutParts;
					break;
				}
				// Layouts without a prefab assigned are skipped, so pagesObjects can hold fewer
				// pages than pages has entries.
				if (original != null) {
					GameObject pageCopy = UnityEngine.Object.Instantiate<GameObject> (original, Vector3.zero, Quaternion.identity);
					pageCopy.transform.SetParent (this.pageParent.transform, false);
					pageCopy.name = original.name;
					pageCopy.SetActive (false);
					this.pagesObjects.Add (pageCopy);
				}
			}
			this.usedCarSlots = new List<GameObject> ();
			this.newCarSlots = new List<GameObject> ();
			this.columns = new List<RectTransform> ();
			foreach (GameObject pagesObject in this.pagesObjects) {
				// A page without AdvSlots ends Awake here, and the slot lists keep only what
				// earlier pages gave.
				Transform advSlots = pagesObject.transform.Find ("AdvSlots");
				if (advSlots == null) {
					Debug.LogError ("| NewspaperUI | No AdvSlots GameObject found on layout");
					return;
				}
				// Children are sorted by tag; any other child counts as a part column and must
				// have a RectTransform.
				foreach (Transform slot in advSlots) {
					if (slot.tag == "usedCarSlot")
						usedCarSlots.Add (slot.gameObject);
					else if (slot.tag == "newCarSlot")
						newCarSlots.Add (slot.gameObject);
					else {
						RectTransform column = slot.gameObject.GetComponent<RectTransform> ();
						if (column != null)
							this.columns.Add (column);
						else
							Debug.LogError ("| NewspaperUI | Column does not have RectTransform");
					}
				}
			}
		}

		/// <summary>
		/// Subscribes to UI events and finds TextTools once for all instances. Then it rebuilds
		/// every ad from scratch and applies the stored page again so the arrows and page numbers
		/// match.
		/// </summary>
		private void OnEnable ()
		{
			GM.OnUIEvent += new GM.GameEvent (this.ProcessUIEvent);

			if (textTools == null) {
				GameObject textToolsObject = GameObject.Find ("Game/Canvas/TextTools");
				if (textToolsObject == null)
					Debug.LogError ("TextTools GameObject not defined");
				
				textTools = textToolsObject.GetComponent<TextTools> ();
				if (textTools == null)
					Debug.LogError ("TextTools component not defined");
			}

			// Clearing before ExtreamInit keeps ads from piling up when the object is enabled
			// again.
			DeleteAllAds ();
			ExtreamInit ();

			GM.Instance.RegisterMenuButtonHandler (this.OnMenuButtonDown);
			this.ActivePage = newspaper != null ? newspaper.activePage : 0;
		}

		private void OnDisable ()
		{
			// A new delegate for the same instance and method compares equal, so this removes the
			// handler added in OnEnable.
			GM.OnUIEvent -= new GM.GameEvent (this.ProcessUIEvent);
			GM.Instance.UnregisterMenuButtonHandler (this.OnMenuButtonDown);
		}

		private void Update ()
		{
			UpdateBuyButton ();

			if (newspaper != null) {
				// Every tenth frame the due count is floor(elapsed / adExpireTime): 150 s since
				// refresh with 60 s expiry gives 2, and if the model has counted fewer, one item
				// expires. At most one item expires per check, so a larger gap is caught up over
				// later checks.
				if (tick++ % 10 == 0) {
					float adPassed = Time.time - newspaper.lastRefresh;
					int expiredItems = UnityEngine.Mathf.FloorToInt (adPassed / adExpireTime);
					if (expiredItems > newspaper.expiredItems)
						newspaper.ExpireOneItem ();
				}
			}
		}

		/// <summary>
		/// Fetches car ads up to the number of slots and shows them, then builds the list of part
		/// categories and fills the parts section.
		/// </summary>
		private void ExtreamInit ()
		{
			if (newspaper == null)
				return;	

			if (usedCarSlots != null) {
				usedCarAds = newspaper.GetAds (Ad.Category.Usedcar, usedCarSlots.Count);
				this.DisplayAds (usedCarAds, false);
			}
			if (newCarSlots != null) {
				newCarAds = newspaper.GetAds (Ad.Category.Newcar, newCarSlots.Count);
				this.DisplayAds (newCarAds, false);
			}
			currentParts = new List<Ad.Category> ();
			Array values = System.Enum.GetValues (typeof(Ad.Category));
			int len = values.Length;
			// Each index from 0 to the number of enum values minus one is cast to a category, and
			// those whose value is above 4 count as part categories.
			for (int i = 0; i < len; i++) {
				Ad.Category cat = (Ad.Category)i;
				if ((int)cat > 4)
					currentParts.Add (cat);
			}
			this.FillPartsSection ();
		}

		/// <summary>
		/// Lays out the parts section through the column cursor, which is reset first: for each
		/// part category a header and then its ads, followed by placeholders in the space left
		/// over.
		/// </summary>
		private void FillPartsSection ()
		{
			// Per-category limits from the inspector, passed to GetAds.
			Dictionary<Ad.Category, int> maxItems = new Dictionary<Ad.Category, int> ();
			maxItems [Ad.Category.Cooling] = cooling;
			maxItems [Ad.Category.Electric] = electric;
			maxItems [Ad.Category.Interior] = interior;
			maxItems [Ad.Category.Engine] = engine;
			maxItems [Ad.Category.Filter] = filter;
			maxItems [Ad.Category.Suspension] = suspension;
			maxItems [Ad.Category.Drive] = drive;
			maxItems [Ad.Category.Swaybar] = swaybar;
			maxItems [Ad.Category.Brake] = brake;
			maxItems [Ad.Category.Wheel] = wheel;
			maxItems [Ad.Category.Gear] = gear;
			maxItems [Ad.Category.Exhaust] = exhaust;
			maxItems [Ad.Category.Rim] = rim;
			maxItems [Ad.Category.Tire] = tire;

			this.currentColumn = 0;
			this.positionInColumn = 0f;

			foreach (Ad.Category key in this.currentParts) {
				// partAds is replaced for each category, so DisplayAds recognizes the current
				// array as parts by reference.
				this.partAds = this.newspaper.GetAds (key, maxItems [key]);

				GameObject advCat = (GameObject)UnityEngine.Object.Instantiate (this.advCategory, Vector3.zero, Quaternion.identity);
				AdvPartsCategory categoryHeader = advCat.GetComponent<AdvPartsCategory> ();

				if (categoryHeader.categoryName != null)
					categoryHeader.categoryName.text = I18nExtension.i18n (string.Format ("common.newspaper.category.{0}", key.ToString ()));

				advCat.transform.localScale = Vector3.one;

				// A header that does not fit moves to the top of the next column; with no column
				// left the loop stops and later categories are not shown.
				if (advCat.GetComponent<RectTransform> ().rect.height + positionInColumn > columns [currentColumn].GetComponent<RectTransform> ().rect.height) {
					if (currentColumn < columns.Count - 1) {
						currentColumn++;
						positionInColumn = 0f;
					} else
						break;
				}

				advCat.transform.SetParent (columns [currentColumn].transform);
				advCat.transform.localPosition = new Vector3 (0f, -positionInColumn, 0f);
				advCat.transform.localScale = Vector3.one;
				advCat.SetActive (true);

				positionInColumn += advCat.GetComponent<RectTransform> ().rect.height;

				this.DisplayAds (partAds, true);
			}

			// Counted before placeholders are added, so placeholders do not change it; for example
			// 20 columns with the cursor ending in column 3 leaves 16, which gives 2 hidden pages.
			int remainingColumns = columns.Count - (currentColumn + 1);
			hiddenPages = remainingColumns / 8;

			int len = placeholderOrder.Length;
			for (int i = 0; i < len; i++) {
				int placeholderIndex = placeholderOrder [i];
				GameObject placeholder = (GameObject)UnityEngine.Object.Instantiate (this.placeholders [placeholderIndex], Vector3.zero, Quaternion.identity);
				Image image = placeholder.GetComponent<Image> ();
				image.rectTransform.localScale = Vector3.one;

				// Placeholders fill the remaining space in placeholderOrder order; the first one
				// that fits in no column is destroyed and ends the method.
				if (image.rectTransform.rect.height + positionInColumn > columns [currentColumn].rect.height) {
					if (currentColumn < columns.Count - 1) {
						currentColumn++;
						positionInColumn = 0f;
					} else {
						Destroy (placeholder);
						return;
					}
				}
				placeholder.transform.SetParent (columns [currentColumn].transform);
				placeholder.transform.localPosition = new Vector3 (0f, -positionInColumn, 0f);
				placeholder.transform.localScale = Vector3.one;
				placeholder.SetActive (true);
				positionInColumn += image.rectTransform.rect.height;
			}
		}

		/// <summary>
		/// Display the ads, separate implementation for parts section of newspaper
		/// </summary>
		/// <param name="list">List of Ad objects</param>
		/// <param name="part">true, if the list is part of the parts section</param>
		private void DisplayAds (Ad[] list, bool part = false)
		{
			// The slot list is chosen below by comparing list with usedCarAds and newCarAds by
			// reference, so callers must pass those fields or partAds.
			List<GameObject> slots = new List<GameObject> ();
			int slotIndex = 0;

			// Null entries are skipped without advancing slotIndex, so the shown ads fill slots
			// from the first one without gaps.
			foreach (Ad ad in list) {
				if (ad == null)
					continue;

				if (useLog)
					Debug.Log (ad.ToString ());
				
				// Marks the ad on the model as shown in the newspaper.
				ad.inNewspaper = true;

				GameObject advObject = (GameObject)UnityEngine.Object.Instantiate (part ? this.advParts : this.advCar, Vector3.zero, Quaternion.identity);

				if (advObject == null) {
					Debug.LogError (ad.id + " advObject not set for category " + ad.category.ToString ());
					return;
				}
				advObject.name = part ? this.advParts.name : this.advCar.name;

				AdvertTemplate adTemplate = advObject.GetComponent<AdvertTemplate> ();
				if (adTemplate == null) {
					Debug.LogError (ad.id + "No AdvertTemplate script on prefab");
					return;
				}

				if (list == usedCarAds) {
					slots = this.usedCarSlots;
					adTemplate.Type = AdvertTemplate.AdType.Car;
				} else if (list == newCarAds) {
					slots = this.newCarSlots;
					adTemplate.Type = AdvertTemplate.AdType.Car;
				} else
					adTemplate.Type = AdvertTemplate.AdType.Part;
				
				adTemplate.id = ad.id;

				string title = I18nExtension.unescape (ad.Title);

				// Both texts get the unescaped title with its first letter upper-cased.
				if (adTemplate.carName != null)
					adTemplate.carName.text = char.ToUpper (title [0]) + title.Substring (1);
				if (adTemplate.description != null)
					adTemplate.description.text = char.ToUpper (title [0]) + title.Substring (1);
				
				// Rendered height of the description, used for the highlight, for the line count
				// of a strikethrough and for the part ad's place in a column.
				float height = textTools.GetHeight ("AdDescription", adTemplate.description.text);
				adTemplate.SetHighlightHeight (height);

				if (adTemplate.price != null) {
					// Sold and expired ads get a copy of a hand-drawn line picked by line count: a
					// height of 36 with a line height of 18 rounds to 2, which uses line2, and 3
					// or more lines use line3.
					if (ad.status == Ad.Status.Sold || ad.status == Ad.Status.Expired) {
						int lines;

						if (list == partAds) {
							float lineHeight = textTools.GetLineHeight ("AdDescription");
							lines = Mathf.RoundToInt (height / lineHeight);
						} else {
							float lineHeight = textTools.GetLineHeight ("AdTitle");
							lines = Mathf.RoundToInt (textTools.GetHeight ("AdTitle", adTemplate.carName.text) / lineHeight);
						}

						// -1 means no line has been chosen yet; the random choice is stored on the
						// ad, so later redraws draw the same line.
						if (ad.strikethrough == -1) {
							if (lines == 1)
								ad.strikethrough = UnityEngine.Random.Range (0, line1.childCount);
							else if (lines == 2)
								ad.strikethrough = UnityEngine.Random.Range (0, line2.childCount);
							else
								ad.strikethrough = UnityEngine.Random.Range (0, line3.childCount);
						}

						Transform lineObject;
						if (lines == 1)
							lineObject = line1.GetChild (ad.strikethrough);
						else if (lines == 2)
							lineObject = line2.GetChild (ad.strikethrough);
						else
							lineObject = line3.GetChild (ad.strikethrough);
						
						GameObject strikethrough = UnityEngine.Object.Instantiate (lineObject.gameObject);
						if (list == partAds)
							strikethrough.transform.SetParent (adTemplate.description.transform, false);
						else
							strikethrough.transform.SetParent (adTemplate.carName.transform, false);
					}
					adTemplate.price.text = I18n.Currency (ad.price, false);
				}

				adTemplate.favorite.enabled = ad.favorite;

				if (ad.image != null && ad.image.Length > 0) {
					string path = carPhotoPath + ad.image;
					Sprite sprite = Resources.Load<Sprite> (path);
					if (adTemplate.carPhoto != null && sprite != null)
						adTemplate.carPhoto.sprite = sprite;
				}

				if (part) {
					// A part ad needs its text height plus the separator offset. If that overflows
					// the column it moves to the next one, and with no column left the ad is
					// destroyed and the rest of this list is dropped.
					if (height + Mathf.Abs (adTemplate.separator.rectTransform.anchoredPosition.y) + positionInColumn > columns [currentColumn].rect.height) {
						if (currentColumn < columns.Count - 1) {
							currentColumn++;
							positionInColumn = 0f;
						} else {
							Destroy (advObject);
							break;
						}
					}
					advObject.transform.SetParent (columns [currentColumn].transform);
					advObject.transform.localPosition = new Vector3 (0f, -positionInColumn, 0f);
					// Advances the cursor with 2 extra units of spacing: a height of 40 and a
					// separator at -10 move it by 52.
					positionInColumn += height + Mathf.Abs (adTemplate.separator.rectTransform.anchoredPosition.y) + 2f;
				} else {
					// Car ads go into the slot at slotIndex, centred on it.
					advObject.transform.SetParent (slots [slotIndex].transform);
					advObject.transform.localPosition = Vector3.zero;
				}

				advObject.transform.localScale = Vector3.one;
				advObject.SetActive (true);
				slotIndex++;
			}
		}

		/// <summary>
		/// Looks the ad up by id and remembers it for dialog answers. A sold or expired ad gets a
		/// fail sound and a message; any other ad raises newspaper_selected_item and opens the car
		/// or parts dialog.
		/// </summary>
		public void SelectItem (string id)
		{
			Ad ad = GM.Instance.Newspaper.Get (id);
			if (ad != null) {
				GM.Instance.DialogClear (0f);
				selectedAdId = id;

				if (ad.status == Ad.Status.Sold) {
					AudioManager.Instance.PlaySound ("sfx.ui.fail");
					GM.Instance.Dialog (I18nExtension.i18n ("drivers.charlie.name"), "item_soldout", true);
				} else if (ad.status == Ad.Status.ExpiredHidden || ad.status == Ad.Status.Expired) {
					// ExpiredHidden becomes Expired so that the next redraw strikes the ad
					// through.
					ad.status = Ad.Status.Expired;
					AudioManager.Instance.PlaySound ("sfx.ui.fail");
					GM.Instance.Dialog (I18nExtension.i18n ("drivers.seller.name"), "item_expired", true);
				} else {
					AudioManager.Instance.PlaySound ("sfx.ui.onClick");
					GM.Instance.Event (GameEventType.UI, "newspaper_selected_item", id);
					if (ad.category == Ad.Category.Newcar || ad.category == Ad.Category.Usedcar) {
						GameObject dialog = GM.Instance.ShowWindow ("Dialog_Newspaper_Car");
						NewspaperCarDialog dialogComponent = dialog.GetComponent<NewspaperCarDialog> ();
						if (dialogComponent != null)
							dialogComponent.SetAd (I18nExtension.i18n ("drivers.seller.name"), ad);
						else
							Debug.LogError ("| NewpsaperUI | No NewspaperCarDialog component found on dialog object");
					} else {
						GameObject dialog = GM.Instance.ShowWindow ("Dialog_Newspaper_Parts");
						NewspaperPartsDialog dialogComponent = dialog.GetComponent<NewspaperPartsDialog> ();
						if (dialogComponent != null)
							dialogComponent.SetAd (I18nExtension.i18n ("drivers.seller.name"), ad);
						else
							Debug.LogError ("| NewpsaperUI | No NewspaperCarDialog component found on dialog object");
					}
				}
			} else
				Debug.LogError (string.Concat (new string[]{ "| ", id, " | Ad not found" }));
		}

		/// <summary>
		/// Handles dialog answers for the ad chosen in SelectItem, paging, category refreshes and
		/// buying a new issue.
		/// </summary>
		private void ProcessUIEvent (string eventName, string data)
		{
			switch (eventName) {
			// No redraw happens here; the list refreshes when newspaper_ad_bought arrives with the
			// ad id in data.
			case "answer_buy_ad":
				if (selectedAdId != null)
					GM.Instance.Newspaper.BuyItem (selectedAdId);
				break;
			case "answer_reject_ad":
				AudioManager.Instance.PlaySound ("sfx.ui.onClick");
				selectedAdId = null;
				break;
			case "answer_favorite":
				Ad favorite = GM.Instance.Newspaper.Get (selectedAdId);
				if (favorite != null) {
					favorite.favorite = !favorite.favorite;
					this.RefreshCategory (favorite.category);
				}
				break;
			case "answer_refresh":
				Ad ad = GM.Instance.Newspaper.Get (selectedAdId);
				if (ad != null)
					this.RefreshCategory (ad.category);
				break;
			case "newspaper_ad_bought":
				Ad item = GM.Instance.Newspaper.Get (data);
				if (item != null)
					this.RefreshCategory (item.category);
				break;
			case "newspaper_next_page":
				ActivePage++;
				break;
			case "newspaper_prev_page":
				ActivePage--;
				break;
			case "refresh_newspapercategory":
				// data must be a category name; Enum.Parse throws on anything else.
				this.RefreshCategory ((Ad.Category)System.Enum.Parse (typeof(Ad.Category), data));
				break;
			case "newspaper_randomize":
				// Buying needs a balance of at least the price: with a price of 2, a balance of 2
				// is enough and leaves 0. The model is re-rolled and every ad rebuilt.
				if (GM.Instance.Player.Balance >= newspaperPrice) {
					GM.Instance.Player.Balance -= newspaperPrice;
					GM.Instance.Newspaper.Randomize ();
					this.DeleteAllAds ();
					this.ExtreamInit ();
				} else
					AudioManager.Instance.PlaySound ("sfx.ui.fail");
				break;
			}
		}

		/// <summary>
		/// Car categories redraw their cached arrays without fetching again; any other category
		/// rebuilds the whole parts section, since all part categories share the columns.
		/// </summary>
		private void RefreshCategory (Ad.Category category)
		{
			if (category == Ad.Category.Usedcar) {
				this.DeleteAds (Ad.Category.Usedcar);
				this.DisplayAds (usedCarAds, false);
			} else if (category == Ad.Category.Newcar) {
				this.DeleteAds (Ad.Category.Newcar);
				this.DisplayAds (newCarAds, false);
			} else {
				this.DeleteAds (Ad.Category.Parts);
				this.FillPartsSection ();
			}
		}

		private void DeleteAllAds ()
		{
			this.DeleteAds (Ad.Category.Newcar);
			this.DeleteAds (Ad.Category.Usedcar);
			this.DeleteAds (Ad.Category.Parts);
		}

		/// <summary>
		/// Destroys every child of the slots or columns for a category, and for Parts this also
		/// removes headers and placeholders. Unity destroys them at the end of the frame, not at
		/// once. Categories other than Newcar, Usedcar and Parts are only logged.
		/// </summary>
		private void DeleteAds (Ad.Category category)
		{
			switch (category) {
			case Ad.Category.Newcar:
				foreach (GameObject slot in this.newCarSlots) {
					foreach (Transform ad in slot.transform)
						UnityEngine.Object.Destroy (ad.gameObject);
				}
				break;
			case Ad.Category.Usedcar:
				foreach (GameObject slot in this.usedCarSlots) {
					foreach (Transform ad in slot.transform)
						UnityEngine.Object.Destroy (ad.gameObject);
				}
				break;
			case Ad.Category.Parts:
				for (int i = 0; i < this.columns.Count; i++) {
					foreach (Transform ad in this.columns [i].transform)
						UnityEngine.Object.Destroy (ad.gameObject);
				}
				break;
			default:
				Debug.LogError (category.ToString () + "is not suported for deletion");
				break;
			}
		}

		/// <summary>
		/// Disables the buy button and shows a pie progress until newspaperRefreshInterval seconds
		/// after the last refresh, then restores it with the price; each switch block runs only
		/// when interactable changes.
		/// </summary>
		private void UpdateBuyButton ()
		{
			if (newspaper == null || buyNewspaper == null || buyNewspaperPrice == null || buyNewspaperProgressBg == null || buyNewspaperProgress == null || buyNewspaperLabel == null)
				return;
			if (newspaper.lastRefresh + newspaperRefreshInterval > Time.time) {
				if (buyNewspaper.interactable == true) {
					UpdateBuyButtonSprites ();
					buyNewspaper.interactable = false;
					Color color = new Color (1f, 1f, 1f, 0.5f);
					buyNewspaper.image.color = color;
					buyNewspaperLabel.color = color;
					buyNewspaperPrice.gameObject.SetActive (false);
					buyNewspaperProgressBg.gameObject.SetActive (true);
					buyNewspaperProgress.gameObject.SetActive (true);
				}
				// Progress in degrees: 15 s into a 60 s interval gives 90.
				buyNewspaperProgress.ChartSize = (Time.time - newspaper.lastRefresh) / newspaperRefreshInterval * 360f;
			} else if (buyNewspaper.interactable == false) {
				buyNewspaper.interactable = true;
				buyNewspaper.image.color = Color.white;
				buyNewspaperLabel.color = Color.white;
				buyNewspaperPrice.text = I18n.Currency (newspaperPrice, false);
				buyNewspaperPrice.gameObject.SetActive (true);
				buyNewspaperProgressBg.gameObject.SetActive (false);
				buyNewspaperProgress.gameObject.SetActive (false);
			}
		}

		/// <summary>
		/// Takes sprites from one sheet: index nextIssue for normal and disabled, and nextIssue + 6
		/// for highlighted and pressed, so nextIssue 2 uses sprites 2 and 8.
		/// </summary>
		private void UpdateBuyButtonSprites ()
		{
			Sprite[] sprites = Resources.LoadAll<Sprite> (newspaperPath + "btn_newspaper_new");
			if (sprites != null && sprites.Length >= newspaper.nextIssue + 6) {
				buyNewspaper.image.sprite = sprites [newspaper.nextIssue];

				SpriteState state;
				state = new SpriteState ();
				state.highlightedSprite = sprites [newspaper.nextIssue + 6];
				state.pressedSprite = sprites [newspaper.nextIssue + 6];
				state.disabledSprite = sprites [newspaper.nextIssue];

				buyNewspaper.spriteState = state;
			}
		}

		/// <summary>
		/// The menu button closes the newspaper by raising a Hide UI event for it.
		/// </summary>
		private void OnMenuButtonDown ()
		{
			GM.Instance.Event (GameEventType.UI, "Hide", "Newspaper");
		}

		[Header ("Hand drawn strikethroughs")]
		public Transform line1;
		public Transform line2;
		public Transform line3;

		[Header ("Max items per category")]
		public int cooling = 20;
		public int electric = 20;
		public int interior = 20;
		public int engine = 20;
		public int filter = 20;
		public int suspension = 20;
		public int drive = 15;
		public int swaybar = 20;
		public int brake = 20;
		public int wheel = 6;
		public int gear = 20;
		public int exhaust = 20;
		public int rim = 10;
		public int tire = 25;

		[Header ("Buy newspaper button")]
		public Button buyNewspaper;
		public Text buyNewspaperPrice;
		public Text buyNewspaperLabel;
		public Image buyNewspaperProgressBg;
		public PieChart buyNewspaperProgress;

		ChartData1D dataSet = new ChartData1D ();
		/// <summary>
		/// Placeholder prefab indices in display order; static so the order persists across
		/// instances and enables.
		/// </summary>
		private static int[] placeholderOrder = new int[512];
		/// <summary>
		/// Static so the lookup in OnEnable happens once and is reused.
		/// </summary>
		private static TextTools textTools = null;
	}
}
