/*
 * Closes ListOf over Vector2; Handy fills one per converted path.
 */
using System;
using UnityEngine;

[Serializable]
public class ListOfVector2 : ListOf<Vector2>
{
}
