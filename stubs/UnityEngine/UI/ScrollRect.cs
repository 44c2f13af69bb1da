// Stand-in for UnityEngine.UI.ScrollRect (engine): the game scrolls with its own ScrollView, so only the component is needed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
	}
}
