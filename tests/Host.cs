using System.Linq;
using PlayerIOClient;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the host, the user and the server for a test through example/'s scene code.</summary>
static class Host
{
    public static string Loaded;

    public static void Load(string scene)
    {
        Engine.Clear();
        Engine.Trace = null;
        Loaded = null;
        Engine.SceneLoader = s => Loaded = s;
        Scenes.Load(scene);
        Frames(1);
    }

    public static void Frames(int n, float dt = 0.02f) { for (int i = 0; i < n; i++) { PlayerIO.Dispatch(); Engine.Frame(dt); } }

    public static void Server(string line) { Connection.Last.Deliver(Program.ParseMessage(line)); }

    public static void Do(string line) { Program.Apply(line); Frames(1); }

    public static string Sent() { return string.Join("\n", Connection.Last.Sent.Select(m => m.ToString())); }

    public static string Text(string name) { return Scenes.Object(name).GetComponent<UnityEngine.UI.Text>().text; }

    public static bool Active(string name) { return Scenes.Object(name).activeInHierarchy; }

    public static T Script<T>() where T : MonoBehaviour { return (T)Scenes.Script(typeof(T).Name); }
}
