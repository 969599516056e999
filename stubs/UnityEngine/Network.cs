// Stand-in for the Unity engine's legacy networking (not the real engine): two programs on this machine over loopback TCP, one text line a message.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public enum NetworkPeerType { Disconnected, Server, Client, Connecting }
	public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }
	public enum NetworkConnectionError { NoError, ConnectionFailed, TooManyConnectedPlayers, AlreadyConnectedToAnotherServer, CreateSocketOrThreadFailure }
	public enum NetworkDisconnection { LostConnection, Disconnected }

	public struct NetworkPlayer
	{
		readonly int index;
		readonly string ip;
		internal NetworkPlayer(int index, string ip) { this.index = index; this.ip = ip; }
		internal int Index { get { return index; } }
		public string ipAddress { get { return ip ?? "127.0.0.1"; } }
		public override string ToString() { return index.ToString(); }
	}

	public static class Network
	{
		// one connection to the other program; PING/PONG are answered on its reader thread, the rest goes to the frame thread
		sealed class Peer
		{
			public TcpClient tcp = new TcpClient();
			public NetworkPlayer player;
			public volatile int ping;
			public volatile bool bye;
			StreamWriter writer;
			Timer pinger;

			public void Start(int g)
			{
				NetworkStream stream;
				try { tcp.NoDelay = true; stream = tcp.GetStream(); } catch { Post(g, () => OnClosed(this)); return; }
				writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n" };
				pinger = new Timer(_ => Send("PING " + Stopwatch.GetTimestamp()), null, 0, 1000);
				var reader = new StreamReader(stream, Encoding.UTF8);
				new Thread(() => Read(reader, g)) { IsBackground = true }.Start();
			}

			void Read(StreamReader reader, int g)
			{
				try
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						if (line.StartsWith("PING ")) Send("PONG " + line.Substring(5));
						else if (line.StartsWith("PONG ")) ping = (int)((Stopwatch.GetTimestamp() - long.Parse(line.Substring(5))) * 1000 / Stopwatch.Frequency);
						else if (line == "BYE") bye = true;
						else { string l = line; Post(g, () => OnLine(this, l)); }
					}
				}
				catch { }
				Post(g, () => OnClosed(this));
			}

			public void Send(string line)
			{
				lock (this)
				{
					try { writer.WriteLine(line); writer.Flush(); } catch { }
				}
			}

			public void Close(bool sayBye)
			{
				pinger?.Dispose();
				lock (this)
				{
					try { if (sayBye) { writer.WriteLine("BYE"); writer.Flush(); } tcp.Client.Shutdown(SocketShutdown.Send); } catch { }
					tcp.Close();
				}
			}
		}

		static readonly Queue<Action> inbox = new Queue<Action>();
		static readonly List<Peer> peers = new List<Peer>();
		static readonly List<KeyValuePair<int, string>> buffered = new List<KeyValuePair<int, string>>();
		static volatile int gen;
		static NetworkPeerType state;
		static TcpListener listener;
		static Peer pending;
		static int maxConnections, myIndex, nextPlayer;
		static bool sending = true;

		public static bool isMessageQueueRunning = true;
		public static NetworkPeerType peerType { get { return state; } }
		public static bool isServer { get { return state == NetworkPeerType.Server; } }
		/// <summary>
		/// The address is fixed to loopback here, unlike Unity, which reports this machine's own
		/// address for the local player.
		/// </summary>
		public static NetworkPlayer player { get { return new NetworkPlayer(myIndex, "127.0.0.1"); } }
		public static NetworkPlayer[] connections { get { return peers.Select(p => p.player).ToArray(); } }

		/// <summary>
		/// Always false here, without looking at the machine's addresses, unlike Unity, which
		/// checks whether the machine has a public IP address.
		/// </summary>
		public static bool HavePublicAddress() { return false; }

		public static int GetLastPing(NetworkPlayer p)
		{
			var peer = peers.FirstOrDefault(x => x.player.Index == p.Index);
			return peer == null ? -1 : peer.ping;
		}

		/// <summary>
		/// The group is ignored: one flag pauses or resumes sending for every group at once,
		/// whereas Unity switches sending on and off per group.
		/// </summary>
		public static void SetSendingEnabled(int group, bool enabled) { sending = enabled; }

		public static void RemoveRPCs(NetworkPlayer p) { buffered.RemoveAll(b => b.Key == p.Index); }

		// only Network.Instantiate makes player objects, and the scripts never call it: nothing to destroy
		public static void DestroyPlayerObjects(NetworkPlayer p) { }

		/// <summary>
		/// useNat is ignored, so no NAT punchthrough is tried, unlike Unity when it is true.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (state != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			// Only the loopback interface listens here, so programs on other machines cannot
			// connect, unlike a Unity server, which accepts remote clients.
			var l = new TcpListener(IPAddress.Loopback, listenPort);
			try { l.Start(); }
			catch (SocketException e)
			{
				Debug.Log("Network: cannot listen on port " + listenPort + ": " + e.Message);
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			Subscribe();
			listener = l;
			state = NetworkPeerType.Server;
			Console.WriteLine("Network: server on 127.0.0.1:" + listenPort);
			maxConnections = connections;
			myIndex = 0;
			nextPlayer = 1;
			int g = gen;
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						var peer = new Peer { tcp = l.AcceptTcpClient() };
						var ep = (IPEndPoint)peer.tcp.Client.RemoteEndPoint;
						peer.Start(g);
						Post(g, () => OnAccepted(peer, ep.Address.ToString()));
					}
				}
				catch { }
			}) { IsBackground = true }.Start();
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string ip, int remotePort)
		{
			if (state != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			Subscribe();
			state = NetworkPeerType.Connecting;
			var peer = pending = new Peer();
			int g = gen;
			IPAddress address;
			// this stand-in reaches programs on this machine only
			if (!IPAddress.TryParse(ip, out address) || !IPAddress.IsLoopback(address))
			{
				Debug.Log("Network: " + ip + " is not an address on this machine");
				Post(g, () => Fail(peer, NetworkConnectionError.ConnectionFailed));
				return NetworkConnectionError.NoError;
			}
			peer.player = new NetworkPlayer(0, ip);
			new Thread(() =>
			{
				try { peer.tcp.Connect(address, remotePort); }
				catch
				{
					Post(g, () => Fail(peer, NetworkConnectionError.ConnectionFailed));
					return;
				}
				peer.Start(g);
			}) { IsBackground = true }.Start();
			return NetworkConnectionError.NoError;
		}

		/// <summary>
		/// timeout is ignored and the sockets close at once, whereas Unity uses it as how long, in
		/// milliseconds, to wait for the disconnect notice to reach the other side.
		/// </summary>
		public static void Disconnect(int timeout = 200)
		{
			if (state == NetworkPeerType.Disconnected) return;
			bool connected = state != NetworkPeerType.Connecting;
			Close(true);
			Console.WriteLine("Network: disconnected");
			if (connected) Post(gen, () => Host.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected));
		}

		// tests: closes every socket and forgets queued messages and buffered RPCs
		public static void Reset()
		{
			Close(false);
			lock (inbox) inbox.Clear();
			isMessageQueueRunning = true;
			sending = true;
			Host.BeforeFrame -= Pump;
		}

		static void Close(bool sayBye)
		{
			gen++;
			foreach (var p in peers) p.Close(sayBye);
			pending?.Close(false);
			listener?.Stop();
			peers.Clear();
			buffered.Clear();
			pending = null;
			listener = null;
			state = NetworkPeerType.Disconnected;
			myIndex = 0;
		}

		static void Subscribe()
		{
			Host.BeforeFrame -= Pump;
			Host.BeforeFrame += Pump;
		}

		static void Post(int g, Action a)
		{
			lock (inbox) inbox.Enqueue(() => { if (g == gen) a(); });
		}

		// runs at the start of each frame on the frame thread
		static void Pump()
		{
			while (true)
			{
				Action a;
				lock (inbox)
				{
					if (!isMessageQueueRunning || inbox.Count == 0) return;
					a = inbox.Dequeue();
				}
				try { a(); } catch (Exception e) { Debug.Log("Network: " + e); }
			}
		}

		static void Fail(Peer peer, NetworkConnectionError error)
		{
			if (pending != peer) return;
			peer.Close(false);
			pending = null;
			state = NetworkPeerType.Disconnected;
			Console.WriteLine("Network: failed to connect: " + error);
			Host.Broadcast("OnFailedToConnect", error);
		}

		static void OnAccepted(Peer peer, string ip)
		{
			if (state != NetworkPeerType.Server || peers.Count >= maxConnections)
			{
				peer.Send("FULL");
				peer.Close(false);
				return;
			}
			peer.player = new NetworkPlayer(nextPlayer++, ip);
			peers.Add(peer);
			peer.Send("WELCOME " + peer.player.Index);
			foreach (var b in buffered) peer.Send(b.Value);
			Console.WriteLine("Network: player " + peer.player + " connected");
			Host.Broadcast("OnPlayerConnected");
		}

		static void OnLine(Peer peer, string line)
		{
			if (line.StartsWith("WELCOME "))
			{
				if (pending != peer) return;
				pending = null;
				myIndex = int.Parse(line.Substring(8));
				peers.Add(peer);
				state = NetworkPeerType.Client;
				Console.WriteLine("Network: connected to " + peer.player.ipAddress);
				Host.Broadcast("OnConnectedToServer");
			}
			else if (line == "FULL") Fail(peer, NetworkConnectionError.TooManyConnectedPlayers);
			else if (line.StartsWith("RPC") && peers.Contains(peer))
			{
				if (line[3] == 'B' && state == NetworkPeerType.Server) buffered.Add(new KeyValuePair<int, string>(peer.player.Index, line));
				string[] parts = line.Split('\t');
				var args = new object[parts.Length - 2];
				for (int i = 0; i < args.Length; i++) args[i] = Decode(parts[i + 2]);
				Console.WriteLine("Network: RPC " + parts[1] + "(" + string.Join(", ", args) + ") received");
				// The line names no view, so the call goes to every object with a NetworkView,
				// whereas Unity delivers an RPC only to the scripts of the one NetworkView whose
				// ID it carries.
				Invoke(null, parts[1], args);
			}
		}

		static void OnClosed(Peer peer)
		{
			if (pending == peer) { Fail(peer, NetworkConnectionError.ConnectionFailed); return; }
			if (!peers.Remove(peer)) return;
			peer.Close(false);
			if (state == NetworkPeerType.Server)
			{
				buffered.RemoveAll(b => b.Key == peer.player.Index);
				Console.WriteLine("Network: player " + peer.player + " disconnected");
				Host.Broadcast("OnPlayerDisconnected", peer.player);
			}
			else
			{
				Close(false);
				Console.WriteLine("Network: server closed the connection");
				Post(gen, () => Host.Broadcast("OnDisconnectedFromServer", peer.bye ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection));
			}
		}

		internal static void SendRpc(NetworkView view, string name, RPCMode mode, object[] args)
		{
			if (state == NetworkPeerType.Server || state == NetworkPeerType.Client)
			{
				bool keep = mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered;
				var line = new StringBuilder(keep ? "RPCB\t" : "RPC\t").Append(name);
				foreach (var a in args) line.Append('\t').Append(Encode(a));
				if (keep) buffered.Add(new KeyValuePair<int, string>(myIndex, line.ToString()));
				if (sending && !(mode == RPCMode.Server && state == NetworkPeerType.Server))
					foreach (var p in peers) p.Send(line.ToString());
			}
			// the call is sent before it runs here, so a local call that pauses sending (a level load) still goes out
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && state == NetworkPeerType.Server))
				Invoke(view.gameObject, name, args);
		}

		static string Encode(object a)
		{
			if (a is int) return "i" + ((int)a).ToString(CultureInfo.InvariantCulture);
			if (a is float) return "f" + ((float)a).ToString("R", CultureInfo.InvariantCulture);
			if (a is bool) return (bool)a ? "b1" : "b0";
			return "s" + Convert.ToString(a, CultureInfo.InvariantCulture).Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static object Decode(string s)
		{
			string v = s.Substring(1);
			switch (s[0])
			{
				case 'i': return int.Parse(v, CultureInfo.InvariantCulture);
				case 'f': return float.Parse(v, CultureInfo.InvariantCulture);
				case 'b': return v == "1";
			}
			var sb = new StringBuilder();
			for (int i = 0; i < v.Length; i++)
			{
				if (v[i] == '\\' && i + 1 < v.Length)
				{
					char c = v[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else sb.Append(v[i]);
			}
			return sb.ToString();
		}

		// calls the [RPC] method of that name on the scripts of target, or (target null) of every object that holds a NetworkView
		static void Invoke(GameObject target, string name, object[] args)
		{
			foreach (MonoBehaviour mb in Object.FindSceneObjectsOfType(typeof(MonoBehaviour)))
			{
				if (mb == null) continue;
				if (target != null ? mb.gameObject != target : mb.GetComponent(typeof(NetworkView)) == null) continue;
				for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					// A method matches only when its parameter count equals the argument count, so
					// an RPC method with Unity's optional trailing NetworkMessageInfo parameter is
					// never called here.
					var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.IsDefined(typeof(RPCAttribute), false) && x.GetParameters().Length == args.Length);
					if (m == null) continue;
					var ps = m.GetParameters();
					var call = new object[args.Length];
					for (int i = 0; i < args.Length; i++) call[i] = Convert.ChangeType(args[i], ps[i].ParameterType, CultureInfo.InvariantCulture);
					try { m.Invoke(mb, call); }
					catch (TargetInvocationException e) { Debug.Log("RPC " + name + ": " + e.InnerException); }
					break;
				}
			}
		}
	}
}
