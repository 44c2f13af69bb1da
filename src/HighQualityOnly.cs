using UnityEngine;

/// <summary>
/// Keeps this object active only when the current quality is at or above the threshold.
/// </summary>
public class HighQualityOnly : MonoBehaviour
{
    [SerializeField]
    private int _qualityThreshold;

    private void Start()
    {
        // Subscribing before reading the current value means a change made between the two still
        // reaches this object.
        QualityManager.sigQualityChanged += OnQualityChanged;

        if (QualityManager.Instance != null)
        {
            OnQualityChanged(QualityManager.Instance.Quality);
        }
    }

    private void OnDestroy()
    {
        QualityManager.sigQualityChanged -= OnQualityChanged;
    }

    private void OnQualityChanged(int quality)
    {
        gameObject.SetActive(quality >= _qualityThreshold);
    }
}
