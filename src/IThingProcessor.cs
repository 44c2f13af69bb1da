// Lets the track generator drive its processors of different input and output types alike.
public interface IThingProcessor
{
	bool IsRunning { get; }
	int InputThingsCount { get; }
	void Start();
	void Stop();
	void Update();
	bool Flush();
	void Reset();
}
