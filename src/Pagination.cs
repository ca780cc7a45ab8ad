/*
 * Steps a page index forward or back through a fixed number of items, wrapping past either end.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Pagination : MonoBehaviour
{
    public int PaginateItems(int currentActive, int pageDirection, int itemCountToPaginate)
    {
        int paginatedValue = currentActive + pageDirection;
        
        if (paginatedValue >= 0)
        {
            // Wraps past the end: index 4 plus 1 with 5 items gives 5 % 5 = 0.
            paginatedValue = paginatedValue % itemCountToPaginate;
        }
        else
        {
            // Any negative sum lands on the last index, so 0 minus 1 with 5 items gives 4.
            paginatedValue = itemCountToPaginate - 1;
        }

        return paginatedValue;
    }
}
