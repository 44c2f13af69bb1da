// Stand-in for TOD_Sky (Time of Day asset): keeps the hour of the cycle and the day/night colours; day is 6:00 to 18:00.
using UnityEngine;

public class TOD_Sky : MonoBehaviour
{
	public static TOD_Sky Instance { get; private set; }

	public TOD_CycleParameters Cycle = new TOD_CycleParameters();
	public TOD_DayParameters Day = new TOD_DayParameters();
	public TOD_NightParameters Night = new TOD_NightParameters();

	public bool IsDay
	{
		get { return Cycle.Hour >= 6f && Cycle.Hour < 18f; }
	}

	public bool IsNight
	{
		get { return !IsDay; }
	}

	protected void Awake()
	{
		Instance = this;
	}

	// The real asset reads an XML dump of its parameters; only the hour is kept here.
	public void LoadParameters(string xml)
	{
		if (string.IsNullOrEmpty(xml))
		{
			return;
		}
		int start = xml.IndexOf("<Hour>");
		int end = xml.IndexOf("</Hour>");
		float hour;
		if (start >= 0 && end > start && float.TryParse(xml.Substring(start + 6, end - start - 6), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out hour))
		{
			Cycle.Hour = hour;
		}
	}
}
