/*
 * An immutable stat definition: an id, the id of the unit used to format it, and a Type that
 * decides how StatInstance.Update folds in new values.
 */
using UnityEngine;
using System;

[Serializable]
public class Stat
{
	[Flags]
	public enum Scope
	{
		None = 		0,
		Lifetime = 	1,
		Session =  	2
	}

	/// <summary>
	/// Incremental adds each value, Min keeps the smaller, Max keeps the larger and Value
	/// overwrites.
	/// </summary>
	public enum Type 
	{
		Incremental, 
		Min, 
		Max, 
		Value
	}	

	#region FIELDS //*************************************
	[SerializeField]
	private string _id;
    [SerializeField]
	private string _unitId;
	[SerializeField]
	private Type _statType;
	#endregion //*****************************************
	
	#region CONSTRUCTORS //*******************************
	public Stat(string id,string unitId,Type statType)
	{
		_id = id;
		_unitId = unitId;
		_statType = statType;
	}	
	#endregion //*****************************************

	#region PROPERTIES //*********************************
	public string Id{
		get { return _id; }
	}

	public string UnitId{
		get { return _unitId; }
	}
	
	public Type StatType{
		get { return _statType; }
	}
	
	#endregion //*****************************************
}	
