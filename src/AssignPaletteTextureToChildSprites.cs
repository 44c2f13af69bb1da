/*
 * Gives each SpriteRenderer on this object and its children the same copy of a material, with the
 * palette's texture set in the named slot; this happens once in Start, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AssignPaletteTextureToChildSprites : MonoBehaviour {
	public PaletteTexture paletteTexture;
	public Material material;
	public string textureNameInMaterial = "_PaletteTex";

	// Use this for initialization
	void Start () {
		Material newMaterial = new Material(material);
		newMaterial.SetTexture(textureNameInMaterial, paletteTexture.texture);
		SpriteRenderer[] spriteRenderers =  GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer spriteRenderer in spriteRenderers) {
			spriteRenderer.material = newMaterial;
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
