/*
 * Shows and stacks alerts built from prefabs under this transform, reusing AlertInstance records
 * through a Pool. CreateAlertInstance takes a record, inits and parents it, then shows it at once
 * or queues it; a record goes back to the pool when its hide completes. Update ticks every active
 * record and, when queueing, shows the oldest queued alert only once none is visible. Without
 * queueing, LateUpdate restacks the active alerts by priority after the ticks.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AlertManager : MonoBehaviour
{
    public enum QueueDirection
    {
        TopToBottom,
        BottomToTop
    }
    public QueueDirection direction; 
    [SerializeField] private bool _queueAlerts;
    
    /// <summary>
    /// Alerts waiting to be shown, oldest first; only filled when _queueAlerts is set.
    /// </summary>
    List<AlertInstance> _alertQueue = new List<AlertInstance>();
    /// <summary>
    /// Reused scratch list so layout sorts without reordering Active.
    /// </summary>
    List<AlertInstance> _sorted = new List<AlertInstance>();
    protected Pool<AlertInstance> _alerts;

    public List<AlertInstance> ActiveAlerts { get { return _alerts.Active; } }
    public int ActiveAlertCount { get { return _alerts.Active.Count; } }

    void Awake()
    {
        _alerts = new Pool<AlertInstance>(true);
        _alerts.ClearFunc = (AlertInstance instance) => { instance.Clear(); };

        GameManager.Instance.sigQuitToMenu += Clear;

        // Deactivate all the children, they are for preview only
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            var child = transform.GetChild(i);
            child.gameObject.SetActive(false);
        }
    }

    public void Clear()
    {
        // Hide, not Return: each alert goes back to the pool when its hide completes. Queued alerts
        // are still hidden, so they leave the queue and are hidden at once. Walks backwards so an
        // alert leaving Active does not shift those still to visit.
        _alertQueue.Clear();
        for (int i = _alerts.Active.Count - 1; i >= 0; i--)
        {
            var instance = _alerts.Active[i];
            if (instance.IsHidden) instance.HideImmediately();
            else instance.Hide();
        }
    }

    void Update()
    {
        int visibleCount = 0;
        var instances = _alerts.Active;
        for (int i = instances.Count - 1; i >= 0; i--)
        {
            var instance = instances[i];
            instance.Update(Time.deltaTime);


            // A record whose hide has started but not completed still counts, so the next queued
            // alert waits for that hide to finish.
            if (!instance.IsHidden) ++visibleCount;
        }

        if (_alertQueue.Count > 0 && visibleCount == 0)
        {
            _alertQueue[0].Show();
            _alertQueue.RemoveAt(0);
        }
    }

    void LateUpdate()
    {
        if (!_queueAlerts) LayoutAlerts();
    }

    void LayoutAlerts()
    {
        float position = 0.0f;
        _sorted.Clear();
        for (int i = 0; i < _alerts.Active.Count; i++)
        {
            // Copy the list
            _sorted.Add(_alerts.Active[i]);
            _alerts.Active[i].tempIndex = i;
        }

        // List.Sort is not stable, so tempIndex breaks ties: higher priority first, then the
        // later-added first. With A (priority 0, index 0), B (0, 1) and C (5, 2) the order is C,
        // B, A.
        _sorted.Sort((AlertInstance instance1, AlertInstance instance2) =>
        {
            if (instance1.priority == instance2.priority)
            {
                return -instance1.tempIndex.CompareTo(instance2.tempIndex);
            }
            return -instance1.priority.CompareTo(instance2.priority);
        });

        for (int i = 0; i < _sorted.Count; i++)
        {
            var instance = _sorted[i];
            var item = instance.PrefabInstance;
            var pos = item.transform.localPosition;
            pos.y = position;
            item.transform.localPosition = pos;

            // Scale is clamped to 0..1 so a scaled-down alert reserves proportionally less height;
            // NaN or infinite heights leave the position unchanged. With heights 100 and 50 at
            // scale 1 under TopToBottom, the first sits at y 0 and the second at y -100.
            var scale = Mathf.Clamp01(item.transform.localScale.y);
            var rect = item.GetChildBounds2D();
            var height = rect.size.y;
            if (!float.IsNaN(height) && !float.IsInfinity(height))
            {
                if (direction == QueueDirection.BottomToTop)
                {
                    position += rect.size.y * scale;
                }
                else if (direction == QueueDirection.TopToBottom)
                {
                    position -= rect.size.y * scale;
                }
            }
        }
    }

    public AlertInstance CreateAlertInstance(GameObject prefab, string message, string title, Sprite icon, float duration = 0f)
    {
        // Returns null when the manager is inactive or the prefab is missing, so callers must
        // check the result.
        if (!this.isActiveAndEnabled)
        {
            return null;
        }
        if (prefab == null)
        {
            Debug.LogError("AlertManager.Add - Inavlid alert prefab");
            return null;
        }

        // allocate a new instance from the pool (or create a new instance)
        var alert = _alerts.Take();

        alert.Init(prefab, message, title, icon, duration);
        alert.sigHideCompleted += () =>
        {
            _alerts.Return(alert);
        };

        var t = alert.PrefabInstance.GetComponent<RectTransform>();
        t.SetParent(transform);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        
        if (_queueAlerts) _alertQueue.Add(alert);
        else alert.Show();

        // The prefab's own position, anchoring and size are copied after reparenting so the alert
        // sits where the prefab was laid out; LateUpdate then overwrites y when alerts are not
        // queued.
        t.localPosition = prefab.GetComponent<RectTransform>().localPosition;
        t.anchoredPosition = prefab.GetComponent<RectTransform>().anchoredPosition;
        t.sizeDelta = prefab.GetComponent<RectTransform>().sizeDelta;

        return alert;
    }
}
