/*
 * Supplies inspector-set colours as the palette, whatever size is requested.
 */
using UnityEngine;

public class FixedPalette : IPaletteProvider {
	public Color[] colors;

	public override Color[] GenerateColors(int width, int height)
	{
		return colors;
	}
}
