// Stand-in for the parameter classes of TOD_Sky (Time of Day asset): Cycle, Day and Night.
using System;
using UnityEngine;

[Serializable]
public class TOD_CycleParameters
{
	public float Hour = 12f;
}

[Serializable]
public class TOD_DayParameters
{
	public Color SkyColor = Color.white;
	public Color LightColor = Color.white;
	public Color CloudColor = Color.white;
}

[Serializable]
public class TOD_NightParameters
{
	public Color SkyColor = Color.black;
	public Color LightColor = Color.black;
	public Color CloudColor = Color.black;
}
