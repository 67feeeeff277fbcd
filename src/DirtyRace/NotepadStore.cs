/*
 * Shows a paged list of spare vehicle parts, either as plain inventory or, while GM.Installing is
 * set, as the parts that fit the mount point in GM.installMountPoint on the part whose serial is
 * GM.installParent. Items come from whatever handler is subscribed to the static onGetItems event.
 * Only parts with parentSerial 0 are kept, split into compatible and incompatible lists, each
 * sorted with ItemComparer and joined so compatible parts come first. CreateListItems rebuilds the
 * current page from scratch, and Init, Reload and both paging methods go through it. OnEnable
 * subscribes to GM UI events and the menu button, and OnDisable removes both and resets the static
 * install target.
 */
using JALVIVIK.Vehicle;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class NotepadStore : MonoBehaviour
    {
        public Color activeColor = Color.clear;
        public Color inactiveColor = Color.clear;
        public LocalizedText titleText;
        public Text pageNumber;
        public Text pageCount;
        public Button sellButton;
        public Text sellButtonLabel;
        public Button checkAllButton;
        public Text checkAllButtonLabel;
        public Button nextPageButton;
        public Image nextPageIcon;
        public Button prevPageButton;
        public Image prevPageIcon;
        /// <summary>
        /// Rows per page; the paging math divides by it, so it must be above zero.
        /// </summary>
        public int maxItemPerPage = 10;
        public Text priceText;
        public Text brandText;
        public Image brandIcon;
        public RectTransform firstRow;
        public GameObject partsItemTemplate;
        public GameObject incompatiblePartsTemplate;

        [Header("Tire icons")]
        public Sprite noTireIcon;
        public Sprite offroadTireIcon;
        public Sprite streetTireIcon;
        public Sprite slickTireIcon;
        public Sprite dragTireIcon;

        public delegate void OnDeleteItem(VComp comp, bool destroy);
        public delegate VComp[] OnGetItems(VComponent componentId);
        public delegate void OnUpdateItems();

        /// <summary>
        /// Static, so one set of handlers is shared by every store. Only onGetItems is invoked in
        /// this class, and with no subscriber nothing is drawn.
        /// </summary>
        public static event OnDeleteItem onDeleteItem;
        public static event OnGetItems onGetItems;
        public static event OnUpdateItems onUpdateItems;

        private const String logoPath = "UI/CarLogos/";

        private GameObject container;
        private UnityAction action;
        /// <summary>
        /// Filtered, ordered parts across all pages, rebuilt by every CreateListItems call; page
        /// indices refer into this array rather than the raw event result.
        /// </summary>
        private VComp[] items;
        /// <summary>
        /// Zero-based index of the page shown.
        /// </summary>
        private int pageIdx;
        private Single statusTextInterval;

        private void Awake()
        {
        }

        private void OnEnable()
        {
            GM.Instance.Event(GameEventType.UI, "store_open", string.Empty);

            GM.OnUIEvent += ProcessUIEvent;
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);

            Init();
        }

        /// <summary>
        /// Returns to the first page and sets the title. The part of installMountPoint before
        /// "Mount" becomes a localized title parameter when a vcomp.id key exists for it. For
        /// "EngineMount" the index is 6, giving "Engine" and the key vcomp.id.Engine. A name that
        /// starts with "Mount" or lacks it gives no parameter.
        /// </summary>
        public void Init()
        {
            pageIdx = 0;
            CreateListItems();

            int index = GM.installMountPoint.IndexOf("Mount");
            string mountPoint = index > 0 ? GM.installMountPoint.Substring(0, index) : string.Empty;
            titleText.param = null;

            if (!string.IsNullOrEmpty(mountPoint))
            {
                var s = string.Format("vcomp.id.{0}", mountPoint);

                if (I18n.Instance.ContainsKey(s))
                {
                    titleText.param = s.i18n();
                }
            }

            // The title key depends on whether an install is in progress.
            titleText.Key = GM.Installing ? "common.storage.available" : "common.storage.inventory";
        }

        private void Update()
        {
            // Holding the right mouse button closes the store.
            if (Input.GetMouseButton(1))
            {
                HideNotepad();
            }
        }

        private void OnDisable()
        {
            // Handlers are removed to match those added in OnEnable, so a disabled store no longer
            // reloads or closes on events. The static install target is reset so it does not carry
            // over into the next opening.
            GM.OnUIEvent -= ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);

            GM.installParent = 0;
            GM.installMountPoint = string.Empty;

            GM.Instance.Event(GameEventType.UI, "store_close", string.Empty);
        }

        /// <summary>
        /// Rebuilds after a component change and pulls pageIdx back if the list shrank past the
        /// current page. With 10 per page and 11 items, y is (11-1)/10 = 1. If one item goes, y
        /// becomes (10-1)/10 = 0, and a view on page 1 is rebuilt as page 0.
        /// </summary>
        private void Reload()
        {
            DestroyImmediate(container);
            CreateListItems();

            int y = (int)Mathf.Ceil((float)((items.Length - 1) / maxItemPerPage));

            if (pageIdx > y)
            {
                pageIdx = y;
                CreateListItems();
            }
        }

        private void CreateListItems()
        {
            // Removes the previous page's rows before creating a new List container under this
            // object.
            Clear();
            container = GM.Instance.CreateUIObject("List", gameObject);
            Vector3 itemPosition = firstRow.anchoredPosition;
            // items is reset so that a missing handler leaves no stale list.
            items = null;

            if (onGetItems != null)
            {
                items = onGetItems(VComponent.All);
            }

            if (items != null)
            {
                var installableItems = new List<VComp>();
                var incompatibleItems = new List<VComp>();
                var incompatibilityTable = new Dictionary<VComp, Compatibility>();

                foreach (var i in items)
                {
                    // Keeps only parts that are not attached to another part.
                    if (i.parentSerial == 0)
                    {
                        if (GM.Installing)
                        {
                            // While installing, a part is considered only if the target mount
                            // point name starts with its MountPoint. Its compatibility with the
                            // part whose serial is installParent then decides which list it joins.
                            if (GM.installMountPoint.StartsWith(i.MountPoint))
                            {
                                var comp = i.CheckCompatibility(VFactory.Instance.GetPart(GM.installParent));

#pragma warning disable 618
                                if (comp == Compatibility.Compatible)
                                {
                                    installableItems.Add(i);
                                }
#pragma warning restore 618
                                else
                                {
                                    incompatibleItems.Add(i);
                                    // Incompatible parts keep their Compatibility result for the
                                    // IncompatibilityValue label.
                                    incompatibilityTable.Add(i, comp);
                                }
                            }
                        }
                        else
                        {
                            installableItems.Add(i);
                        }
                    }
                }

                incompatibleItems.Sort(new ItemComparer());
                installableItems.Sort(new ItemComparer());
                // Counted before the lists are joined, so later code can tell compatible and
                // incompatible items apart by index alone.
                var installableCount = installableItems.Count;
                installableItems.AddRange(incompatibleItems);
                items = installableItems.ToArray();

                // last is the page's first index and count is capped at maxItemPerPage. With 23
                // items at 10 per page, page 2 starts at 20 and shows 3 rows.
                var last = pageIdx * maxItemPerPage;
                var count = items.Length - last > maxItemPerPage ? maxItemPerPage : items.Length - last;

                for (var i = last; i < last + count; i++)
                {
                    var item = items[i];

                    // Indices below installableCount are compatible and use partsItemTemplate;
                    // later ones use incompatiblePartsTemplate. With 4 compatible items, index 4
                    // is the first incompatible row.
                    GameObject itemObj = i <= (installableCount - 1) ? Instantiate(partsItemTemplate) as GameObject : Instantiate(incompatiblePartsTemplate) as GameObject;
                    // The serial is used as the object name so OnClick can parse it back.
                    itemObj.name = item.serial.ToString();
                    itemObj.SetActive(true);
                    itemObj.transform.SetParent(container.transform, false);

                    var button = itemObj.GetComponent<Button>();
                    var itemRow = button.GetComponent<RectTransform>();
                    itemRow.anchoredPosition = itemPosition;

                    // A brand with a known icon name loads a sprite from Resources under logoPath.
                    // If there is no icon name or the load returns null, the brand is shown as
                    // text and the BrandIcon image is hidden.
                    var brand = GM.Instance.GetVCompData("brand", item);
                    var brandIcon = GetBrandIcon(brand);
                    Sprite logo = null;

                    if (brandIcon != null)
                    {
                        logo = Resources.Load<Sprite>(logoPath + brandIcon);
                    }

                    Text[] texts = button.GetComponentsInChildren<Text>();

                    foreach (Text text in texts)
                    {
                        if (text.name == "NameValue")
                        {
                            text.text = GM.Instance.GetVCompData("name", item);

                            // Rim rows shift the name 15 units right and narrow it by the same
                            // amount; the Icon image is enabled only for rims.
                            if (item.Id == VComponent.Rim)
                            {
                                var anchor = text.rectTransform.anchoredPosition;
                                var size = text.rectTransform.sizeDelta;
                                anchor.x += 15;
                                size.x -= 15;
                                text.rectTransform.anchoredPosition = anchor;
                                text.rectTransform.sizeDelta = size;
                            }
                        }
                        else if (text.name == "StatusValue")
                        {
                            var s = GM.Instance.GetVCompData("status", item);
                            // An empty status string is displayed as "empty".
                            text.text = s.Length == 0 ? "empty" : s;
                        }
                        else if (text.name == "IdValue")
                        {
                            text.text = GM.Instance.GetVCompData("id_title", item);
                        }
                        else if (text.name == "BrandValue")
                        {
                            if (logo == null)
                            {
                                text.text = brand;
                                text.enabled = true;
                            }
                            else
                            {
                                text.enabled = false;
                            }
                        }
                        else if (text.name == "PriceValue")
                        {
                            text.text = GM.Instance.GetVCompData("sellprice", item);
                        }
                        else if (text.name == "IncompatibilityValue")
                        {
                            text.text = GM.Instance.GetCompatibilityResult(incompatibilityTable[item]);
                        }
                    }

                    var images = button.GetComponentsInChildren<Image>();

                    foreach (Image image in images)
                    {
                        if (image.name == "BrandIcon")
                        {
                            if (logo == null)
                            {
                                image.enabled = false;
                            }
                            else
                            {
                                image.sprite = logo;
                                image.SetNativeSize();
                                image.enabled = true;
                            }
                        }
                        else if (image.name == "Icon")
                        {
                            // The tire icon comes from the Tire found under the rim. A rim without
                            // a Tire gets noTireIcon, and a type not listed here keeps the
                            // template's sprite.
                            if (item.Id == VComponent.Rim)
                            {
                                var tire = item.gameObject.GetComponentInChildren<Tire>();

                                if (tire == null)
                                {
                                    image.sprite = noTireIcon;
                                }
                                else if (tire.Type == Tire.TireType.offroad)
                                {
                                    image.sprite = offroadTireIcon;
                                }
                                else if (tire.Type == Tire.TireType.street)
                                {
                                    image.sprite = streetTireIcon;
                                }
                                else if (tire.Type == Tire.TireType.slick)
                                {
                                    image.sprite = slickTireIcon;
                                }
                                else if (tire.Type == Tire.TireType.drag)
                                {
                                    image.sprite = dragTireIcon;
                                }

                                image.enabled = true;
                            }
                            else
                            {
                                image.enabled = false;
                            }
                        }
                    }

                    // Rows stack downward by each row's height, starting at firstRow.
                    itemPosition.y -= itemRow.sizeDelta.y;
                }

                // Each paging button is enabled or dimmed to 30 percent alpha depending on whether
                // a page exists in that direction.
                if (IsNextPage())
                {
                    nextPageButton.interactable = true;
                    nextPageIcon.color = Color.white;
                }
                else
                {
                    nextPageButton.interactable = false;
                    nextPageIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
                }

                if (IsPrevPage())
                {
                    prevPageButton.interactable = true;
                    prevPageIcon.color = Color.white;
                }
                else
                {
                    prevPageButton.interactable = false;
                    prevPageIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
                }

                if (pageNumber != null)
                {
                    // The page count rounds up and shows 1 for an empty list; 23 items at 10 per
                    // page give Ceil(2.3) = 3. Both labels are updated only when pageNumber is
                    // assigned.
                    var pageCount = (int)Mathf.Ceil((float)items.Length / (float)maxItemPerPage);
                    pageNumber.text = (pageIdx + 1).ToString();
                    this.pageCount.text = (pageCount == 0 ? 1 : pageCount).ToString();
                }
            }
        }

        private void Clear()
        {
            if (container != null)
            {
                DestroyObject(container);
                container = null;
            }
        }

        public void HideNotepad()
        {
            GM.Instance.HideItemsPage(gameObject);
        }

        /// <summary>
        /// True when the pages up to the current one do not cover the list: with 10 per page, page
        /// 0 of 11 items gives 10 &lt; 11.
        /// </summary>
        public Boolean IsNextPage()
        {
            return ((pageIdx + 1) * maxItemPerPage) < items.Length;
        }

        public Boolean IsPrevPage()
        {
            return (pageIdx - 1) >= 0;
        }

        public void OnNextPage()
        {
            // The null check comes first because IsNextPage reads items.Length.
            if (items != null && IsNextPage())
            {
                ++pageIdx;
                CreateListItems();
            }
        }

        public void OnPrevPage()
        {
            if (items != null && IsPrevPage())
            {
                --pageIdx;
                CreateListItems();
            }
        }

        public void OnClick(Button button)
        {
            // The button name holds the serial set in CreateListItems.
            int serial = Int32.Parse(button.name);
            GM.Instance.ShowItem(serial);
        }

        /// <summary>
        /// A changed or removed component rebuilds the list in place, while an installed component
        /// closes the store.
        /// </summary>
        private void ProcessUIEvent(String eventName, String data)
        {
            switch (eventName)
            {
                case "ComponentChanged":
                case "ComponentRemoved":
                    Reload();
                    break;

                case "ComponentInstalled":
                    HideNotepad();
                    break;
            }
        }

        private void OnMenuButtonDown()
        {
            HideNotepad();
        }

        /// <summary>
        /// Maps a brand name to a sprite file name under logoPath; two brands share one sprite. Any
        /// other brand returns null, so its row shows the brand as text.
        /// </summary>
        private String GetBrandIcon(string brand)
        {
            if (brand == "Magura") return "ico_carlogos_notepad_magura";
            if (brand == "Buthanbang") return "ico_carlogos_notepad_buthanbang";
            if (brand == "Jingu") return "ico_carlogos_notepad_jingu";
            if (brand == "Narnoo") return "ico_carlogos_notepad_narnoo";
            if (brand == "Walea") return "ico_carlogos_notepad_walea";
            if (brand == "Wanja") return "ico_carlogos_notepad_wanja";
            if (brand == "Burnu") return "ico_carparts_notepad_burnu";
            if (brand == "Euroa2") return "ico_carparts_notepad_euroa";
            if (brand == "Euroa1") return "ico_carparts_notepad_euroa";
            if (brand == "NicoOil") return "ico_carparts_notepad_nicooil";
            if (brand == "Panania") return "ico_carlogos_notepad_panania";
            if (brand == "Camira") return "ico_carlogos_notepad_camira";
            if (brand == "Kanji") return "ico_carlogos_notepad_kanji";
            return null;
        }
    }

    /// <summary>
    /// Orders parts by their id text, then by name text, then by Modifier in descending order. With
    /// a at 0.5 and b at 0.2, (0.2-0.5)*100 gives -30, so a sorts first. Differences under 0.005
    /// round to 0 and count as equal.
    /// </summary>
    class ItemComparer : IComparer<VComp>
    {
        public int Compare(VComp a, VComp b)
        {
            var aName = GM.Instance.GetVCompData("id", a);
            var bName = GM.Instance.GetVCompData("id", b);
            var ret = string.Compare(aName, bName);

            if (ret != 0)
            {
                return ret;
            }

            aName = GM.Instance.GetVCompData("name", a);
            bName = GM.Instance.GetVCompData("name", b);
            ret = string.Compare(aName, bName);

            if (ret != 0)
            {
                return ret;
            }

            return Mathf.RoundToInt((b.Modifier - a.Modifier) * 100);
        }
    }
}
