/*
 * Closes ListOf over Mesh as a concrete serializable list type.
 */
using System;
using UnityEngine;

[Serializable]
public class ListOfMesh : ListOf<Mesh>
{
}
