/*
 * Builds a vertical list of part rows under a container object, one row for each vehicle component
 * or empty mount point passed in, and routes a click on a row either to the store or to an item
 * view. Each row is cloned from a template and placed below the previous one using the running
 * offset nextRawPosition. Its labels are filled by matching the names of its child Text objects.
 * Enabling the panel requires the player to have a car; otherwise it shows a message and
 * deactivates itself. Enabling and disabling both call Clear, so each fill starts from an empty
 * list at the template position.
 */
using JALVIVIK.Vehicle;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class NotepadStatusFixlist : MonoBehaviour
    {
        public Color activeColor = Color.clear;
        public Color inactiveColor = Color.clear;
        public GameObject itemTemplate;
        public GameObject emptyTemplate;
        public Text totalText;
        public RectTransform firstRow;

        private GameObject container;
        private float nextRawPosition = 0;

        private void Awake()
        {
        }

        private void OnEnable()
        {
            // Without a selected car there is nothing to list, so the panel closes itself before
            // Clear runs.
            if (GM.Instance.Player.car == null)
            {
                GM.Instance.Message("message.select_and_check_a_car_before_fixing_it");
                gameObject.SetActive(false);
                return;
            }

            Clear();
        }

        private void OnDisable()
        {
            Clear();
        }

        /// <summary>
        /// Adds a placeholder row for a mount point with nothing installed. The name mp becomes the
        /// object name, which lets OnSelectItem route it, and also the type label minus its last
        /// five characters: "EngineMount" shows as "Engine". mp must be at least five characters
        /// long or Remove throws.
        /// </summary>
        private void AddEmptyRaw(String mp)
        {
            GameObject clone = Instantiate(emptyTemplate) as GameObject;

            if (clone != null)
            {
                clone.transform.SetParent(container.transform, false);
                clone.name = mp;

                var lastRaw = clone.GetComponent<RectTransform>();
                lastRaw.anchoredPosition = emptyTemplate.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, nextRawPosition);
                // Each row moves the next one down by its own height. With 40-unit rows, the
                // offsets run 0, -40, -80.
                nextRawPosition -= lastRaw.rect.height;

                Text[] texts = clone.GetComponentsInChildren<Text>();
                foreach (Text text in texts)
                {
                    if (text.name == "TypeLabel")
                    {
                        text.text = mp.Remove(mp.Length - 5);
                    }
                    else if (text.name == "ItemLabel")
                    {
                        text.text = "empty";
                    }
                }

                clone.SetActive(true);
            }
        }

        /// <summary>
        /// Adds a row for an installed component. The clone is named after the serial so
        /// OnSelectItem can parse it back, and each known label is filled from GM.GetVCompData
        /// under the matching key.
        /// </summary>
        public void AddRow(VComp comp)
        {
            GameObject clone = Instantiate(itemTemplate) as GameObject;

            if (clone != null)
            {
                clone.transform.SetParent(container.transform, false);
                clone.name = comp.serial.ToString();

                var row = clone.GetComponent<RectTransform>();
                row.anchoredPosition = itemTemplate.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, nextRawPosition);
                nextRawPosition -= row.rect.height;

                Text[] texts = clone.GetComponentsInChildren<Text>();
                foreach (Text text in texts)
                {
                    if (text.name == "TypeLabel")
                    {
                        text.text = GM.Instance.GetVCompData("id", comp);
                    }
                    else if (text.name == "ItemLabel")
                    {
                        text.text = GM.Instance.GetVCompData("name", comp);
                    }
                    else if (text.name == "StatusLabel")
                    {
                        text.text = GM.Instance.GetVCompData("status", comp);
                    }
                    else if (text.name == "BrandLabel")
                    {
                        text.text = GM.Instance.GetVCompData("brand", comp);
                    }
                }

                clone.SetActive(true);
            }
        }

        /// <summary>
        /// Resetting the offset lets the next row start at the template's own position. Destroying
        /// the container removes every row at once because all rows are parented to it.
        /// </summary>
        private void Clear()
        {
            nextRawPosition = 0;

            if (container != null)
            {
                DestroyObject(container);
                container = null;
            }
        }

        public void HideNotepad()
        {
            GM.Instance.HideWindow(gameObject.name);
        }

        /// <summary>
        /// Dispatches on the selected object's name. Names containing "Mount" come from AddEmptyRaw
        /// and open the store to install into that mount point; any other name is taken as a serial
        /// from AddRow.
        /// </summary>
        public void OnSelectItem()
        {
            string name = EventSystem.current.currentSelectedGameObject.name;

            if (name.Contains("Mount"))
            {
                if (GM.Instance.Player.car != null)
                {
                    VComp rootPart = GM.Instance.Player.car.Get("Frame", "Root");

                    if (rootPart != null)
                    {
                        // installParent and installMountPoint are static state that NotepadStore
                        // reads while filtering parts and resets when it is disabled.
                        GM.installParent = rootPart.serial;
                        GM.installMountPoint = name;
                    }

                    GM.Instance.ShowWindow("NotepadStore");
                }
            }
            else
            {
                // Int32.Parse throws FormatException if the name is not a number.
                int serial = Int32.Parse(name);
                GM.Instance.ShowItem(serial);
            }
        }
    }
}
