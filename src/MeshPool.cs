/*
 * Pools meshes that are named after the pool when created and wiped with Mesh.Clear(false) when
 * returned, which drops the vertex data and the vertex layout.
 */
using UnityEngine;
using System;

[Serializable]
public class MeshPool : TypedPool<Mesh, ListOfMesh>
{			
	private string _name = null;

	#region CONSTRUCTORS //**************************************
	public MeshPool(string name) : base(true)
	{
		_name = name;
		InitFunc = delegate(Mesh item)
		{
			item.name = _name; 
		};

		ClearFunc = delegate(Mesh item) 
		{ 
			item.Clear(false); 
		};
	}	
	#endregion	//*************************************************
}
