/*
 * Base for catalog pages: Catalog.AddPage gives each page its number, the template container and a
 * back-reference, and subclasses clone named templates and read the layout of named children to
 * place content.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class CatalogPage : MonoBehaviour
    {
        [HideInInspector]
        public Catalog catalog;

        private Transform m_templates;

        /// <summary>
        /// Write-only; updates every Text named PageNumber, including inactive ones, so one page
        /// can show its number in several places.
        /// </summary>
        public int pageNumber
        {
            set
            {
                Text[] components = gameObject.GetComponentsInChildren<Text>(true);

                foreach (Text t in components)
                {
                    if (t.name == "PageNumber")
                    {
                        t.text = value.ToString();
                    }
                }
            }
        }

        public Transform templates
        {
            get
            {
                return m_templates;
            }
            set
            {
                m_templates = value;
            }
        }

        /// <summary>
        /// Same name lookup as Catalog's cloning, but the clone is activated here so it shows as
        /// soon as the page does.
        /// </summary>
        public GameObject GetObject(string objName, Transform parent)
        {
            foreach (Transform child in templates)
            {
                if (child.name == objName)
                {
                    GameObject go = Instantiate(child.gameObject) as GameObject;
                    go.name = objName;
                    go.transform.SetParent(parent, false);
                    go.SetActive(true);
                    return go;
                }
            }
            return null;
        }

        public Vector2 GetPostition(string objName)
        {
            // Find searches by name path from this page, not the whole scene; a missing child or
            // RectTransform returns zero, so content falls back to the anchor origin.
            Transform child = transform.Find(objName);
            if (child == null)
            {
                return Vector2.zero;
            }
            RectTransform rect = child.gameObject.GetComponent<RectTransform>();
            if (rect == null)
            {
                return Vector2.zero;
            }

            return rect.anchoredPosition;
        }

        public float GetHeight(string objName)
        {
            Transform child = transform.Find(objName);
            if (child == null)
            {
                // Zero height for a missing child or RectTransform, mirroring GetPostition.
                return 0.0f;
            }
            RectTransform rect = child.gameObject.GetComponent<RectTransform>();
            if (rect == null)
            {
                return 0.0f;
            }

            return rect.sizeDelta.y;
        }
    }
}
