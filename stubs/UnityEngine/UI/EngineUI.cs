// Stand-in for the engine's animation, audio, particle, canvas and scene-loading steps: the UI part of Engine's frame and reset hooks.
namespace UnityEngine
{
	public static partial class Engine
	{
		static partial void StepAnimators(float dt, float unscaledDt)
		{
			SceneManagement.SceneManager.StepLoads();
			Animator.StepAll(dt, unscaledDt);
			ParticleSystem.StepAll(dt);
			AudioSource.StepAll(unscaledDt);
			UI.Graphic.RebuildDirty();
		}

		// LoadSceneMode.Single: the loaded scene's objects go, as Unity unloads the previous scene.
		internal static void DestroyAllObjects()
		{
			foreach (GameObject go in _gameObjects.ToArray())
			{
				if (!go._destroyed && go._transform._parent == null)
					DestroyNow(go);
			}
			_gameObjects.RemoveAll(g => g._destroyed);
			_behaviours.RemoveAll(b => b._destroyed);
		}

		static partial void ResetUI()
		{
			Animator.s_active.Clear();
			ParticleSystem.s_active.Clear();
			AudioSource.s_playing.Clear();
			UI.Graphic.s_dirty.Clear();
			RenderTexture.ResetStatics();
			SceneManagement.SceneManager.ResetStatics();
			QualitySettings.ResetStatics();
			RenderSettings.fog = false;
			Gizmos.matrix = Matrix4x4.identity;
			Gizmos.color = Color.white;
		}
	}
}
