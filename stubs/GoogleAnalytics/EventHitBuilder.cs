// Stand-in for EventHitBuilder (Google Analytics v4 Unity plugin): holds the fields of one event hit.
public class EventHitBuilder
{
	private string _eventCategory = string.Empty;
	private string _eventAction = string.Empty;
	private string _eventLabel = string.Empty;
	private long _eventValue;

	public EventHitBuilder SetEventCategory(string eventCategory)
	{
		_eventCategory = eventCategory;
		return this;
	}

	public EventHitBuilder SetEventAction(string eventAction)
	{
		_eventAction = eventAction;
		return this;
	}

	public EventHitBuilder SetEventLabel(string eventLabel)
	{
		_eventLabel = eventLabel;
		return this;
	}

	public EventHitBuilder SetEventValue(long eventValue)
	{
		_eventValue = eventValue;
		return this;
	}
}
