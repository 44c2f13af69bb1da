using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fills its ScrollList once, at Start, with every user-facing lifetime stat.
/// </summary>
[RequireComponent(typeof(ScrollList))]
public class StatsList : MonoBehaviour
{
    public StatsListItem itemPrefab;

    private List<StatInstance> _statInstances;
    private ScrollList _scrollList;

    // Use this for initialization
    void Start ()
    {
        InitProperties();

        // Generate item instances here
        if (itemPrefab != null)
        {
            // Without a prefab the list is neither cleared nor filled, but layout and scroll are
            // still reset.
            _scrollList.Clear();

            // Log all stats
            _statInstances = StatsManager.Instance.LifetimeStatInstances;

            for (int i = 0; i < _statInstances.Count; i++)
            {
                // Skip hidden stats
                if (!_statInstances[i].IsUserFacing)
                    continue;

                StatsListItem item = Instantiate(itemPrefab);
                item.SetStatInstance(_statInstances[i]);

                _scrollList.AddItem(item);
            }
        }

        // Reset scroll rect to top so it fully refreshes!
        _scrollList.RebuildLayout();
        // Scroll position (0, 1) is the top of the content.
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
