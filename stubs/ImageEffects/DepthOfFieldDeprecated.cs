// Stand-in for UnityStandardAssets.ImageEffects.DepthOfFieldDeprecated (the game's modified copy): keeps its settings and copies the image through unblurred.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class DepthOfFieldDeprecated : PostEffectsBase
	{
		public float Amount = 1f;
		public float focalPoint = 1f;
		public float focalSize = 0f;
		public float smoothness = 1f;

		public void OnRenderImageBUM(RenderTexture source, RenderTexture destination)
		{
			Graphics.Blit(source, destination);
		}
	}
}
