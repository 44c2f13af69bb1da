/*
 * Base asset for palette sources; PaletteTexture asks it for width×height colours.
 */
using UnityEngine;

public abstract class IPaletteProvider : ScriptableObject {
	public abstract Color[] GenerateColors(int width, int height);
}
