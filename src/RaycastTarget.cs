using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UN = UnityEngine;

//! UI element to catch raytraces
// This is based on the UI.Image class except it doesn't generate geometry. Since those buttons are invisible anyway it should be fine. Supposedly.
public class RaycastTarget : Graphic
{
	/// <summary>
	/// An empty Update keeps the component in the per-frame loop without doing any work.
	/// </summary>
	void Update ()
	{
	}

	//! Doesn't generate any geometry, just leave it blank
	protected override void UpdateGeometry()
	{
	}
}
