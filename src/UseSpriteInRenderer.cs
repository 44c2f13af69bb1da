/*
 * Points a renderer at a sprite's region of its texture through a MaterialPropertyBlock, setting
 * the texture and its normalized min/max UVs without changing the shared material. It updates only
 * when the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Renderer))]
[ExecuteInEditMode]
public class UseSpriteInRenderer : MonoBehaviour
{
	public Sprite sprite;
	public string textureProperty = "_MainTex";
	public string texCoordsProperty = "_MinMaxUVs";

	MaterialPropertyBlock _materialPropertyBlock;

	void OnEnable()
	{
		UpdateMaterialUVs();
	}

	private void UpdateMaterialUVs()
	{
		if (sprite == null)
			return;
		if (_materialPropertyBlock == null)
			_materialPropertyBlock = new MaterialPropertyBlock();
		
		Renderer renderer = GetComponent<Renderer>();
		renderer.GetPropertyBlock(_materialPropertyBlock);
		
		Rect r = sprite.textureRect;
		float texWidth = sprite.texture.width;
		float texHeight = sprite.texture.height;
		// Example: a rect from x 64 to 128 on a 256-wide texture gives U from 0.25 to 0.5.
		Vector4 minMax = new Vector4(r.xMin/texWidth, r.yMin/texHeight, r.xMax/texWidth, r.yMax/texHeight);

		_materialPropertyBlock.SetTexture(textureProperty, sprite.texture);
		_materialPropertyBlock.SetVector(texCoordsProperty, minMax);

		renderer.SetPropertyBlock(_materialPropertyBlock);
	}
}
