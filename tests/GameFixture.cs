using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;
using UnityEngine.UI;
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

static class SceneWiring
{
    // A private field or property of the object or of a base class, as the scene's wiring gives it.
    public static T Wired<T>(this object o, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = o.GetType(); ; t = t.BaseType)
        {
            var field = t.GetField(name, flags);
            if (field != null)
                return (T)field.GetValue(o);
            var property = t.GetProperty(name, flags);
            if (property != null)
                return (T)property.GetValue(o);
        }
    }

    public static T Menu<T>() where T : CommonMenu => (T)MenuManager.Instance.FindMenuGetter(typeof(T)).GetMenu();

    static string SavePath(string file) => Path.Combine(Application.persistentDataPath, file);

    // Runs the action, then writes back and loads the save files as they were before, even if the
    // action saved meanwhile.
    public static void KeepingTheSave(Action action)
    {
        SaveGameService.Instance.Save();
        string local = File.ReadAllText(SavePath("save_local.json")), server = File.ReadAllText(SavePath("save_server.json"));
        try { action(); }
        finally
        {
            File.WriteAllText(SavePath("save_local.json"), local);
            File.WriteAllText(SavePath("save_server.json"), server);
            SaveGameService.Instance.Load();
        }
    }

    // Saves, edits the saved server file and loads it back.
    public static void LoadWithSaved(Action<JObject> edit)
    {
        SaveGameService.Instance.Save();
        var save = JObject.Parse(File.ReadAllText(SavePath("save_server.json")));
        edit(save);
        File.WriteAllText(SavePath("save_server.json"), save.ToString());
        SaveGameService.Instance.Load();
    }

    public static void Click(this object o, string button) => o.Wired<Button>(button).onClick.Invoke();
}

static class LogLines
{
    // The log lines written while the action runs.
    public static List<string> During(Action action)
    {
        var lines = new List<string>();
        Application.LogCallback callback = (condition, stackTrace, type) => lines.Add(condition);
        Application.logMessageReceived += callback;
        try { action(); }
        finally { Application.logMessageReceived -= callback; }
        return lines;
    }
}
