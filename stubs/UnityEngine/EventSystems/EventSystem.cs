// Stand-in for UnityEngine.EventSystems.EventSystem, BaseEventData, PointerEventData and PhysicsRaycaster (engine): the host delivers pointer events itself, so these only carry data.
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
	}

	public class PhysicsRaycaster : UIBehaviour
	{
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}
}
