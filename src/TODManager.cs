/*
 * Finds the scene's TOD_Sky at Start and, whenever WorldManager reports a world change, copies
 * that world's day and night sky and light colours and its day cloud colour into it.
 */
using UnityEngine;

public class TODManager : SingletonBehaviour<TODManager>
{

	private TOD_Sky _timeOfDay;
	
	public TOD_Sky TimeOfDay
	{
		get
		{
			return _timeOfDay;
		}
	}

	// Use this for initialization
	void Start ()
	{
		_timeOfDay = FindObjectOfType<TOD_Sky>();
		
		WorldManager.sigWorldChanged += OnWorldChanged;
	}

	private void OnWorldChanged(World world)
	{
		if(_timeOfDay != null)
		{
			_timeOfDay.Day.SkyColor = world.DaySkyColor;
			_timeOfDay.Night.SkyColor = world.NightSkyColor;
			_timeOfDay.Day.LightColor = world.DayLightColor;
			_timeOfDay.Night.LightColor = world.NightLightColor;
			_timeOfDay.Day.CloudColor = world.DayCloudColor;
		}
	}
}
