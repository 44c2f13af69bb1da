/*
 * Reports each vehicle's first entry into this trigger volume to RaceManager as the configured
 * race trigger.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RaceTrigger : MonoBehaviour
{
	[SerializeField]
	RaceTriggerType _trigger;

	List<VehicleProxy> _proxiesTriggered = new List<VehicleProxy>();

	/// <summary>
	/// Re-enabling the trigger lets every vehicle fire it again.
	/// </summary>
	void OnEnable()
	{
		_proxiesTriggered.Clear();
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Vehicle")
		{
			VehiclePhysics
				physics = other.gameObject.GetComponentInParent<VehiclePhysics>();

			VehicleProxy
				proxy = physics.GetComponentInChildren<VehicleProxy>();

			if (!_proxiesTriggered.Contains(proxy))
			{
				_proxiesTriggered.Add(proxy);
				RaceManager.Instance.ActivateRaceTrigger(proxy, _trigger);
			}
		}
	}
}
