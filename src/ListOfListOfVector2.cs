/*
 * Closes ListOf over ListOfVector2; Handy.IntPathsToPaths returns this type.
 */
using System;

[Serializable]
public class ListOfListOfVector2 : ListOf<ListOfVector2>
{
}
