// The start: loads scene 0 and reads typed commands from standard input, one a line (see README).
using System;

public static class Program
{
	public static void Main()
	{
		GameHost.Start();
		string line;
		while ((line = Console.ReadLine()) != null)
			if (!GameHost.Run(line)) break;
	}
}
