/*
 * Produces random colours: Generate picks one min–max pair at random and interpolates between its
 * ends. It works in RGB, or in HSL when the pair's hsl flag is set.
 */
using System;
using UnityEngine;

public class RandomColor : ScriptableObject {
	public ColorMinMax[] colorExtents;

	[Serializable]
	public struct ColorMinMax {
		public Color min;
		public Color max;
		public bool hsl;
	}

	public Color Generate()
	{
		Color min;
		Color max;
		bool hsl = false;
		
		// An empty table falls back to the full black-to-white RGB range.
		if (colorExtents.Length == 0){
			min = Color.black;
			max = Color.white;
		}
		else {
			int extentsIndex = UnityEngine.Random.Range(0, colorExtents.Length);
			hsl = colorExtents[extentsIndex].hsl;
			min = colorExtents[extentsIndex].min;
			max = colorExtents[extentsIndex].max;
		}
		
		if (hsl)
			return GenerateHSL(min, max);
		return GenerateRGB(min, max);
	}
	
	Color GenerateRGB(Color min, Color max)
	{
		// One random t is used for all channels, so results lie on the straight line from min to
		// max; the HSL version draws each channel separately.
		return Color.Lerp(min, max, UnityEngine.Random.value);
	}
	
	Color GenerateHSL(ColorHSL min, ColorHSL max)
	{
		float h = Mathf.Lerp(min.h, max.h, UnityEngine.Random.value);
		float s = Mathf.Lerp(min.s, max.s, UnityEngine.Random.value);
		float l = Mathf.Lerp(min.l, max.l, UnityEngine.Random.value);
		float a = Mathf.Lerp(min.a, max.a, UnityEngine.Random.value);
		
		return new ColorHSL(h, s, l, a);
	}
}
