// The start: does the host's part that Unity plays for these scripts and no more. It builds the
// scene by name, runs frames in real time, and takes the user's actions and the server's messages
// from standard input, one a line (see README.md).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using PlayerIOClient;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    static int Main(string[] args)
    {
        Engine.Trace = Console.WriteLine;
        Connection.Sending = m => Console.WriteLine("sent " + m);
        Engine.SceneLoader = Scenes.Load;
        // A built game keeps its data in <name>_Data beside its .exe; the update button relies on it.
        string exe = Assembly.GetEntryAssembly().Location;
        string data = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exe), System.IO.Path.GetFileNameWithoutExtension(exe) + "_Data");
        System.IO.Directory.CreateDirectory(data);
        bool mobile = args.Length > 1 && args[1] == "mobile";
        Engine.SetPlatform(mobile ? RuntimePlatform.Android : RuntimePlatform.LinuxPlayer, mobile, data);
        Scenes.Load(args.Length > 0 ? args[0] : "menu");
        var lines = new BlockingCollection<string>();
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        Connection joined = null;
        while (!Engine.Quitted)
        {
            PlayerIO.Dispatch();
            if (Connection.Last != joined && (joined = Connection.Last) != null)
                Console.WriteLine("joined room " + joined.RoomId + " (" + joined.RoomType + ")");
            string line;
            if (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out line))
            {
                try { waitUntil = clock.Elapsed.TotalSeconds + Apply(line); }
                catch (Exception e) { Console.WriteLine("cannot do '" + line + "': " + (e.InnerException ?? e).Message); }
            }
            else if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil)
            {
                Application.Quit();
                if (!Engine.Quitted) { Console.WriteLine("end of input: quitting without confirmation"); break; }
            }
            double now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)Math.Min(now - last, 1 / 3.0));
            last = now;
            Thread.Sleep(Math.Max(0, 20 - (int)((clock.Elapsed.TotalSeconds - now) * 1000)));
        }
        Console.WriteLine("quit");
        Environment.Exit(0);
        return 0;
    }

    /// <summary>Applies one line of input; returns the seconds to wait before the next.</summary>
    public static double Apply(string line)
    {
        string[] w = line.Trim().Split(new[] { ' ' }, 2);
        string rest = w.Length > 1 ? w[1] : string.Empty;
        string[] a = rest.Split(' ');
        switch (w[0])
        {
            case "call": Call(a[0], a[1], a.Length > 2 ? string.Join(" ", a.Skip(2)) : null); break;
            case "type": Type(Scenes.Object(a[0]), rest.Substring(a[0].Length).TrimStart()); break;
            case "axis": Engine.SetAxis(a[0], float.Parse(a[1], CultureInfo.InvariantCulture)); break;
            case "key": Engine.PressKey(a[0]); break;
            case "mouse": Engine.SetMouse(float.Parse(a[0]), float.Parse(a[1]), a[2] == "down"); break;
            case "touch": Engine.SetTouches(new Touch { position = new Vector2(float.Parse(a[0]), float.Parse(a[1])), phase = a[2] == "down" ? TouchPhase.Began : TouchPhase.Ended }); break;
            case "server": Connection.Last.Deliver(ParseMessage(rest)); break;
            case "drop": Connection.Last.Drop(rest); break;
            case "show": Console.WriteLine(Scenes.Show(Scenes.Object(rest))); break;
            case "quit": Application.Quit(); break;
            case "wait": return double.Parse(rest, CultureInfo.InvariantCulture);
            case "": break;
            default: Console.WriteLine("unknown command " + w[0]); break;
        }
        return 0;
    }

    /// <summary>Types into the InputField, or sets the Toggle (true / false) or the Dropdown (its index), as a user's click would.</summary>
    static void Type(GameObject go, string value)
    {
        var field = go.GetComponent<InputField>();
        var toggle = go.GetComponent<Toggle>();
        if (field != null) field.text = value;
        else if (toggle != null) toggle.isOn = bool.Parse(value);
        else go.GetComponent<Dropdown>().value = int.Parse(value);
    }

    /// <summary>What a button, toggle or field event does: calls that public method on the scene's script.</summary>
    public static void Call(string script, string method, string arg)
    {
        MonoBehaviour target = Scenes.Script(script);
        MethodInfo m = target.GetType().GetMethod(method);
        ParameterInfo[] ps = m.GetParameters();
        m.Invoke(target, ps.Length == 0 ? null : new[] { Convert.ChangeType(arg, ps[0].ParameterType, CultureInfo.InvariantCulture) });
    }

    /// <summary>"type value..." with the type literal or as \uXXXX and values i:5 f:1.5 b:true
    /// l:123 s:text x:0a0b; s: takes the words up to the next typed value, \r and \n as escapes.</summary>
    public static Message ParseMessage(string text)
    {
        string[] t = text.Replace("\\r", "\r").Replace("\\n", "\n").Split(' ');
        string type = t[0].StartsWith("\\u") ? ((char)Convert.ToInt32(t[0].Substring(2), 16)).ToString() : t[0];
        var values = new System.Collections.Generic.List<object>();
        for (int i = 1; i < t.Length; i++)
        {
            string v = t[i].Length > 1 ? t[i].Substring(2) : string.Empty;
            switch (t[i].Substring(0, Math.Min(2, t[i].Length)))
            {
                case "i:": values.Add(int.Parse(v)); break;
                case "f:": values.Add(float.Parse(v, CultureInfo.InvariantCulture)); break;
                case "b:": values.Add(bool.Parse(v)); break;
                case "l:": values.Add(long.Parse(v)); break;
                case "x:": values.Add(Enumerable.Range(0, v.Length / 2).Select(k => Convert.ToByte(v.Substring(k * 2, 2), 16)).ToArray()); break;
                case "s:": values.Add(v); break;
                default:
                    // A word without a type goes on the text before it.
                    if (!(values.LastOrDefault() is string)) throw new FormatException("bad value " + t[i]);
                    values[values.Count - 1] += " " + t[i];
                    break;
            }
        }
        Message m = Message.Create(type, values.ToArray());
        return m;
    }
}
