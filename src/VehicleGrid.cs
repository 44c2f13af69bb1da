/*
 * At Start, fills its ScrollList with one VehicleGridItem per VehicleInfo from VehicleManager, in
 * that list's order, then rebuilds the layout and scrolls to (0, 1).
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(ScrollList))]
public class VehicleGrid : MonoBehaviour
{
    public VehicleGridItem itemPrefab;

    private ScrollList _scrollList;

    // Use this for initialization
    void Start()
    {
        InitProperties();

        // Generate item instances here
        if (itemPrefab != null)
        {
            // Rows are built only when itemPrefab is set; the layout rebuild and scroll reset
            // below run either way.
            _scrollList.Clear();

            List<VehicleInfo> vehicleInfos = VehicleManager.Instance.VehicleInfos;

            for (var i = 0; i < vehicleInfos.Count; i++)
            {
                VehicleGridItem item = Instantiate(itemPrefab);
                item.SetVehicle(vehicleInfos[i]);

                _scrollList.AddItem(item);
            }
        }

        // Reset scroll rect to top so it fully refreshes!
        _scrollList.RebuildLayout();
        _scrollList.SetScrollPos(new Vector2(0, 1));
    }

    void InitProperties()
    {
        if (_scrollList == null)
        {
            _scrollList = GetComponent<ScrollList>();
        }
    }
}
