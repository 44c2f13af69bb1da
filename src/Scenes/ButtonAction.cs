using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A button's persistent on-click call, as the Unity editor stores it in a prefab: the target and
/// method name are serialized, so a copy of the prefab calls the method on its own copy of the
/// target. Scene buttons outside prefabs are wired directly through UIButton.sigClicked.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class ButtonAction : MonoBehaviour
{
	[SerializeField]
	Component _target;
	[SerializeField]
	string _method;
	[SerializeField]
	string _argument;

	void Awake()
	{
		GetComponent<UIButton>().sigClicked += OnClicked;
	}

	void OnClicked(UIButton button)
	{
		MethodInfo method = _target.GetType().GetMethod(_method, BindingFlags.Instance | BindingFlags.Public);
		ParameterInfo[] parameters = method.GetParameters();
		// An event handler (e.g. OnSelect) gets the event that a tap on a selectable raises.
		object argument = parameters.Length > 0 && parameters[0].ParameterType == typeof(BaseEventData) ? new BaseEventData(null) : (object)_argument;
		method.Invoke(_target, parameters.Length == 0 ? null : new[] { argument });
	}
}
