/*
 * Picks a tip key and publishes it under INTERSTITIAL_TIP, once at start and again each time the
 * screen is shown. The number of tips comes from the inspector or from probing the localization
 * keys.
 */
using UnityEngine;

public class InterstitialTips : MonoBehaviour
{
    [SerializeField]
    private UIScreen _uiScreen;
    [SerializeField]
    private int _tipsCount = 0;

    // Use this for initialization
    void Start()
    {
        // A count of 0 means it is found by probing TIP_1, TIP_2 and onward until a key is
        // missing; keys TIP_1 to TIP_4 give 4.
        if (_tipsCount == 0)
        {
            while (LocalizationManager.HasKey("TIP_" + (_tipsCount + 1))) _tipsCount++;
        }

        // With no screen assigned in the inspector, the screen on this object is hooked.
        if (_uiScreen == null)
        {
            _uiScreen = GetComponent<UIScreen>();
        }
        if (_uiScreen != null)
        {
            _uiScreen.sigShow += OnShow;
        }

        NextTip();
    }

    private void OnShow(UIScreen screen)
    {
        NextTip();
    }

    private void NextTip()
    {
        // Outside the tutorial, with no tips, null is published.
        string tipId = null;
        if (GameManager.Instance.Session == SessionType.Tutorial)
        {
            tipId = "TIP_TUTORIAL";
        }
        else if (_tipsCount > 0)
        {
            // The integer Random.Range leaves out its upper bound, so 4 tips give TIP_1 to TIP_4.
            tipId = "TIP_" + (Random.Range(0, _tipsCount) + 1);
        }

        Transient.SetString("INTERSTITIAL_TIP", tipId);
    }
}
