/*
 * Fills the attached scroll list at start with one row per product from the purchase manager, then
 * resets the scroll position. Each row is instantiated from the prefab and given its product
 * before it is added.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

[RequireComponent(typeof(ScrollRect), typeof(ScrollList))]
public class IapList : MonoBehaviour
{
    public IapListItem itemPrefab;

    private List<InAppProduct> _products;

    private ScrollRect _scrollRect;
    private ScrollList _scrollList;

    // Use this for initialization
    void Start()
    {
        InitProperties();

        if (itemPrefab != null)
        {
            // The list is cleared before the product rows are added.
            _scrollList.Clear();

            _products = InAppPurchaseManager.Instance.Products;
            for (int i = 0; i < _products.Count; i++)
            {
                IapListItem item = Instantiate(itemPrefab);
                item.SetProduct(_products[i]);
                _scrollList.AddItem(item);
            }
        }

        // This runs even without a prefab, so the scroll position is reset either way.
        _scrollList.SetScrollPos(Vector2.zero);
    }

    /// <summary>
    /// Both components are looked up once, on first use; RequireComponent puts them on this object.
    /// </summary>
    private void InitProperties()
    {
        if (_scrollRect == null)
        {
            _scrollRect = GetComponent<ScrollRect>();
        }
        if (_scrollList == null)
        {
            _scrollList = GetComponent<ScrollList>();
        }
    }
}
