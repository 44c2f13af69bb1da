/// <summary>
/// Declares one callback, OnScriptReload, taking nothing and returning nothing.
/// </summary>
public interface IScriptReloadListener
{
	void OnScriptReload();
}
