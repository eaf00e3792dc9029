using System;
using System.Globalization;
using System.Threading;

/// <summary>
/// The start: lays out the scene, then reads one command a line from standard input and prints
/// the game's state after each.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		Host host = new Host();
		string line;
		while (host.quit == false && (line = Console.ReadLine()) != null)
		{
			if (host.Command(line) == false)
			{
				Console.WriteLine("unknown command: " + line);
				continue;
			}
			Console.WriteLine(host.State());
		}
		host.Quit();
	}
}
