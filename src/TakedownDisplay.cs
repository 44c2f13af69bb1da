/*
 * Shows the takedown screen when a vehicle takedown is signalled and hides it when GameManager
 * signals that the takedown has ended. On a takedown it activates and shows the screen, then
 * writes into Transient the vehicle id, a localized count label and the takedowns still needed to
 * unlock that vehicle.
 */
using UnityEngine;

public class TakedownDisplay : MonoBehaviour
{
    [SerializeField]
    private UIScreen _takedownScreen;

	// Use this for initialization
	void Start ()
    {
        VehicleManager.sigVehicleTakedown += OnTakedownBegin;
        GameManager.Instance.sigOnTakedownEnd += OnTakedownEnd;
    }

    void OnDestroy()
    {
        VehicleManager.sigVehicleTakedown -= OnTakedownBegin;
        GameManager.Instance.sigOnTakedownEnd -= OnTakedownEnd;
    }
	
    void OnTakedownBegin(string vehicleId, int takedowns)
    {
        // With no screen assigned, or a vehicle id VehicleManager doesn't know, nothing is shown
        // or stored.
        if (_takedownScreen == null)
            return;

        VehicleInfo vehicleInfo = VehicleManager.Instance.GetVehicleInfo(vehicleId);
        if (vehicleInfo == null)
            return;

        UIScreenManager.Instance.ActivateScreen(_takedownScreen);
        _takedownScreen.Show();

        string text = string.Empty;

        Transient.SetString("TAKEDOWN_VEHICLE", vehicleId);

        string countText = StatsManager.Instance.FormatUnitValue("UNIT_INSTANCE", takedowns);
        text = LocalizationManager.Localize("TAKEDOWN_COUNT_LABEL");
        text = string.Format(text, countText);
        Transient.SetString("TAKEDOWN_COUNT_LABEL", text);

        // For example, 10 needed with 7 takedowns stores 3 and sets the unlock label; a purchased
        // vehicle stores 0.
        int threshold = vehicleInfo.TakedownsToUnlock - takedowns;
        if (vehicleInfo.IsPurchased)
        {
            // Never show unlock threshold if purchased!
            threshold = 0;
        }

        Transient.SetInt("TAKEDOWNS_TO_UNLOCK_REMAINING", threshold);

        // The unlock label is written only while takedowns remain, that is, when threshold is
        // above zero.
        if (threshold > 0)
        {
            string countUntilText = StatsManager.Instance.FormatUnitValue("UNIT_TAKEDOWN", threshold);
            text = LocalizationManager.LocalizeFormat("TAKEDOWN_UNLOCK_CRITERIA_LABEL", countUntilText);
            Transient.SetString("TAKEDOWN_UNLOCK_COUNT_LABEL", text);
        }
    }

    void OnTakedownEnd(VehiclePhysics vehicle)
    {
        if (_takedownScreen == null)
            return;

        _takedownScreen.Hide();
    }
}
