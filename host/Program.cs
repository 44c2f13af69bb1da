using System;

// The host that does the engine's part comes with the start (see README.md).
public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("The game cannot start yet: the scenes and the engine's frame loop are not in the build.");
		return 1;
	}
}
