/*
 * A concrete string-to-string SerializableDictionary type for Unity's serializer to store.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

[System.Serializable]
public class StringDictionary : SerializableDictionary<string, string>
{
}
