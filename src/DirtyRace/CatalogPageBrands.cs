/*
 * Lays out one button per brand on the brand selector page in a grid, with each button's logo and
 * localized name. Init builds the buttons in brand order, merging the two Euroa brands into one.
 * Catalog then calls SetPages with the same index order to fill each button's page label and the
 * first page index it jumps to.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class CatalogPageBrands : CatalogPage
    {
        [Header("Sprite references")]
        public Sprite brandWalea;
        public Sprite brandWanja;
        public Sprite brandButhanbang;
        public Sprite brandJingu;
        public Sprite brandNarnoo;
        public Sprite brandMagura;
        public Sprite brandPanania;
        public Sprite brandEuroa;
        public Sprite brandCamira;
        public Sprite brandKanji;
        public Sprite brandGeneric;

        /// <summary>
        /// Buttons per row before the layout wraps to the next line.
        /// </summary>
        public int itemsPerRow = 4;

        /// <summary>
        /// Button order matches the brand list minus the second Euroa entry, which is the index
        /// SetPages expects.
        /// </summary>
        private List<GameObject> buttons = new List<GameObject>();

        private void OnEnable()
        {
        }

        public void Init(List<Brand> brands)
        {
            // Layout starts at the position of the BrandSelector_Item_First marker, or at zero if
            // it is missing.
            Vector2 nextPos = GetPostition("BrandSelector_Item_First");

            bool euroaDone = false;
            int items = 0;
            foreach (Brand b in brands)
            {
                // Only the first Euroa brand met gets a button; its logo and name cover both.
                if (b == Brand.Euroa1 || b == Brand.Euroa2)
                {
                    if (euroaDone)
                    {
                        continue;
                    }
                    euroaDone = true;
                }

                GameObject button = GetObject("BrandSelector_Item", transform);
                button.SetActive(true);
                buttons.Add(button);

                RectTransform rect = button.GetComponent<RectTransform>();
                rect.anchoredPosition = nextPos;

                Image[] images = button.GetComponentsInChildren<Image>();
                foreach (Image im in images)
                {
                    if (im.name == "Button_Cover_Brand")
                    {
                        UpdateBrandImage(im, b);
                    }
                }

                Text[] txts = button.GetComponentsInChildren<Text>();
                foreach (Text t in txts)
                {
                    if (t.name == "Text_Name")
                    {
                        if (b == Brand.Euroa1 || b == Brand.Euroa2)
                        {
                            // Euroa shares one key; other brands use vcomp.brand.<name>, resolved
                            // through i18n.
                            t.text = "vcomp.brand.Euroa".i18n();
                        }
                        else
                        {
                            t.text = string.Format("vcomp.brand.{0}", b.ToString()).i18n();
                        }
                    }
                }

                // Steps right by one button width and wraps after itemsPerRow buttons, e.g. width
                // 100, height 50 and 4 per row: after the 4th button x moves back by 400 and y
                // drops by 50.
                nextPos.x += rect.sizeDelta.x;
                items++;

                if (items == itemsPerRow)
                {
                    nextPos.x -= rect.sizeDelta.x * itemsPerRow;
                    nextPos.y -= rect.sizeDelta.y;
                    items = 0;
                }
            }
        }

        public void SetPages(int index, int firstPage, string pages)
        {
            // Out-of-range indices are ignored, e.g. when the selector built fewer buttons than
            // sections.
            if (index < 0 || index >= buttons.Count)
            {
                return;
            }

            GameObject button = buttons[index];

            Text[] texts = button.GetComponentsInChildren<Text>();
            foreach (Text txt in texts)
            {
                if (txt.name == "Text_PageNum")
                {
                    txt.text = pages;
                }
            }

            ButtonHelper helper = button.GetComponentInChildren<ButtonHelper>();
            if (helper != null)
            {
                // Stores the 0-based first page as the button's data string.
                helper.data = firstPage.ToString();
            }
        }

        private void UpdateBrandImage(Image image, Brand brand)
        {
            // Any brand without a case here keeps the template's sprite.
            switch (brand)
            {
                case Brand.Walea: image.sprite = brandWalea; break;
                case Brand.Wanja: image.sprite = brandWanja; break;
                case Brand.Buthanbang: image.sprite = brandButhanbang; break;
                case Brand.Narnoo: image.sprite = brandNarnoo; break;
                case Brand.Jingu: image.sprite = brandJingu; break;
                case Brand.Magura: image.sprite = brandMagura; break;
                case Brand.Panania: image.sprite = brandPanania; break;
                case Brand.Camira: image.sprite = brandCamira; break;
                case Brand.Kanji: image.sprite = brandKanji; break;

                case Brand.Euroa1:
                case Brand.Euroa2: image.sprite = brandEuroa; break;

                case Brand.None: image.sprite = brandGeneric; break;
            }
        }
    }
}
