// Stand-in for UnityEngine.EventSystems.UIBehaviour (engine): base of the UI components, with the overridable messages the UI uses.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
	}
}
