// Stand-in for UnityEngine.Graphics, Gizmos, RenderSettings and QualitySettings (engine): no GPU, so a blit copies pixels, gizmos draw nothing, settings are kept.
namespace UnityEngine
{
	public static class Graphics
	{
		// Copies source to dest (nearest pixel when the sizes differ); the material's shader cannot run, so it is ignored.
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (source == null || dest == null || source._pixels == null)
				return;
			for (int y = 0; y < dest.height; y++)
			{
				int sy = y * source.height / dest.height;
				for (int x = 0; x < dest.width; x++)
					dest._pixels[y * dest.width + x] = source._pixels[sy * source.width + x * source.width / dest.width];
			}
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			Blit(source, dest);
		}
	}

	public static class Gizmos
	{
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static Color color = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public static class RenderSettings
	{
		public static bool fog;
	}

	public static class QualitySettings
	{
		static int s_level;

		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_level = index; }

		internal static void ResetStatics()
		{
			s_level = 0;
		}
	}
}
