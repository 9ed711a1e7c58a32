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
        foreach (string axis in new[] { "Horizontal", "Vertical", "Jump" }) Engine.SetAxis(axis, 0);
        Engine.SetMouse(0, 0, false);
        simulated = clock.Elapsed.TotalSeconds;
        Engine.SceneLoader = s => Loaded = s;
        Scenes.Load(scene);
        Frames(1);
    }

    static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
    static double simulated;

    /// <summary>Runs n frames of 0.02 s, no faster than real time (the game's watchdog compares the two).</summary>
    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            PlayerIO.Dispatch();
            Engine.Frame(0.02f);
            simulated += 0.02;
            double ahead = simulated - clock.Elapsed.TotalSeconds;
            if (ahead > 0) System.Threading.Thread.Sleep((int)(ahead * 1000));
        }
    }

    public static void Server(string line) { Connection.Last.Deliver(Program.ParseMessage(line)); }

    public static void Do(string line) { Program.Apply(line); Frames(1); }

    public static string Sent() { return string.Join("\n", Connection.Last.Sent.Select(m => m.ToString())); }

    public static string Text(string name) { return Scenes.Object(name).GetComponent<UnityEngine.UI.Text>().text; }

    public static bool Active(string name) { return Scenes.Object(name).activeInHierarchy; }

    public static T Script<T>() where T : MonoBehaviour { return (T)Scenes.Script(typeof(T).Name); }
}

/// <summary>A world for the game scene's tests: a border of block 1 around empty cells.</summary>
class TestWorld
{
    public readonly int Width, Height;
    readonly System.Collections.Generic.List<byte>[] cells;

    public TestWorld(int width = 10, int height = 8)
    {
        Width = width; Height = height;
        cells = new System.Collections.Generic.List<byte>[width * height];
        for (int i = 0; i < cells.Length; i++)
        {
            int x = i % width, y = i / width;
            Set(x, y, x == 0 || y == 0 || x == width - 1 || y == height - 1 ? 1 : 0);
        }
    }

    /// <summary>Sets a cell to an id followed by its extra bytes.</summary>
    public TestWorld Set(int x, int y, int id, params byte[] extra)
    {
        var b = new System.Collections.Generic.List<byte> { (byte)(id >> 8), (byte)id };
        b.AddRange(extra);
        cells[y * Width + x] = b;
        return this;
    }

    public string Hex { get { return string.Concat(cells.SelectMany(c => c).Select(b => b.ToString("x2"))); } }

    /// <summary>Loads the game scene, joins and receives this world as the local player (id 1).</summary>
    public HandleWorld Join(bool god = false)
    {
        Host.Load("game");
        Host.Script<connection>().t.IsBackground = true;
        Host.Server("\\u0100 x:" + Hex + " i:" + Width + " i:" + Height + " s:alice i:1");
        Host.Server("\\u0101 i:1 f:1 f:-1 s:me x:0000000000 i:0");
        if (god) Host.Server("\\u0104 i:1 b:true b:true");
        Host.Frames(2);
        return Host.Script<HandleWorld>();
    }
}
