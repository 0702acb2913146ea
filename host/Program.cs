using System;

/// <summary>
/// Start program: dotnet run --project host -- --data DIR --server URL [--seed N] [--fb ID:NAME]
/// [--friends ID:NAME,...]. Reads one command a line from standard input and prints the output.
/// </summary>
public static class Program
{
	const string usage = "usage: --data DIR --server URL [--seed N] [--fb ID:NAME] [--friends ID:NAME,...]\n" +
		"commands: screen | cell X Y | click NAME | tap X Y | drag X1 Y1 X2 Y2 | hold X Y SECONDS | type TEXT | wait SECONDS | pause | resume | quit";

	public static int Main(string[] args)
	{
		string data = null, server = null, fb = null, friends = null;
		int seed = 1;
		for (int i = 0; i + 1 < args.Length; i += 2) {
			string v = args[i + 1];
			switch (args[i]) {
			case "--data": data = v; break;
			case "--server": server = v; break;
			case "--seed": seed = int.Parse(v); break;
			case "--fb": fb = v; break;
			case "--friends": friends = v; break;
			default: Console.Error.WriteLine(usage); return 2;
			}
		}
		if (data == null || server == null || args.Length % 2 != 0) {
			Console.Error.WriteLine(usage);
			return 2;
		}

		GameHost host = new GameHost(data, server, seed, fb, friends);
		Console.Write(host.Start());
		string line;
		while (!host.Quit && (line = Console.ReadLine()) != null) {
			Console.Write(host.Run(line));
		}
		return 0;
	}
}
