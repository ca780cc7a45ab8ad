/*
 * Fills four filter dropdowns from a server filter list, fetches the products that match the
 * chosen filters and search text, and lays them out page by page in a pooled catalog view. Start
 * requests the filter list. When it arrives, the dropdowns are rebuilt and a first filtered fetch
 * runs, and each dropdown change or search submit restarts that fetch. Each product fetch waits
 * until ProductApi reports its safezone check done, then keeps only products whose code appears
 * among its available safezones. Filtered results are split into pages, and ShowProductOnGivenPage
 * draws one page, while allProducts holds the full available list that GetProductData searches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using static UnityEngine.GraphicsBuffer;
using UnityEngine.Rendering;

public class AlvobexFilterApi : SingletonMonoBehaviour<AlvobexFilterApi>
{
    [Header("Filter Dropdowns")]
    public TMP_Dropdown modelTypesDropdown; //types DropDown
    public TMP_Dropdown agesDropdown; //ages DropDown
    public TMP_Dropdown activitiesDropdown; //activites DropDown
    public TMP_Dropdown certificatesDropdown; //certificates DropDown

    /// <summary>
    /// GetFiltersRequest replaces these lists with the server lists. Option i+1 in the matching
    /// dropdown maps to element i, because option 0 is the Any entry.
    /// </summary>
    [Header("Filter Items")]
    private List<ModelType> modelTypes = new List<ModelType>();
    private List<Age> ages = new List<Age>();
    private List<Activity> activites = new List<Activity>();
    private List<Certificate> certificates = new List<Certificate>();

    /// <summary>
    /// Holds the last filtered response as parsed, before the availability filter is applied.
    /// </summary>
    [Header("FilteredProduct")]
    public RootData filteredProducts;

    [Header("Other")]
    public TMP_InputField searchInput;
    public int maxProductVisible = 10;
    public int givenPage = 1;
    public Pooler productPool;
    public GameObject noResultsPanel;
    private Transform productCatalogContentParent;
    /// <summary>
    /// Maps 1-based page numbers to the products on that page. AssignProductsToPages rebuilds it on
    /// every filtered fetch.
    /// </summary>
    private Dictionary<int, List<ProductData>> productsInPages = new Dictionary<int, List<ProductData>>();

    public RootData GotProductWithCode;
    /// <summary>
    /// Holds only products that passed the availability filter. GetAllProductsRequest fills it, and
    /// GetProductData reads it.
    /// </summary>
    public RootData allProducts;
    private Coroutine getProductsCoroutine;
    private Coroutine filteredProductsCoroutine;
    /// <summary>
    /// Kept so that a restart can dispose the request still in flight. It is set back to null when
    /// the fetch completes.
    /// </summary>
    private UnityWebRequest filteredProductsRequest;

    public Dictionary<string,Texture2D> loadedTextures = new Dictionary<string, Texture2D>();
    string getFilterUrl = "catalog.example/api/getfilter";

    private void Start()
    {
        GetFilterElements();

        // All four dropdowns share one handler that ignores the new index and rereads every
        // dropdown when it builds the query.
        modelTypesDropdown.onValueChanged.AddListener(GetFilteredProductsForDropdowns);
        agesDropdown.onValueChanged.AddListener(GetFilteredProductsForDropdowns);
        certificatesDropdown.onValueChanged.AddListener(GetFilteredProductsForDropdowns);
        activitiesDropdown.onValueChanged.AddListener(GetFilteredProductsForDropdowns);
        searchInput.onSubmit.AddListener(GetFilteredProductsForSearchBar);

        // Looked up in Start, so ClearProducts and ShowProductOnGivenPage need Start to have run
        // first.
        productCatalogContentParent = SingletonMonoBehaviour<ScrollViewVisibilityChecker>.instance.modelsContent;
    }

    private void Update()
    {
        // The focus check keeps a space typed into the search field from triggering a full reload.
        if (Input.GetKeyDown(KeyCode.Space) && !searchInput.isFocused)
        {
            GetAllProducts();
        }
    }

    /// <summary>
    /// Clears the view first. If productsInPages has no entry for page, the view stays empty and
    /// the current page is left unchanged. Each product takes a pooled object, parented under the
    /// catalog content without keeping its world position. The model URL comes only from the first
    /// file in the product's list.
    /// </summary>
    public void ShowProductOnGivenPage(int page)
    {
        ClearProducts();

        ModelCatalogManager modelCatalogManager = SingletonMonoBehaviour<ModelCatalogManager>.instance;

        if (productsInPages.ContainsKey(page))
        {
            foreach (ProductData item in productsInPages[page])
            {
                GameObject poolModel = productPool.GetPooledObject();
                poolModel.transform.SetParent(productCatalogContentParent, false);

                CatalogModel catalogModel = poolModel.GetComponent<CatalogModel>();
                catalogModel.modelName = item.code;
                RectTransform rectTransform = poolModel.GetComponent<RectTransform>();
                catalogModel.id = item.id;
                catalogModel.imageUrl = item.featured_image;
                catalogModel.shouldLoadNewImage = true;

                if(item.files.Count > 0)
                {
                    catalogModel.modelURL = "https://catalog.example/" + item.files[0].file;
                }

                // The indicator turns green when the product code is already a key in the
                // downloaded models, and red otherwise.
                if (modelCatalogManager.downloadedModels.ContainsKey(catalogModel.modelName))
                {
                    catalogModel.SetDownloadImageColor(Color.green);
                }
                else
                {
                    catalogModel.SetDownloadImageColor(Color.red);
                }
            }

            CatalogPageController.instance.SetCurrentPage(page);
            SingletonMonoBehaviour<ScrollViewVisibilityChecker>.instance.LoadProductImages();
        }
    }

    public void ClearProducts()
    {
        // Returns each child of the catalog content parent to the pool.
        foreach (Transform child in productCatalogContentParent)
        {
            productPool.ReturnToPool(child.gameObject);
        }
    }

    public void GetFilteredProductsForDropdowns(int value)
    {
        RestartFilteredProductsRequest();
    }

    /// <summary>
    /// Stops the running fetch coroutine and disposes its request before starting a new fetch, so
    /// only the latest filter choice fills the catalog.
    /// </summary>
    private void RestartFilteredProductsRequest()
    {
        if (filteredProductsCoroutine != null)
        {
            StopCoroutine(filteredProductsCoroutine);
        }
        if (filteredProductsRequest != null)
        {
            filteredProductsRequest.Dispose();
            filteredProductsRequest = null;
        }

        ClearProducts();
        filteredProductsCoroutine = StartCoroutine(GetFilteredProductsRequest());
    }

    public void GetFilteredProductsForSearchBar(string value)
    {
        RestartFilteredProductsRequest();

        // Puts focus back in the search field so typing can continue after a submit.
        searchInput.Select();
    }

    public void GetAllProducts()
    {
        StartCoroutine(GetAllProductsRequest());
    }

    /// <summary>
    /// Fetches the full catalog with the English header, waits for the safezone check, and stores
    /// only available products in allProducts. On a connection or protocol error, allProducts keeps
    /// its earlier value.
    /// </summary>
    public IEnumerator GetAllProductsRequest()
    {
        string url = "catalog.example/api/main";

        UnityWebRequest request = UnityWebRequest.Get(url);
        request.SetRequestHeader("X-Auth-Key", "YOUR_X_AUTH_KEY");
        request.SetRequestHeader("lang", "en");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            string response = request.downloadHandler.text;

            RootData filteredProducts = JsonUtility.FromJson<RootData>(response);

            RootData onlyAvailableProducts = new RootData();
            onlyAvailableProducts.data = new List<ProductData>();

            // Polls every 0.25 seconds, with no time limit, until ProductApi finishes its safezone
            // check.
            while(SingletonMonoBehaviour<ProductApi>.instance.safezoneCheked == false)
            {
                yield return new WaitForSeconds(.25f);
            }

            foreach (ProductData product in filteredProducts.data)
            {
                // A product is kept when its code is among the values of availableSafezones; the
                // keys are not checked.
                if (SingletonMonoBehaviour<ProductApi>.instance.availableSafezones.ContainsValue(product.code))
                {
                    onlyAvailableProducts.data.Add(product);
                }
            }

            allProducts = onlyAvailableProducts;
        } 

        request.Dispose();
    }

    public IEnumerator GetFilteredProductsRequest()
    {
        // Index 0 is the Any option and sends an empty parameter. For example, agesDropdown.value
        // 3 sends the id of ages[2].
        string age = agesDropdown.value == 0 ? "" : ages[agesDropdown.value - 1].id.ToString();
        string type = modelTypesDropdown.value == 0 ? "" : modelTypes[modelTypesDropdown.value - 1].id.ToString(); ;
        string activity = activitiesDropdown.value == 0 ? "" : activites[activitiesDropdown.value - 1].id.ToString();
        string certificate = certificatesDropdown.value == 0 ? "" : certificates[certificatesDropdown.value - 1].id.ToString();
        // Only the search text is URL-escaped; the ids are numbers and are added as they are.
        string searchKeyWord = UnityWebRequest.EscapeURL(searchInput.text);

        string url = "catalog.example/api/filtered-product" + "?code=" + searchKeyWord + "&brand" + "&filter=" + type + "&age=" + age +
            "&certificate=" + certificate + "&activities=" + activity + "&drop" + "&witdh" + "&height";

        UnityWebRequest request = UnityWebRequest.Get(url);
        // Stored before sending so that RestartFilteredProductsRequest can dispose it.
        filteredProductsRequest = request;
        request.SetRequestHeader("X-Auth-Key", "YOUR_X_AUTH_KEY");
        // The lang header is en for English and tr for every other language.
        if (LocalizationManager.instance.currentLanguage == CurrentLanguage.English)
        {
            request.SetRequestHeader("lang", "en");
        }
        else
        {
            request.SetRequestHeader("lang", "tr");
        }

        yield return request.SendWebRequest();

        if(request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            string response = request.downloadHandler.text;

            filteredProducts = JsonUtility.FromJson<RootData>(response);

            RootData onlyAvailableProducts = new RootData();
            onlyAvailableProducts.data = new List<ProductData>();

            while (SingletonMonoBehaviour<ProductApi>.instance.safezoneCheked == false)
            {
                yield return new WaitForSeconds(.25f);
            }

            foreach (ProductData product in filteredProducts.data)
            {
                if (SingletonMonoBehaviour<ProductApi>.instance.availableSafezones.ContainsValue(product.code))
                {
                    onlyAvailableProducts.data.Add(product);
                }
            }

            // After paging, the total is set from productsInPages.Count and the first page button
            // is selected. The first page is drawn only when something is available; otherwise the
            // view stays cleared from the restart.
            AssignProductsToPages(onlyAvailableProducts);

            CatalogPageController.instance.SetTotalNumberOfPages(productsInPages.Count);
            // CatalogPageController.pages must contain a page with isFirstPage set, or indexing
            // the empty list throws.
            CatalogPageController.instance.pages.Where(x => x.isFirstPage).ToList()[0].SelectButton();

            if (onlyAvailableProducts.data.Count > 0)
            {
                ShowProductOnGivenPage(1);
                // The images are loaded again after a 0.25 second wait.
                yield return new WaitForSeconds(.25f);
                SingletonMonoBehaviour<ScrollViewVisibilityChecker>.instance.LoadProductImages();
            }
        }

        // Runs after both success and error, so allProducts is fetched whenever it is still empty.
        if(allProducts.data.Count <= 0)
        {
            GetAllProducts();
        }

        request.Dispose();
        filteredProductsRequest = null;

        // Keeps focus in the search field only when it holds text.
        if(searchInput.text != string.Empty)
        {
            searchInput.Select();
        }
    }

    /// <summary>
    /// Walks the products once, closing a page when it reaches maxProductVisible items or when it
    /// holds all products not yet assigned. Example with maxProductVisible 10 and 23 products:
    /// items 1 to 10 form page 1 with 13 left, and items 11 to 20 form page 2 with 3 left. At item
    /// 23 the buffer count of 3 equals the 3 left, so page 3 holds 3 items. With 4 products the
    /// first test fails because 4 is under 10, and page 1 closes at item 4.
    /// </summary>
    private void AssignProductsToPages(RootData products)
    {
        productsInPages.Clear();

        int page = 1;
        // Counts the items in the current page. It is reset to 0 on each close and raised back to
        // 1 by the increment at the end of the loop.
        int maxProductOnPage = 1;
        var currentPageProducts = new List<ProductData>();
        int productCount = products.data.Count;

        foreach (var product in products.data)
        {
            currentPageProducts.Add(product);

            if (products.data.Count >= maxProductVisible && maxProductOnPage == maxProductVisible)
            {
                productsInPages.Add(page, new List<ProductData>(currentPageProducts));
                currentPageProducts.Clear();
                maxProductOnPage = 0;
                productCount -= maxProductVisible;
                page++;
            }
            else if (currentPageProducts.Count == productCount)
            {
                productsInPages.Add(page, new List<ProductData>(currentPageProducts));
                productCount -= currentPageProducts.Count;
                currentPageProducts.Clear();

                maxProductOnPage = 0;
            }
            maxProductOnPage++;
        }
        // In the 23-product example this passes 3. GetFilteredProductsRequest then sets the total
        // again from productsInPages.Count.
        CatalogPageController.instance.SetTotalNumberOfPages(page);
    }

    public void GetFilterElements() 
    {
        StartCoroutine(GetFiltersRequest());
    }

    /// <summary>
    /// Requests the filter lists in the current language, replaces the four lists, rebuilds the
    /// dropdowns and starts the first filtered fetch. On an error the dropdowns are left as they
    /// were.
    /// </summary>
    public IEnumerator GetFiltersRequest()
    {
        UnityWebRequest request = UnityWebRequest.Get(getFilterUrl);
        request.SetRequestHeader("X-Auth-Key", "YOUR_X_AUTH_KEY");
        if (LocalizationManager.instance.currentLanguage == CurrentLanguage.English)
        {
            request.SetRequestHeader("lang", "en");
        }
        else
        {
            request.SetRequestHeader("lang", "tr");
        }

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            string response = request.downloadHandler.text;

            // Parsed with Json.NET, while product responses go through JsonUtility.
            RootFilterDropdown responseAsRootFilterObject = JsonConvert.DeserializeObject<RootFilterDropdown>(response);

            modelTypes.Clear();
            ages.Clear();
            activites.Clear();
            certificates.Clear();

            modelTypes = responseAsRootFilterObject.data.filters;
            ages = responseAsRootFilterObject.data.ages;
            activites = responseAsRootFilterObject.data.activites;
            certificates = responseAsRootFilterObject.data.certificates;

            AddFilterElementsToDropdowns();
            // Starts the first filtered fetch with every filter at its Any option.
            GetFilteredProductsForDropdowns(0);

            yield return new WaitForSeconds(.25f);

            SingletonMonoBehaviour<ScrollViewVisibilityChecker>.instance.LoadProductImages();
        }

        request.Dispose();
    }

    /// <summary>
    /// Leaves the dropdown with a single selected option at index 0, reading "Any" in English and
    /// "Hepsi" otherwise. Filter items are appended after it, which is why the filter lookups
    /// subtract 1.
    /// </summary>
    public void ResetDropdown(TMP_Dropdown dropdown, CurrentLanguage currentLanguage) 
    {
        dropdown.ClearOptions();

        TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData();
        if (currentLanguage == CurrentLanguage.English) 
        {
            data.text = "Any";
        }
        else
        {
            data.text = "Hepsi";
        }
        dropdown.options.Add(data);

        dropdown.value = 0;
        dropdown.RefreshShownValue();
    }

    public void AddFilterElementsToDropdowns()
    {
        CurrentLanguage currentLanguage = LocalizationManager.instance.currentLanguage;

        ResetDropdown(modelTypesDropdown, currentLanguage);
        ResetDropdown(agesDropdown, currentLanguage);
        ResetDropdown(activitiesDropdown, currentLanguage);
        ResetDropdown(certificatesDropdown, currentLanguage);

        foreach (var item in modelTypes)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = item.meta.name;
            modelTypesDropdown.options.Add(option);
        }

        foreach (var item in ages)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = item.meta.name;
            agesDropdown.options.Add(option);
        }
        foreach (var item in activites)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = item.meta.name;
            activitiesDropdown.options.Add(option);
        }
        // Certificates take their label from name, while the other three lists use meta.name.
        foreach (var item in certificates)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = item.name;
            certificatesDropdown.options.Add(option);
        }

        certificatesDropdown.value = 0;
        activitiesDropdown.value = 0;
        modelTypesDropdown.value = 0;
        agesDropdown.value = 0;
    }

    /// <summary>
    /// Looks up products by code with every other filter empty and always in English, storing the
    /// result in GotProductWithCode. When more than one entry comes back, only exact code matches
    /// are kept. A single entry is kept even if its code differs.
    /// </summary>
    public IEnumerator GetProductWithCode(string code)
    {
        string url = "catalog.example/api/filtered-product" + "?code=" + code + "&brand" + "&filter"  + "&age" +
            "&certificate"  + "&activities"  + "&drop" + "&witdh" + "&height";

        UnityWebRequest request = UnityWebRequest.Get(url);
        request.SetRequestHeader("X-Auth-Key", "YOUR_X_AUTH_KEY");
        request.SetRequestHeader("lang", "en");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            string response = request.downloadHandler.text;

            GotProductWithCode = JsonUtility.FromJson<RootData>(response);
            if(GotProductWithCode.data.Count > 1)
            {
                UpdateProductWithCode(code);
            }
        }

        request.Dispose();
    }

    /// <summary>
    /// Redraws the page that CatalogPageController reports as current, using productsInPages
    /// without a new request.
    /// </summary>
    public void UpdateCatalogProducts() 
    {
        ShowProductOnGivenPage(CatalogPageController.instance.GetCurrentPage());
    }

    private void UpdateProductWithCode(string code)
    {
        List<ProductData> filteredProducts = new List<ProductData>();
        foreach(ProductData product in GotProductWithCode.data)
        {
            if(product.code == code)
            {
                filteredProducts.Add(product);
            }
        }
        GotProductWithCode.data = filteredProducts;
    }

    /// <summary>
    /// Returns the first product in allProducts whose code equals productName, ignoring case.
    /// Returns null when no product matches or the list is empty. Every code that is checked is
    /// written to the log.
    /// </summary>
    public ProductData GetProductData(string productName) 
    {
        if (allProducts.data.Count <= 0) return null;

        foreach(ProductData productData in allProducts.data)
        {
            Debug.Log(productData.code);
            if(string.Compare(productData.code, productName, System.StringComparison.OrdinalIgnoreCase) == 0) 
            {
                return productData;
            }
        }
        return null;
    }
}
