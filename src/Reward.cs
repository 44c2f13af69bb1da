/*
 * A read-only reward definition built from one parsed CSV row, with localisation keys and a total
 * duration derived from its fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class Reward
{
	/// <summary>
	/// Only _id carries SerializeField, so Unity's serializer keeps the id and none of the other
	/// fields.
	/// </summary>
	[SerializeField]
	private string _id;
	private int _durationHours;
	private int _durationMinutes;
	private string _units;
	private int _amount;
	private string _nextReward;
	private bool _activateOnStartup;
	
	#region CONSTRUCTOR //*************************************
	/// <summary>
	/// Every column must be present and the numeric ones must parse as integers, otherwise the
	/// indexer or int.Parse throws.
	/// </summary>
	public Reward(Dictionary<string, string> row)
	{
		_id = row["Id"];
		_durationHours = int.Parse(row["DurationHours"]);
		_durationMinutes = int.Parse(row["DurationMinutes"]);
		_units = row["Units"];
		_amount = int.Parse(row["Amount"]);
		_nextReward = row["NextReward"];
		// An exact, case-sensitive match: only "yes" turns it on.
		_activateOnStartup = (row["ActivateOnStartup"] == "yes");
	}	
	#endregion //*********************************************

	#region PROPERTIES //*************************************
	public string Id {
		get { return _id; }
	}

	public string TitleId {
		get { return _id + "_TITLE"; }
	}

	public string DescId {
		get { return _id + "_DESC"; }
	}

	public int DurationHours {
		get { return _durationHours; }
	}

	public int DurationMinutes {
		get { return _durationMinutes; }
	}

	public int TotalDurationSeconds {
		// For example, 1 hour 30 minutes gives 3600 + 1800 = 5400.
		get { return _durationHours * 60 * 60 + _durationMinutes * 60; }
	}

	public string Units {
		get { return _units; }
	}

	public int Amount {
		get { return _amount; }
	}

	public string NextReward {
		get { return _nextReward; }
	}

	public bool ActivateOnStartup {
		get { return _activateOnStartup; }
	}	
	#endregion //************************************************
}	
