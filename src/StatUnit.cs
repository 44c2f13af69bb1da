/*
 * Formats stat values for one unit, which is defined by a CSV row. The unit's offset is added
 * first. Time and RaceTime split the value into days, hours, minutes and seconds. The other types
 * fill the {1.Value} and {1.Units} placeholders of the row's string format with the number and a
 * singular or plural localised unit name. One StringBuilder is reused for every call.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Format units for stats
/// </summary>
[Serializable]
public class StatUnit
{
	public enum Type
	{
		Float,
		Integer,		
		Time,
		RaceTime,
		ListPosition
	}        
    
	[SerializeField]
	private string _id;
	[SerializeField]
	private string _singleId;
	[SerializeField]
	private string _pluralId;
	[SerializeField]
	private Type _unitType;
	[SerializeField]
	private float _offset;
	[SerializeField]
	private string _stringFormat;
	
	

	private StringBuilder _sb = new StringBuilder ();
	
	#region CONSTRUCTOR //****************************************
	public StatUnit (Dictionary<string, string> row)
	{
		_id = row ["Id"];
		_singleId = row ["SingleId"];
		_pluralId = row ["PluralId"];
		// Enum.Parse is case-sensitive here and throws for a type name that is not in the enum.
		_unitType = (Type)Enum.Parse (typeof(Type), row ["Type"]);
		// Invariant culture, so a value such as 0.5 parses the same whatever the device locale.
		_offset = float.Parse (row ["Offset"], CultureInfo.InvariantCulture);
		_stringFormat = row ["StringFormat"];
	}			
	#endregion //*************************************************
	
	#region PROPERTIES //*****************************************
	public string Id {
		get { return _id; }
	}

	public string SingleId {
		get { return _singleId; }
	}

	public string PluralId {
		get { return _pluralId; }
	}

	public Type UnitType {
		get { return _unitType; }
	}

	public float Offset {
		get { return _offset; }
	}

	public string StringFormat {
		get { return _stringFormat; }
	}
	#endregion //************************************************
	
	#region METHODS //*******************************************
	// formats a value to a string
	// the output will be based on each unit's specific format
	public string Format (float value)
	{
		string formattedValue = string.Empty;
		value = value + _offset;
		if (_unitType == Type.RaceTime)
		{
			//format value to string
			int days = (int)(value / 86400);		
			int hours = (int)((value % 86400) / 3600);
			int mins = (int)((value % 3600) / 60);		
			// For example, 3725.5 gives 0 days, 1 hour, 2 minutes and 5.5 seconds, written as
			// "01:02:05.50".
			float secs = value % 60;
			
			_sb.Length = 0;
			bool isLimit = false;
			if (days > 0)
			{
				_sb.Append(days.ToString("D2"));
				_sb.Append(":");
				isLimit = true;
			}
			
			// Once a larger part is written, every smaller one is written too, even when zero;
			// minutes and seconds always appear.
			if (hours > 0 || isLimit)
			{
				_sb.Append(hours.ToString("D2"));
				_sb.Append(":");
				isLimit = true;
			}
			_sb.Append(mins.ToString("D2"));
			_sb.Append(":");			
			_sb.Append(secs.ToString ("00.00"));
			
			
			formattedValue = _sb.ToString ();
		}		
		else if (_unitType == Type.Time)
		{
			//format value to string
			int days = (int)(value / 86400);		
			int hours = (int)((value % 86400) / 3600);
			int mins = (int)((value % 3600) / 60);		
			// Casts to int before taking the remainder, so fractions of a second are dropped;
			// 90061 gives 1 day, 1 hour, 1 minute and 1 second.
			int secs = (int) value % 60;
			
			_sb.Length = 0;
			bool isLimit = false;
			if (days > 0)
			{
				_sb.Append(StatsManager.Instance.FormatUnitValue("UNIT_DAYS" , days));
				_sb.Append(" ");
				isLimit = true;
			}
			
			if (hours > 0 || isLimit)
			{
				_sb.Append (StatsManager.Instance.FormatUnitValue ("UNIT_HOURS", hours));
				_sb.Append(" ");
				isLimit = true;
			}
			
			
			// For example, 3600 writes hours, minutes and seconds, with the last two being zero.
			if (mins > 0 || isLimit)
			{
				_sb.Append (StatsManager.Instance.FormatUnitValue ("UNIT_MINUTES", mins));
				_sb.Append(" ");
				isLimit = true;
			}
			_sb.Append (StatsManager.Instance.FormatUnitValue ("UNIT_SECONDS_ROUNDED", secs));
			
			
			formattedValue = _sb.ToString ();
		}
		else
		{			
			// append the string format from the asset
			_sb.Length = 0;
			_sb.Append (_stringFormat);
			
			// format the value
			string valueStr = string.Empty;
			if (_unitType == Type.Float)
			{
				valueStr = value.ToString ("N1");
			}
			else if (_unitType == Type.Integer)
			{
				// we use infinity for some values that are not set
                if (value < 0)
                {
                    valueStr = "∞";
                }
                else
                {
                    // N0 shows no decimals and uses the current culture's group separator.
                    valueStr = value.ToString("N0");
                }
			}
			else
			{
				valueStr = value.ToString ();
			}
			// Only the exact placeholder text is replaced; a format without it keeps its text
			// unchanged.
			_sb.Replace ("{1.Value}", valueStr);	
		
			// format the unit
			string unitStr = GetLocalisedUnit(value);
			_sb.Replace ("{1.Units}", unitStr);	
			formattedValue = _sb.ToString ();				
		}
		
		return formattedValue;
	}
	
	public string GetLocalisedUnit (float value)
	{
		// get the plural unit, unless the value is 1
		string unitId = _pluralId;
		// An exact float check on the value after the offset, so only 1.0 picks the singular id.
		if (value == 1.0f)
		{
			unitId = _singleId;				
		}
		
		return LocalizationManager.Localize(unitId);		
	}
	#endregion //************************************************
}
