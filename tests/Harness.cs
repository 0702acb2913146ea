using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("engine")]
public class EngineCollection {
}

/// <summary>
/// Test helpers: data folders, the server stand-in on a free loopback port, hosts.
/// </summary>
public static class Harness {
	static string server;

	public static string NewDir() {
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// The server that new games talk to, seeded so answers repeat.
	/// </summary>
	public static string Server() {
		if (server == null) {
			NewServer();
		}
		return server;
	}

	/// <summary>
	/// A fresh server with no accounts, for tests that need to know every lobby opponent; its seed
	/// fixes the random answers (scan kind, chance, catch roll).
	/// </summary>
	public static void NewServer(int seed = 7) {
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		GameServer.Start(port, seed);
		server = "http://127.0.0.1:" + port + "/";
	}
}
