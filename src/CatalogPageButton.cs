/*
 * One numbered button in a fixed row of page buttons. Each button registers with
 * CatalogPageController on Start and shows its pageIndex. A click loads that page, makes the
 * button the selected one, and lets the controller slide the row when the first or last button is
 * picked. IncreasePageIndex and DecreasePageIndex renumber the button as the row slides.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class CatalogPageButton : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI pageText;        
    public Button btn;
    public int pageIndex;
    public bool isLastPage;
    public bool isFirstPage;
    public bool isMiddlePage;
    public int defaultPageIndex;

    private void Start()
    {
        // Remembers the inspector index so SetDefaultPageIndex can restore it when the page total
        // changes.
        defaultPageIndex = pageIndex;
        btn = GetComponent<Button>();
        btn.onClick.AddListener(SelectButton);
        SingletonMonoBehaviour<CatalogPageController>.instance.pages.Add(this);
    }

    public void SetDefaultPageIndex()
    {
        AssignButtonPageIndex(defaultPageIndex);
    }

    public void AssignButtonPageIndex(int newIndex)
    {
        pageIndex = newIndex;
        pageText.text = pageIndex.ToString();
    }

    public void SelectButton()
    {
        // Index 0 skips loading products, but the button is still selected and the page order is
        // still checked.
        if (pageIndex != 0)
        {
            SingletonMonoBehaviour<AlvobexFilterApi>.instance.ShowProductOnGivenPage(pageIndex);
        }
        btn.Select();
        SingletonMonoBehaviour<CatalogPageController>.instance.SetSelectedPageButton(this);
        SingletonMonoBehaviour<CatalogPageController>.instance.CheckPageOrder();
        SingletonMonoBehaviour<ModelCatalogManager>.instance.DeselectSelectedItem();

    }

    public bool IsLastPage()
    {
        return isLastPage;
    }

    public bool IsFirstPage()
    {
        return isFirstPage;
    }

    public bool IsMiddlePage()
    {
        return isMiddlePage;
    }

    public void IncreasePageIndex()
    {
        int totalPageNumber = SingletonMonoBehaviour<CatalogPageController>.instance.totalNumberOfPages;
        gameObject.SetActive(true);
        // With 10 pages, 4 becomes 6 and 8 becomes 10. For 9, a step of 2 gives 11 and a step of 1
        // gives 10, which is not below 10, so the button hides and keeps showing 9.
        if (pageIndex + 2 <= totalPageNumber)
        {
            pageIndex += 2;
        }
        else if(pageIndex + 1 < totalPageNumber)
        {
            pageIndex++;
        }
        else
        {
            gameObject.SetActive(false);
        }
        pageText.text = pageIndex.ToString();
    }
    public void DecreasePageIndex(int decreaseValue)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            pageIndex += 2;
        }
        pageIndex -= decreaseValue;
        pageText.text = pageIndex.ToString();
    }
}
