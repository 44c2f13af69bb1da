/*
 * Fills a point-filtered texture with paletteWidth by paletteHeight colours when enabled, in edit
 * mode too. The colours come from the provider if one is set; otherwise the serialized array is
 * used as it is. UpdateTexure uploads the colours to the texture.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class PaletteTexture : MonoBehaviour {
	public Texture2D texture;
	public Color[] colors;
	public int paletteWidth;
	public int paletteHeight;

	public IPaletteProvider provider;

	private void OnEnable(){
		if (provider != null){
			int cellCount = paletteWidth * paletteHeight;
			Color[] generatedColors = provider.GenerateColors(paletteWidth, paletteHeight);

			colors = new Color[cellCount];
			// Cells past what the provider returns get random colours: a 4x2 palette with 5
			// generated colours leaves 3 random ones.
			for (int i = 0; i < cellCount; i++){
				if (i < generatedColors.Length)
					colors[i] = generatedColors[i];
				else
					colors[i] = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			}
		}
		if (texture == null){
			texture = new Texture2D(paletteWidth, paletteHeight, TextureFormat.RGBA32, false);
			texture.filterMode = FilterMode.Point;
		}
		UpdateTexure();
	}

	void Update () {
	}
	
	public void UpdateTexure()
	{
		if (texture != null && colors != null){
			texture.SetPixels(colors);
			texture.Apply();	
		}
	}
}
