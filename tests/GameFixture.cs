using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using WeeklyEvents;
using Xunit;

/// <summary>
/// Starts the game once per test process, as the start does: the weekly-events server stand-in on
/// a free port (the hosts setting pointed at it), a fresh persistentDataPath, the Game object on
/// the host, and a first frame.
/// </summary>
public class GameFixture : IDisposable
{
    public GameFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        WeeklyEventsServer.Start(port);
        HostSettings.Set("hosts.weekly-events.example", "http://127.0.0.1:" + port);

        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = DataPath;

        new GameObject("Game").AddComponent<Game>();
        Host.RunFrame();
    }

    public string DataPath { get; private set; }

    public void Dispose()
    {
        WeeklyEventsServer.Stop();
        Directory.Delete(DataPath, true);
    }
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}
