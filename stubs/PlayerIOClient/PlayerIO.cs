// Stand-in for the multiplayer client library and its servers (a game's server is not rebuilt):
// authenticating, unless the host refuses it, and joining a room succeed at once; the join's
// callback reaches the game on the main thread at the host's next Dispatch, as the library's
// replies arrive after the caller goes on. A connection keeps what the client sends, and the
// host (example/ or a test) plays the server by delivering messages or dropping it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlayerIOClient
{
    public delegate void Callback<T>(T value);
    public delegate void MessageReceivedEventHandler(object sender, Message e);
    public delegate void DisconnectEventHandler(object sender, string message);

    public class PlayerIOError : Exception
    {
        public PlayerIOError(string message) : base(message) { }
    }

    public static class PlayerIO
    {
        /// <summary>Host member: when set, the server refuses to authenticate with this message.</summary>
        public static string Refusal;

        public static void Authenticate(string gameId, string connectionId, Dictionary<string, string> authenticationArguments, string[] playerInsightSegments, Callback<Client> successCallback, Callback<PlayerIOError> errorCallback)
        {
            if (Refusal != null) errorCallback(new PlayerIOError(Refusal));
            else successCallback(new Client());
        }

        static readonly List<Action> pending = new List<Action>();

        /// <summary>Host member: runs the callbacks that arrived since the last frame.</summary>
        public static void Dispatch()
        {
            Action[] now = pending.ToArray();
            pending.Clear();
            foreach (Action a in now) a();
        }

        internal static void Later(Action a) { pending.Add(a); }
    }

    public class Client
    {
        public Multiplayer Multiplayer { get { return new Multiplayer(); } }
    }

    public class Multiplayer
    {
        public void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, Dictionary<string, string> joinData, Callback<Connection> successCallback)
        {
            CreateJoinRoom(roomId, roomType, visible, roomData, joinData, successCallback, null);
        }

        public void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, Dictionary<string, string> joinData, Callback<Connection> successCallback, Callback<PlayerIOError> errorCallback)
        {
            var con = new Connection { RoomId = roomId, RoomType = roomType };
            Connection.Last = con;
            PlayerIO.Later(() => successCallback(con));
        }
    }

    public class Connection
    {
        /// <summary>The room most recently joined, for the host to play the server on.</summary>
        public static Connection Last;
        /// <summary>Hears each message the client sends.</summary>
        public static Action<Message> Sending;
        public string RoomId, RoomType;
        public readonly List<Message> Sent = new List<Message>();
        public bool Connected = true;
        public event MessageReceivedEventHandler OnMessage;
        public event DisconnectEventHandler OnDisconnect;

        public void Send(string type, params object[] parameters) { Send(Message.Create(type, parameters)); }

        public void Send(Message message)
        {
            if (!Connected) return;
            Sent.Add(message);
            if (Sending != null) Sending(message);
        }

        public void Disconnect() { Connected = false; }

        /// <summary>The server sends a message to this client.</summary>
        public void Deliver(Message message) { if (Connected && OnMessage != null) OnMessage(this, message); }

        /// <summary>The server drops this client with a reason.</summary>
        public void Drop(string reason)
        {
            if (!Connected) return;
            Connected = false;
            if (OnDisconnect != null) OnDisconnect(this, reason);
        }
    }

    /// <summary>A typed message; reading a value as another type throws.</summary>
    public class Message
    {
        readonly List<object> values = new List<object>();
        public string Type { get; private set; }
        public uint Count { get { return (uint)values.Count; } }

        public static Message Create(string type, params object[] parameters)
        {
            var m = new Message { Type = type };
            m.Add(parameters);
            return m;
        }

        public void Add(params object[] parameters)
        {
            foreach (object p in parameters)
            {
                if (!(p is string || p is int || p is uint || p is long || p is ulong || p is float || p is double || p is bool || p is byte[]))
                    throw new ArgumentException("A message cannot hold a " + (p == null ? "null" : p.GetType().Name));
                values.Add(p);
            }
        }

        T Get<T>(uint index)
        {
            object v = values[(int)index];
            if (!(v is T)) throw new InvalidCastException("Value " + index + " is a " + v.GetType().Name + ", not a " + typeof(T).Name);
            return (T)v;
        }

        public string GetString(uint index) { return Get<string>(index); }
        public int GetInt(uint index) { return Get<int>(index); }
        public long GetLong(uint index) { return Get<long>(index); }
        public float GetFloat(uint index) { return Get<float>(index); }
        public bool GetBoolean(uint index) { return Get<bool>(index); }
        public byte[] GetByteArray(uint index) { return Get<byte[]>(index); }

        public override string ToString()
        {
            return "\\u" + ((int)Type[0]).ToString("x4") + string.Concat(values.Select(v => " " + (v is byte[] ? "x:" + BitConverter.ToString((byte[])v).Replace("-", "").ToLower() : v is string ? "s:" + v : v is bool ? "b:" + v.ToString().ToLower() : v is float ? "f:" + v : v is long ? "l:" + v : v is int ? "i:" + v : v.ToString())));
        }
    }
}
