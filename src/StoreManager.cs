/*
 * Loads store entries from a CSV text asset at Start and lets callers filter them by flag. Each
 * parsed row becomes one StoreItem, built from its Id, Type, InAppPurchase, RewardedAd,
 * TimedReward and Flags columns. Flags holds a comma-separated list.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

[Serializable]
public class StoreItem {

    [SerializeField] string _id;
    [SerializeField] ItemType _type;
    [SerializeField] string _inAppPurchaseId;
    [SerializeField] string _rewardedAdId;
    [SerializeField] string _timedRewardId;
    [SerializeField] List<string> _flags = new List<string>();

    // Constructor
    public StoreItem(Dictionary<string, string> row) {
        _id = row["Id"];
        // The cell must exactly match an ItemType name, or Enum.Parse throws.
        _type = (StoreItem.ItemType)Enum.Parse(typeof(StoreItem.ItemType), row["Type"]);
        _inAppPurchaseId = row["InAppPurchase"];
        _rewardedAdId = row["RewardedAd"];
        _timedRewardId = row["TimedReward"];

        // Split keeps empty pieces and spaces. An empty cell therefore stores one empty flag, and
        // "A, B" stores " B" with its leading space.
        string[] flags = row["Flags"].Split(',');
        for (int ix = 0; ix < flags.Length; ix++) {
            _flags.Add(flags[ix]);
        }
    }

    // Properties
    public string Id { get { return _id; } }
    public ItemType Type { get { return _type; } }
    public string InAppPurchaseId { get { return _inAppPurchaseId; } }
    public string RewardedAdId { get { return _rewardedAdId; } }
    public string TimedRewardId { get { return _timedRewardId; } }

    public bool HasFlag(string flag) {
        return _flags.Contains(flag);
    }

    public enum ItemType {
        InAppPurchase,
        RewardedAd,
        TimedReward,
        GameMode
    }
}

public class StoreManager : SingletonBehaviour<StoreManager> {

    public TextAsset cvsStoreItems;
    [SerializeField] List<StoreItem> _items = new List<StoreItem>();

    public List<StoreItem> AllItems { get { return _items; } }

    void Start() {
        LoadItems();
    }

    private void LoadItems() {
        List<Dictionary<string, string>> parsedCsv = new List<Dictionary<string, string>>();
        // New items are appended to whatever the serialized list already holds.
        CSVTools.ParseCSV(cvsStoreItems.text, parsedCsv);

        for (int ix = 0; ix < parsedCsv.Count; ix++) {
            StoreItem storeItem = new StoreItem(parsedCsv[ix]);
            _items.Add(storeItem);
        }
    }

    /// <summary>
    /// Appends to the caller's list without clearing it. A null or empty flag matches every item.
    /// </summary>
    public void GetItemsWithFlag(string flag, List<StoreItem> items) {
        for (int ix = 0; ix < _items.Count; ix++) {
            if (string.IsNullOrEmpty(flag) || _items[ix].HasFlag(flag)) {
                items.Add(_items[ix]);
            }
        }
    }
}
