// Stand-in for UnityEngine.Camera (engine): keeps its settings; Camera.main finds the enabled camera tagged MainCamera. Nothing is drawn: a camera with a target texture renders blank pixels into it at the end of each frame.
namespace UnityEngine
{
	public enum CameraType
	{
		Game = 1,
		SceneView = 2,
		Preview = 4,
		VR = 8,
		Reflection = 16,
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public int cullingMask = -1;
		public RenderTexture targetTexture;
		public CameraType cameraType = CameraType.Game;

		[SerializeField] bool _customProjection;
		[SerializeField] Matrix4x4 _projectionMatrix;

		public static Camera main
		{
			get
			{
				foreach (var camera in Engine.FindAll<Camera>())
				{
					if (camera.enabled && camera.gameObject.tag == "MainCamera")
						return camera;
				}
				return null;
			}
		}

		public float aspect
		{
			get
			{
				if (targetTexture != null)
					return (float)targetTexture.width / targetTexture.height;
				return (float)Screen.width / Screen.height;
			}
		}

		// Set: used as given; otherwise built from the camera's settings, as Unity does.
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (_customProjection)
					return _projectionMatrix;
				if (orthographic)
					return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set
			{
				_projectionMatrix = value;
				_customProjection = true;
			}
		}

		public void Render()
		{
			if (targetTexture != null)
				System.Array.Clear(targetTexture._pixels, 0, targetTexture._pixels.Length);
		}
	}

	public static partial class Engine
	{
		static partial void RenderCameras()
		{
			foreach (var camera in FindAll<Camera>())
			{
				if (camera.enabled)
					camera.Render();
			}
			Application.WriteCaptures();
		}
	}
}
