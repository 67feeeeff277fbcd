/*
 * Builds a paged catalog UI by cloning named template children into a page list, then shows one
 * page at a time. Init reads the shop properties and may add a filter component by type name. It
 * then appends pages in a fixed order: optional cover, optional brand selector with each brand's
 * item pages, category selector with each category's item pages, then optional search page.
 * AddPage registers every page, and the pageIndex setter clamps navigation, updates the prev/next
 * buttons and activates only the current page. GM UI events drive paging, including jumps to
 * indices remembered while building.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;
using static JALVIVIK.DirtyRace.Shop;

namespace JALVIVIK.DirtyRace
{
    public class Catalog : MonoBehaviour
    {
        public Transform pagesContainter;
        /// <summary>
        /// Container of template objects looked up by exact child name; OnEnable hides it so only
        /// clones are ever seen.
        /// </summary>
        public Transform templates;
        public GameObject gotoBrandsIcon;
        public Button nextPage;
        public Image nextPageIcon;
        public Button prevPage;
        public Image prevPageIcon;

        [HideInInspector]
        public List<Brand> brands;
        [HideInInspector]
        public List<Category> categories;

        [HideInInspector]
        public float priceFactor = 1.0f;

        /// <summary>
        /// Pages in display order; a page's position here is its index for pageIndex, and AddPage
        /// shows it as position + 1.
        /// </summary>
        private List<GameObject> pages = new List<GameObject>();

        private CatalogFilter catalogFilter;

        private int m_pageIndex;
        /// <summary>
        /// Jump targets recorded while Init builds pages; euroa and wheels stay -1 when no such
        /// page is built, which makes their jump events do nothing.
        /// </summary>
        private int brandsPageIndex;
        private int categoriesPageIndex;
        private int euroaPageIndex = -1;
        private int wheelsPageIndex = -1;

        public int pageIndex
        {
            get { return m_pageIndex; }
            // Clamps into 0..pages.Count-1 (e.g. 7 with 5 pages becomes 4), disables and fades to
            // 30% alpha the prev button on the first page and the next button on the last, then
            // refreshes visibility.
            set
            {
                m_pageIndex = value;

                if (m_pageIndex < 0)
                {
                    m_pageIndex = 0;
                }
                else if (m_pageIndex >= pages.Count)
                {
                    m_pageIndex = pages.Count - 1;
                }

                if (pageIndex == 0)
                {
                    prevPage.interactable = false;
                    prevPageIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
                }
                else
                {
                    prevPage.interactable = true;
                    prevPageIcon.color = Color.white;
                }

                if (m_pageIndex >= pages.Count - 1)
                {
                    nextPage.interactable = false;
                    nextPageIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
                }
                else
                {
                    nextPage.interactable = true;
                    nextPageIcon.color = Color.white;
                }

                UpdateCatalog();
            }
        }

        private void OnEnable()
        {
            templates.gameObject.SetActive(false);
            // Subscribed only while enabled; OnDisable removes the same handler so a disabled
            // catalog ignores UI events.
            GM.OnUIEvent += ProcessUIEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        /// <summary>
        /// Every jump goes through the pageIndex setter, so out-of-range values are clamped;
        /// unknown event names are ignored.
        /// </summary>
        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "catalog_next_page":
                    pageIndex++;
                    break;

                case "catalog_prev_page":
                    pageIndex--;
                    break;

                case "catalog_search":
                    // Jumps to the last page, which is the search page whenever Init found a
                    // Search template.
                    pageIndex = pages.Count - 1;
                    break;

                case "catalog_goto_page":
                    int page = 0;
                    // Data is a 0-based page index, matching the firstPage values this class
                    // passes to SetPages; non-numeric data leaves the page unchanged.
                    if (int.TryParse(data, out page))
                    {
                        pageIndex = page;
                    }
                    break;

                case "catalog_wheels":
                    if (wheelsPageIndex != -1)
                    {
                        pageIndex = wheelsPageIndex;
                    }
                    break;

                case "catalog_euroa":
                    if (euroaPageIndex != -1)
                    {
                        pageIndex = euroaPageIndex;
                    }
                    break;

                case "catalog_brands":
                    pageIndex = brandsPageIndex;
                    break;

                case "catalog_categories":
                    pageIndex = categoriesPageIndex;
                    break;
            }
        }

        /// <summary>
        /// Order matters: each remembered index is read as pages.Count just before its page is
        /// appended, so reordering these steps shifts every jump target.
        /// </summary>
        public void Init(ShopProperties properties)
        {            
            priceFactor = properties.priceFactor;
            brands = properties.brands;
            categories = properties.categories;

            if (!string.IsNullOrEmpty(properties.filter))
            {
                // The filter string names a CatalogFilter subclass in this namespace, e.g.
                // CatalogFilterBurnuNoordu; it becomes a component here and is later passed to
                // shop queries and to the search page.
                catalogFilter = (CatalogFilter)gameObject.AddComponent(System.Type.GetType("JALVIVIK.DirtyRace." + properties.filter));
            }

            foreach (Brand brand in brands)
            {
                // Every brand is handed to the shop before any item query below.
                GM.Instance.Shop.ParseBrand(brand);
            }

            // Optional catalog cover page
            CreateExtraPage(properties.catalogCover);

            GameObject extraPage = null;

            // If brand pages enabled first page (after cover) must be select brand page
            gotoBrandsIcon.SetActive(properties.catalogBrandPages);
            if (properties.catalogBrandPages)
            {
                // The selector is the next page appended, so its index equals the current count.
                brandsPageIndex = pages.Count;

                CatalogPageBrands brandSelector = CreateBrandSelector();
                if (brandSelector != null)
                {
                    // Brand item pages are only built when the selector page exists and carries a
                    // CatalogPageBrands component.
                    CreateBrandItems(brandSelector);
                }
            }

            // Category selector is always enabled
            categoriesPageIndex = pages.Count;

            CatalogPageCategories catSelector = CreateCategorySelector();
            CreateCategoryItems(catSelector);

            // Search page is optional and comes after the category pages
            extraPage = GetObject("Search", pagesContainter);
            if (extraPage != null)
            {
                CatalogPageSearch pageSearch = extraPage.GetComponent<CatalogPageSearch>();
                if (pageSearch != null)
                {
                    pageSearch.filter = catalogFilter;
                }
                AddPage(extraPage);
            }

            // Display first page
            pageIndex = 0;
        }

        private void UpdateCatalog()
        {
            for (int i = 0; i < pages.Count; i++)
            {
                // Exactly one page is active; with an out-of-range index none would be.
                pages[i].SetActive(i == pageIndex);
            }
        }

        public void CreateExtraPage(string page)
        {
            // Adds a page only when a template of that exact name exists, so covers such as
            // Brand_<name> are optional per brand.
            if (IsTemplateExists(page))
            {
                GameObject extraPage = GetObject(page, pagesContainter);
                if (extraPage != null)
                {
                    AddPage(extraPage);
                }
            }
        }

        public CatalogPageBrands CreateBrandSelector()
        {
            GameObject extraPage = GetObject("BrandSelector", pagesContainter);
            if (extraPage == null)
            {
                return null;
            }

            // The page is kept even when it lacks a CatalogPageBrands component; only the returned
            // selector is then null.
            AddPage(extraPage);

            CatalogPageBrands brandSelector = extraPage.GetComponent<CatalogPageBrands>();
            if (brandSelector == null)
            {
                return null;
            }

            brandSelector.Init(brands);

            return brandSelector;
        }

        public CatalogPageCategories CreateCategorySelector()
        {
            GameObject extraPage = GetObject("CategorySelector", pagesContainter);
            if (extraPage == null)
            {
                return null;
            }

            AddPage(extraPage);

            CatalogPageCategories catSelector = extraPage.GetComponent<CatalogPageCategories>();
            if (catSelector == null)
            {
                return null;
            }

            catSelector.Init(categories);

            return catSelector;
        }

        private void AddPage(GameObject page)
        {
            pages.Add(page);
            CatalogPage catalogPage = page.GetComponent<CatalogPage>();
            if (catalogPage != null)
            {
                // Set after Add, so the label is 1-based, e.g. the third page shows 3; pages
                // without a CatalogPage component are kept but unnumbered.
                catalogPage.pageNumber = pages.Count;
                catalogPage.templates = templates;
                catalogPage.catalog = this;
            }
        }


        /// <summary>
        /// buttonCount rises once per built brand section, and the second Euroa brand is skipped
        /// exactly as CatalogPageBrands.Init skips it, so button i matches section i.
        /// </summary>
        private void CreateBrandItems(CatalogPageBrands selector)
        {
            bool euroaDone = false;
            int buttonCount = 0;

            for (int i = 0; i < brands.Count; i++)
            {
                Brand brand = brands[i];
                ShopItem[] brandItems;

                // Special behaviour: display both Euro A items in one separate page; skip second brand page
                if (brand == Brand.Euroa1 || brand == Brand.Euroa2)
                {
                    if (euroaDone)
                    {
                        continue;
                    }

                    euroaDone = true;
                    // Both Euroa brands are fetched in one query and share one section; its index
                    // is the section's first page, cover included.
                    brandItems = GM.Instance.Shop.GetItemsByBrand(catalogFilter, false, new Brand[] { Brand.Euroa1, Brand.Euroa2 });
                    euroaPageIndex = pages.Count;
                }
                else
                {
                    brandItems = GM.Instance.Shop.GetItemsByBrand(catalogFilter, true, new Brand[] { brand });
                }

                // Optional cover / extra page for the brand
                int firstBrandPage = pages.Count + 1; // 1-based

                string extraCover = "Brand_" + brand.ToString();
                CreateExtraPage(extraCover);

                Category lastCat = Category.None;
                // A fresh page is started whenever the current one has no room; each new page
                // receives the category of the last item placed.
                CatalogPageItems page = AddItemPage(brand.ToString(), lastCat.ToString());

                foreach (ShopItem item in brandItems)
                {
                    if (!page.HasSpaceForItem(item, true))
                    {
                        page = AddItemPage(brand.ToString(), lastCat.ToString());
                    }
                    page.AddItem(item, true);
                    lastCat = item.category;
                }

                // Save position and page number of each brand button
                int lastBrandPage = pages.Count; // 1-based
                // Label such as "5-7" for a brand spanning pages 5 to 7, or just "5" for a single
                // page.
                string lastPages = firstBrandPage == lastBrandPage ?
                    firstBrandPage.ToString() :
                    string.Format("{0}-{1}", firstBrandPage, lastBrandPage);

                selector.SetPages(buttonCount, firstBrandPage - 1, lastPages); // FirstBrandPage to index -1
                buttonCount++;
            }
        }


        /// <summary>
        /// Create a catalog pages for each item category 
        /// </summary>
        private void CreateCategoryItems(CatalogPageCategories selector)
        {
            // Unlike brands, categories have no cover, and the first item page is added before its
            // number is read.
            for (int i = 0; i < categories.Count; i++)
            {
                Category category = categories[i];

                VComponent lastType = VComponent.None;
                CatalogPageItems page = AddItemPage(category.ToString(), lastType.ToString());

                int firstCategoryPage = pages.Count; // 1-based

                if (category == Category.Wheel)
                {
                    // 0-based index of the first wheel item page, used by the catalog_wheels jump.
                    wheelsPageIndex = pages.Count - 1;
                }

                // Items come ordered by type, so lastType changes only at type boundaries and is
                // passed to each new page.
                ShopItem[] items = GM.Instance.Shop.GetItemsByCategory(catalogFilter, category, OrderBy.TYPE, ref brands);
                foreach (ShopItem item in items)
                {
                    if (!page.HasSpaceForItem(item, false))
                    {
                        page = AddItemPage(category.ToString(), lastType.ToString());
                    }
                    page.AddItem(item, false);
                    lastType = item.type;
                }

                // Save position and page number of each category button
                int lastCategoryPage = pages.Count; // 1-based
                string lastPages = firstCategoryPage == lastCategoryPage ?
                    firstCategoryPage.ToString() :
                    string.Format("{0}-{1}", firstCategoryPage, lastCategoryPage);
                selector.SetPages(i, firstCategoryPage - 1, lastPages); // FirstCategoryPage to index -1
            }
        }

        private CatalogPageItems AddItemPage(string header, string lastCategory)
        {
            GameObject page = GetObject("Items", pagesContainter);
            // The clone is renamed per header, e.g. Items_Tire, so its pages are told apart in the
            // hierarchy.
            page.name = "Items_" + header;
            AddPage(page);

            CatalogPageItems catalogPage = page.GetComponent<CatalogPageItems>();
            catalogPage.InitPage(header, lastCategory);

            return catalogPage;
        }

        private GameObject GetObject(string pageName, Transform parent)
        {
            // Clones the first child whose name matches; SetParent with false keeps the template's
            // local layout, and the clone keeps the template's own active flag until UpdateCatalog
            // sets visibility.
            foreach (Transform child in templates)
            {
                if (child.name == pageName)
                {
                    GameObject go = Instantiate(child.gameObject) as GameObject;
                    go.name = pageName;
                    go.transform.SetParent(parent, false);
                    return go;
                }
            }
            return null;
        }

        private bool IsTemplateExists(string pageName)
        {
            foreach (Transform child in templates)
            {
                if (child.name == pageName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
