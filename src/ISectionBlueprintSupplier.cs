/// <summary>
/// Hands TrackGenerator the next section when its queue runs dry (endless mode, tutorial).
/// </summary>
public interface ISectionBlueprintSupplier
{
	void NextSectionBlueprint(SectionBlueprintInstance instance);
}
