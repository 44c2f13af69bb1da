/*
 * Defines a serializable pool of MeshStuff items whose clear callback empties each item with its
 * own Clear. A helper takes one pooled item for each LOD of a MeshLODGroup and appends that LOD's
 * mesh to it.
 */
using System;
using UnityEngine;
using Belvivia.MeshUtility;

using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;

[Serializable]
public class ListOfMeshStuff : ListOf<MeshStuff> { }

[Serializable]
public class MeshStuffPool : TypedPool<MeshStuff, ListOfMeshStuff>
{
    public MeshStuffPool() : base(true)
    {
        InitFunc = (MeshStuff item) => { };
        ClearFunc = (MeshStuff item) => { item.Clear(); };
    }

    public void AddMeshLODGroup(MeshLODGroup meshLODGroup)
    {
        int n = meshLODGroup.MeshLODCount;
        for (int lod = 0; lod < n; lod++)
        {
            MeshStuff stuff = Take();
            stuff.Append(meshLODGroup.GetMeshLOD(lod), 0);
        }
    }
}
