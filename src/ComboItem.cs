/*
 * Holds one combo definition built from a table row whose string columns are keyed by header name,
 * plus an alert prefab supplied by the caller.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComboItem
{
	public enum Type
	{
		OneShot,
		Stat
	}

	public float StatMeasure
	{
		get { return _statMeasure; }
	}

	public GameObject AlertPrefab
	{
		get { return _alertPrefab; }
	}

	public bool IncreaseCombo
	{
		get { return _increaseCombo; }
	}

	public string id;
	public Type type;
	public int points;
	public string stat;
	private float _statMeasure;
	public float timeoutDelay;
	public Color backgroundColor;

	private GameObject _alertPrefab;
	private bool _increaseCombo;

	public ComboItem(Dictionary<string, string> row, GameObject alertPrefab)
	{
		id = row["Id"];
		// A missing column, or text that Enum.Parse, int.Parse or float.Parse can't read, throws
		// and stops construction of the whole item.
		type = (Type)System.Enum.Parse(typeof(Type), row["Type"]);
		points = int.Parse(row["Points"]);
		stat = row["Stat"];
		_statMeasure = float.Parse(row["StatMeasure"]);
		timeoutDelay = float.Parse(row["TimeoutDelay"]);
		ColorUtility.TryParseHtmlString(row["BackgroundColor"], out backgroundColor);
		_alertPrefab = alertPrefab;
		// Only the exact text "Yes" turns this on; "yes" or any other value leaves it off.
		_increaseCombo = row["IncreaseCombo"] == "Yes" ? true : false;
	}
}
