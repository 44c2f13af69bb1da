/*
 * Builds the store's scroll list from StoreManager items, creating one row per item from the
 * prefab that matches its type: in-app purchase, rewarded ad, timed reward or game mode. Refresh
 * clears both the list and the item cache, gathers items for the given flags, or all items when
 * flags is null, and adds each row that could be bound. Start fills the list only while
 * _storeItems is still empty. A timed-reward row calls CloseTimedRewardItem when its reward is
 * destroyed, and that row is removed and destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Purchasing;

[RequireComponent(typeof(ScrollList))]
public class StoreList : MonoBehaviour
{
    public IapListItem iapPrefab;
    public RewardedAdListItem rewardedAdPrefab;
    public RewardListItem timedRewardPrefab;
    public GameModeListItem gameModePrefab;


    private ScrollRect _scrollRect;
    private ScrollList _scrollList;

    private List<StoreItem> _storeItems = new List<StoreItem>();

    void Start()
    {
        if (_storeItems.Count == 0)
            Refresh(null);
    }

    void InitProperties()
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

    public void Refresh(List<string> flags)
    {
        InitProperties();

        // Both are cleared so that repeated calls rebuild the list rather than append to it;
        // StoreManager refills _storeItems below.
        _scrollList.Clear();
        _storeItems.Clear();

        // If flags are specified, append items that match any of those flags
        if (flags != null)
        {
            // Each flag's items are appended, in flag order, into the same list.
            for (int i = 0; i < flags.Count; i++)
                StoreManager.Instance.GetItemsWithFlag(flags[i], _storeItems);
        }
        // If no flags, use all items
        else
        {
            StoreManager.Instance.GetItemsWithFlag(null, _storeItems);
        }

        for (int i = 0; i < _storeItems.Count; i++)
        {
            ScrollListItem scrollItem = null;
            if (_storeItems[i].Type == StoreItem.ItemType.InAppPurchase)
            {
                InAppProduct product = InAppPurchaseManager.Instance.FindProduct(_storeItems[i].InAppPurchaseId);
                // A product that InAppPurchaseManager can't find gets no row.
                if (product != null)
                {
                    IapListItem iapItem = Instantiate(iapPrefab);
                    iapItem.SetProduct(product);
                    scrollItem = iapItem;
                }
            }
            else if (_storeItems[i].Type == StoreItem.ItemType.RewardedAd)
            {
                RewardedAdListItem rewardedAdItem = Instantiate(rewardedAdPrefab);
                rewardedAdItem.SetRewardedAdId( _storeItems[i].RewardedAdId);
                scrollItem = rewardedAdItem;
            }
            else if (_storeItems[i].Type == StoreItem.ItemType.TimedReward)
            {
                RewardListItem timedRewardItem = Instantiate(timedRewardPrefab);
                RewardInstance rewardInstance = RewardManager.Instance.GetRewardInstance(_storeItems[i].TimedRewardId);
                // A row is added only if RewardManager has an instance for this id.
                if (rewardInstance != null)
                {
                    timedRewardItem.SetRewardInstance(rewardInstance);
                    scrollItem = timedRewardItem;
                }
            }
            else if (_storeItems[i].Type == StoreItem.ItemType.GameMode)
            {
                GameModeListItem gameModeItem = Instantiate(gameModePrefab);
                // Game mode rows are added with no data bound to them.
                scrollItem = gameModeItem;
            }

            if (scrollItem != null)
            {
                _scrollList.AddItem(scrollItem);
            }
        }

        // The scroll position is set to zero here, while StatsList and VehicleGrid use (0, 1).
        _scrollList.SetScrollPos(Vector2.zero);
    }

    public void CloseTimedRewardItem(RewardListItem timedRewardItem)
    {
        // Clearing the instance first unsubscribes the row from the reward's signals before the
        // row is destroyed.
        timedRewardItem.SetRewardInstance(null);
        _scrollList.RemoveItem(timedRewardItem);

        Destroy(timedRewardItem.gameObject);
    }
}
