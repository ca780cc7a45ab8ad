/*
 * Drives the row of page buttons and holds the registered buttons, the total page count and the
 * selected button. When the last button is selected and more pages exist, every button shifts up
 * and the middle one is clicked. When the first button shows a page above 1, all buttons shift
 * down by two. SetTotalNumberOfPages restores the default numbering and hides buttons past the
 * total. The previous and next actions click the button whose index is one away.
 */
using System.Collections.Generic;
using System.Linq;

public class CatalogPageController : SingletonMonoBehaviour<CatalogPageController>
{
    public List<CatalogPageButton> pages = new List<CatalogPageButton>();

    private int currentPage = 1;
    public int totalNumberOfPages = 4;
    private int maxNumberOfPageButton = 4;
    public CatalogPageButton selectedPageButton;
    
    public void CheckPageOrder()
    {
        // The test depends only on selectedPageButton, so the first pass either shifts the row and
        // breaks or the same false test repeats for every page; with no pages nothing happens.
        foreach (var page in pages)
        {
            if(selectedPageButton.isLastPage && selectedPageButton.pageIndex < totalNumberOfPages)
            {
                foreach (var pageButton in pages)
                {
                    pageButton.IncreasePageIndex();
                }
                // Needs at least one middle button, because indexing [0] on an empty list throws.
                // Clicking it re-enters CheckPageOrder, which shifts nothing more while that
                // button is flagged neither first nor last.
                pages.Where(x => x.isMiddlePage).ToList()[0].SelectButton();
                break;
            }
            else if(selectedPageButton.isFirstPage && selectedPageButton.pageIndex != 1)
            {
                foreach (var pageButton in pages)
                {
                    pageButton.DecreasePageIndex(2);
                }
                pages.Where(x => x.isMiddlePage).ToList()[0].SelectButton();
                break;
            }
        }
    }
    public void CheckPageNumber()
    {
        foreach(var page in pages)
        {
            // Example: with defaults 1–4 and a total of 2, the buttons showing 3 and 4 are hidden.
            if (page.pageIndex > totalNumberOfPages)
            {
                page.gameObject.SetActive(false);
            }
            else
            {
                page.gameObject.SetActive(true);
            }
        }
    }

    public int GetCurrentPage()
    {
        return currentPage;
    }
    public void SetCurrentPage(int newPage)
    {
        currentPage = newPage;
    }

    public void ResetAllPageButtons()
    {
        foreach(var page in pages)
        {
            page.SetDefaultPageIndex();
        }
    }

    public void SetTotalNumberOfPages(int newTotalNumberOfPages)
    {
        totalNumberOfPages = newTotalNumberOfPages;
        // Resets first so CheckPageNumber compares the default indices against the new total.
        ResetAllPageButtons();
        CheckPageNumber();
    }
    public void SetSelectedPageButton(CatalogPageButton selectedPageButton)
    {
        this.selectedPageButton = selectedPageButton;
    }
    public void SelectPreviousPage()
    {
        if(selectedPageButton == null)
        {
            pages.Where(x => x.isFirstPage).ToList()[0].btn.Select();
            return;
        }
        // On page 1 the current button is clicked again, which reloads that page.
        if (selectedPageButton.pageIndex - 1 <= 0)
        {
            selectedPageButton.SelectButton();
        }
        else
        {
            // Expects some button to show index − 1; if none does, indexing [0] throws.
            pages.Where(x => x.pageIndex == selectedPageButton.pageIndex - 1).ToList()[0].SelectButton();
        }
    }
    public void SelectNextPage()
    {
        if (selectedPageButton == null)
        {
            // With nothing selected, next clicks the first button and loads it, while previous
            // only focuses that button.
            pages.Where(x => x.isFirstPage).ToList()[0].SelectButton();
            return;
        }
        if (selectedPageButton.pageIndex + 1 > totalNumberOfPages)
        {
            selectedPageButton.SelectButton();
        }
        else
        {
            pages.Where(x => x.pageIndex == selectedPageButton.pageIndex + 1).ToList()[0].SelectButton();
        }
    }
}
