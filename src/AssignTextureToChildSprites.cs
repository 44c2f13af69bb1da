/*
 * On start, copies the set material, puts the texture into its named slot, and gives that single
 * copy to every SpriteRenderer on this object and its children.
 */
using UnityEngine;

public class AssignTextureToChildSprites : MonoBehaviour {
	
	public Texture texture;
	public Material material;
	public string textureNameInMaterial = "_PaletteTex";

	void Start () {
		Assign();
	}
	
	void Update () {
	}

	public void Assign() {
		if (material == null) {
			Debug.LogWarning("AssignTextureToChildSprites material not set");
			return;
		}
		if (texture == null) {
			Debug.LogWarning("AssignTextureToChildSprites texture not set");
			return;
		}

		// Only the copy is changed, so the source material keeps its own texture.
		Material matI = new Material(material);
		matI.SetTexture(textureNameInMaterial, texture);

		SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
		for (int i = 0; i < sprites.Length; i++) {
			SpriteRenderer s = sprites[i];
			s.material = matI;
		}
	}
}
