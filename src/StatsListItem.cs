/*
 * A scroll list row for one stat: SetStatInstance points its StatLabel at the stat's Id, and the
 * title text becomes the stat's StatId.
 */
using UnityEngine;

public class StatsListItem : ScrollListItem
{
    public TypogenicText titleLabel;
    public StatLabel statLabel;

    private StatInstance _statInstance;

    void OnEnable()
    {
        Refresh();
    }

    public void SetStatInstance(StatInstance statInstance)
    {
        // The same instance returns early, before the StatLabel is touched.
        if (_statInstance == statInstance)
            return;

        statLabel.stat = statInstance.Id;

        _statInstance = statInstance;
        Refresh();
    }

    void Refresh()
    {
        if (_statInstance == null)
            return;

        if (titleLabel != null)
        {
            titleLabel.Text = _statInstance.StatId;
        }

    }
}
