/*
 * Keeps one line-delimited JSON connection to the game server, turns command batches into frames
 * and hands each answer back to the command that asked for it. Open starts a background task that
 * connects, reads lines and posts everything as Event records into a concurrent queue. Poll runs
 * on the main thread through ProtocolPump's Update and PollAll; it drains that queue, writes the
 * outbox once connected, matches result frames to sentCommands and calls the listener. A
 * generation counter, moved on by every open and close, lets Poll drop events from sockets already
 * replaced. A timeout or a broken link ends the connection through Fail.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Client;
using i;
using UnityEngine;

namespace J
{
	/// <summary>
	/// The game server connection: TCP to "host:port", one JSON object per line each way.
	/// Client to server: {"t":"login",...} (the session's log-in) and
	/// {"t":"batch","id":N,"commands":[{"cmd":NAME,"params":[[NAME,VALUE],...]},...]}.
	/// Server to client: {"t":"login",...} (the session's player), {"t":"error","code":C,"message":M}
	/// (the session is refused) and, per command, {"t":"result","id":N,"index":I,"error":C,
	/// "message":M,"results":[...],"named":{...}}.
	/// Connecting, reading and writing run in the background; the frame loop polls the client, which
	/// then hands answers and connection events to its listener on the main thread.
	/// </summary>
	public class ProtocolClient : IDisposable
	{
		/// <summary>
		/// Connected carries the new writer; ConnectFailed means no socket came up; Closed means
		/// the server ended the stream; Broken means a read, a parse or a write threw.
		/// </summary>
		private enum EventKind
		{
			Connected,
			ConnectFailed,
			Frame,
			Closed,
			Broken
		}

		private sealed class Event
		{
			/// <summary>
			/// The generation the event's socket was opened under; Poll drops events whose number
			/// no longer matches.
			/// </summary>
			public int Generation;
			public EventKind Kind;
			public JsonObject Frame;
			public StreamWriter Writer;
		}

		/// <summary>
		/// Every client not yet disposed, always used under its own lock; the static helpers work
		/// on snapshots of it.
		/// </summary>
		private static readonly List<ProtocolClient> openClients = new List<ProtocolClient>();

		private static GameObject pumpObject;

		private readonly ProtocolListener listener;

		private readonly string address;

		private readonly double timeoutSeconds;

		private readonly bool facebookGame;

		private readonly ConcurrentQueue<Event> events = new ConcurrentQueue<Event>();

		/// <summary>
		/// Lines written before the connection is up; Open clears it, so lines from an earlier
		/// connection never reach a new one.
		/// </summary>
		private readonly List<string> outbox = new List<string>();

		/// <summary>
		/// The key is the frame id shifted left 8 bits, or'd with the command's place in the frame:
		/// frame 3, third command gives 3 * 256 + 2 = 770.
		/// </summary>
		private readonly Dictionary<int, INetworkRequest> sentCommands = new Dictionary<int, INetworkRequest>();

		/// <summary>
		/// Restarted on opening, on sending a batch and on each received frame; Poll compares it
		/// with the timeout only while an answer is awaited.
		/// </summary>
		private readonly Stopwatch sinceActivity = new Stopwatch();

		private TcpClient tcp;

		private StreamWriter writer;

		private int generation;

		/// <summary>
		/// Frame ids only grow over the client's life, so frames sent before a reconnect never
		/// share an id with later ones.
		/// </summary>
		private int nextFrameId;

		private bool bundling = true;

		/// <summary>
		/// Set by Connect and again by a received log-in, so a reconnect through Resume logs in
		/// once more.
		/// </summary>
		private bool withLogin;

		private bool awaitingLogin;

		private bool connected;

		private bool loggedIn;

		private bool canResume;

		private bool disposed;

		private CommandBatch pendingBatch;

		/// <param name="timeout">Seconds to wait for an answer; 0 takes the default of 20.</param>
		public ProtocolClient(ProtocolListener listener, string address, int timeout, bool facebookGame)
		{
			this.listener = listener;
			this.address = address;
			this.timeoutSeconds = timeout > 0 ? timeout : 20.0;
			this.facebookGame = facebookGame;
			lock (ProtocolClient.openClients)
			{
				ProtocolClient.openClients.Add(this);
			}
			ProtocolClient.EnsurePump();
		}

		// ---- session data (sent with the log-in, then as the server answered it) ------------------

		public string Nickname { get; set; }

		public string Password { get; set; }

		public string SocialId { get; set; }

		public string SocialName { get; set; }

		public int SocialNetworkType { get; set; }

		public string SocialToken { get; set; }

		public string Language { get; set; }

		public string Edition { get; set; }

		public string VersionHash { get; set; }

		/// <summary>Whether the player still has to accept changed terms.</summary>
		public bool HasAgbUpdate { get; private set; }

		public string userId { get; private set; }

		public string serverId { get; private set; }

		/// <summary>
		/// Write-only aliases that forward to the session properties above; BCk reads HasAgbUpdate.
		/// </summary>
		public string BCj { set { this.Nickname = value; } }

		public string BCK { set { this.Password = value; } }

		public string BCO { set { this.SocialId = value; } }

		public string BCp { set { this.SocialName = value; } }

		public int BCP { set { this.SocialNetworkType = value; } }

		public string BCQ { set { this.SocialToken = value; } }

		public string BCo { set { this.Language = value; } }

		public string BCn { set { this.Edition = value; } }

		public string BCq { set { this.VersionHash = value; } }

		public bool BCk { get { return this.HasAgbUpdate; } }

		// ---- requests ---------------------------------------------------------------------------

		/// <summary>Sends each command in its own frame when false (the single-batch channel).</summary>
		public void SupportsCommandBundling(bool enabled)
		{
			this.bundling = enabled;
		}

		/// <summary>Opens the connection, logging in with the session data when login is true.</summary>
		public void Connect(bool login)
		{
			// Set before Open, which reads it to put the log-in frame first in the outbox.
			this.withLogin = login;
			this.Open();
		}

		public void A(bool login)
		{
			this.Connect(login);
		}

		/// <summary>Sends the batch (opening the connection if needed); each answer reaches the listener.</summary>
		public void RequestCommand(CommandBatch batch)
		{
			// Kept for Resume; clearing canResume means a retry offered by an earlier failure no
			// longer applies.
			this.pendingBatch = batch;
			this.canResume = false;
			if (this.tcp == null)
			{
				this.Open();
			}
			// Must follow Open, which empties the outbox, so the batch is queued behind the
			// log-in.
			this.QueueBatch(batch);
		}

		public void A(CommandBatch batch)
		{
			this.RequestCommand(batch);
		}

		/// <summary>Logged in over a live connection.</summary>
		public bool IsConnected()
		{
			return this.connected && this.loggedIn;
		}

		public bool C()
		{
			return this.IsConnected();
		}

		/// <summary>Whether the last connection error can be retried (a batch was under way).</summary>
		public bool CanResume()
		{
			return this.canResume && this.pendingBatch != null;
		}

		public bool F()
		{
			return this.CanResume();
		}

		/// <summary>Reconnects (logging in again if the session did) and sends the pending batch again.</summary>
		public void Resume()
		{
			// Open clears sentCommands, so the pending batch is sent again under new frame ids.
			this.canResume = false;
			this.Open();
			if (this.pendingBatch != null)
			{
				this.QueueBatch(this.pendingBatch);
			}
		}

		public void b()
		{
			this.Resume();
		}

		public void Dispose()
		{
			this.disposed = true;
			this.CloseSocket();
			lock (ProtocolClient.openClients)
			{
				ProtocolClient.openClients.Remove(this);
			}
		}

		public void a()
		{
			this.Dispose();
		}

		// ---- connection ---------------------------------------------------------------------------

		private void Open()
		{
			this.CloseSocket();
			this.outbox.Clear();
			this.sentCommands.Clear();
			// The task captures gen; its events count only while no later Open or CloseSocket has
			// moved generation on.
			int gen = ++this.generation;
			this.sinceActivity.Restart();
			if (this.withLogin)
			{
				this.awaitingLogin = true;
				this.outbox.Add(this.LoginFrame().ToJsonString());
			}
			string host;
			int port;
			// An address that does not split into host and port posts ConnectFailed instead of
			// failing at once, so Poll reports it on the main thread like any other failure.
			if (!ProtocolClient.ParseAddress(this.address, out host, out port))
			{
				Logger.Error(LogCat.NETWORK, "ProtocolClient: bad server address '" + this.address + "'");
				this.events.Enqueue(new Event { Generation = gen, Kind = EventKind.ConnectFailed });
				return;
			}
			TcpClient client = new TcpClient();
			// NoDelay sends each short line at once instead of waiting to join it with later
			// writes.
			client.NoDelay = true;
			this.tcp = client;
			Task.Run(async delegate
			{
				StreamWriter streamWriter;
				StreamReader reader;
				try
				{
					await client.ConnectAsync(host, port).ConfigureAwait(false);
					NetworkStream stream = client.GetStream();
					// No byte order mark precedes the first line, and AutoFlush pushes every
					// WriteLine to the socket at once.
					streamWriter = new StreamWriter(stream, new UTF8Encoding(false));
					streamWriter.AutoFlush = true;
					reader = new StreamReader(stream, Encoding.UTF8);
				}
				catch (Exception)
				{
					this.events.Enqueue(new Event { Generation = gen, Kind = EventKind.ConnectFailed });
					return;
				}
				this.events.Enqueue(new Event { Generation = gen, Kind = EventKind.Connected, Writer = streamWriter });
				try
				{
					string line;
					// End of stream gives Closed; blank lines are skipped; a line that is not a
					// JSON object throws and ends as Broken.
					while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
					{
						if (line.Length > 0)
						{
							this.events.Enqueue(new Event { Generation = gen, Kind = EventKind.Frame, Frame = JsonNode.Parse(line).AsObject() });
						}
					}
					this.events.Enqueue(new Event { Generation = gen, Kind = EventKind.Closed });
				}
				catch (Exception)
				{
					this.events.Enqueue(new Event { Generation = gen, Kind = EventKind.Broken });
				}
			});
		}

		private void CloseSocket()
		{
			this.generation++;
			this.connected = false;
			this.loggedIn = false;
			this.writer = null;
			if (this.tcp != null)
			{
				this.tcp.Close();
				this.tcp = null;
			}
		}

		private bool Awaiting()
		{
			// Decides the timeout in Poll, whether Fail tells the listener, and whether
			// WaitForAnswers keeps waiting.
			return this.awaitingLogin || this.sentCommands.Count > 0;
		}

		private void QueueBatch(CommandBatch batch)
		{
			this.sinceActivity.Restart();
			JsonArray bundle = null;
			int bundleId = 0;
			// Bundled, three commands go in one frame with id n and keys n<<8 | 0, 1, 2;
			// unbundled, they go in frames n, n+1 and n+2, each at index 0.
			for (int index = 0; index < batch.GetCommandCount(); index++)
			{
				INetworkRequest command = batch.GetCommand(index);
				if (bundle == null || !this.bundling)
				{
					if (bundle != null)
					{
						this.Send(ProtocolClient.BatchFrame(bundleId, bundle));
					}
					bundle = new JsonArray();
					bundleId = ++this.nextFrameId;
				}
				// bundle.Count before the Add below is this command's index in its frame.
				this.sentCommands[(bundleId << 8) | bundle.Count] = command;
				JsonArray parameters = new JsonArray();
				foreach (KeyValuePair<string, string> parameter in command.GetParameters())
				{
					parameters.Add(new JsonArray(parameter.Key, parameter.Value));
				}
				bundle.Add(new JsonObject { ["cmd"] = command.GetCommandName(), ["params"] = parameters });
			}
			if (bundle != null)
			{
				this.Send(ProtocolClient.BatchFrame(bundleId, bundle));
			}
		}

		private static JsonObject BatchFrame(int id, JsonArray commands)
		{
			return new JsonObject { ["t"] = "batch", ["id"] = id, ["commands"] = commands };
		}

		private JsonObject LoginFrame()
		{
			return new JsonObject
			{
				["t"] = "login",
				["nick"] = this.Nickname,
				["password"] = this.Password,
				["socialId"] = this.SocialId,
				["socialName"] = this.SocialName,
				["socialToken"] = this.SocialToken,
				["socialType"] = this.SocialNetworkType,
				["language"] = this.Language,
				["edition"] = this.Edition,
				["version"] = this.VersionHash,
				["facebook"] = this.facebookGame
			};
		}

		private void Send(JsonObject frame)
		{
			string line = frame.ToJsonString();
			if (this.writer == null)
			{
				this.outbox.Add(line);
				return;
			}
			this.WriteLine(line);
		}

		private void WriteLine(string line)
		{
			try
			{
				this.writer.WriteLine(line);
			}
			catch (Exception)
			{
				// A failed write is posted as Broken instead of handled here, so the connection is
				// torn down on the next Poll.
				this.events.Enqueue(new Event { Generation = this.generation, Kind = EventKind.Broken });
			}
		}

		// ---- main-thread side ---------------------------------------------------------------------

		/// <summary>Handles what arrived since the last call (the frame loop calls this every frame).</summary>
		public void Poll()
		{
			Event ev;
			while (!this.disposed && this.events.TryDequeue(out ev))
			{
				// Events from a socket that was closed or replaced are dropped.
				if (ev.Generation != this.generation)
				{
					continue;
				}
				switch (ev.Kind)
				{
				case EventKind.Connected:
					this.connected = true;
					this.writer = ev.Writer;
					// The log-in, if any, is written first, then the batches in the order they
					// were queued.
					foreach (string line in this.outbox.ToArray())
					{
						this.WriteLine(line);
					}
					this.outbox.Clear();
					break;
				case EventKind.ConnectFailed:
					// A failed connect offers no retry; a closed or broken link does.
					this.Fail(new ConnectFailedMessage(), false);
					break;
				case EventKind.Closed:
					this.Fail(new ConnectionClosedMessage(), true);
					break;
				case EventKind.Broken:
					this.Fail(new ConnectionError(), true);
					break;
				case EventKind.Frame:
					this.sinceActivity.Restart();
					this.HandleFrame(ev.Frame);
					break;
				}
			}
			// Checked after draining so answers that just arrived count; with the default, 20
			// seconds with no frame and no new batch while awaiting ends the connection.
			if (!this.disposed && this.Awaiting() && this.sinceActivity.Elapsed.TotalSeconds > this.timeoutSeconds)
			{
				Logger.Warning(LogCat.NETWORK, "ProtocolClient: no answer from " + this.address);
				this.Fail(new ConnectionError(), true);
			}
		}

		/// <summary>Drops the connection; the listener hears of it only if an answer was awaited.</summary>
		private void Fail(object message, bool resumable)
		{
			// Read before clearing: a drop while nothing was awaited is silent and leaves
			// canResume as it was.
			bool awaited = this.Awaiting();
			this.CloseSocket();
			this.awaitingLogin = false;
			this.sentCommands.Clear();
			if (awaited)
			{
				this.canResume = resumable;
				this.listener.OnMessage(message);
			}
		}

		private void HandleFrame(JsonObject frame)
		{
			string kind = ProtocolClient.Str(frame["t"]);
			if (kind == "login")
			{
				// The server's answer overwrites the session data, and withLogin is set so later
				// reconnects log in again.
				this.userId = ProtocolClient.Str(frame["userId"]);
				this.serverId = ProtocolClient.Str(frame["serverId"]);
				this.Nickname = ProtocolClient.Str(frame["nick"]);
				this.Password = ProtocolClient.Str(frame["password"]);
				this.SocialId = ProtocolClient.Str(frame["socialId"]);
				// The name comes as the client sent it at facebookconnect, base64.
				this.SocialName = Encoding.UTF8.GetString(Convert.FromBase64String(ProtocolClient.Str(frame["socialName"]) ?? string.Empty));
				this.SocialNetworkType = ProtocolClient.Int(frame["socialType"]);
				// A string "1" and a JSON true both count, since Str turns true into "1".
				this.HasAgbUpdate = ProtocolClient.Str(frame["agb"]) == "1";
				this.loggedIn = true;
				this.withLogin = true;
				this.awaitingLogin = false;
				this.listener.OnMessage(new LoginSucceededMessage());
			}
			else if (kind == "error")
			{
				// All pending answers are dropped, but the socket stays open and loggedIn keeps
				// its value.
				this.awaitingLogin = false;
				this.sentCommands.Clear();
				this.listener.OnMessage(new ServerErrorMessage((INetworkRequest.ErrorCodes)ProtocolClient.Int(frame["code"]), ProtocolClient.Str(frame["message"])));
			}
			else if (kind == "result")
			{
				// Built as in QueueBatch; an unknown key, such as one for a command sent before a
				// reconnect, is ignored.
				int key = (ProtocolClient.Int(frame["id"]) << 8) | ProtocolClient.Int(frame["index"]);
				INetworkRequest command;
				if (!this.sentCommands.TryGetValue(key, out command))
				{
					return;
				}
				this.sentCommands.Remove(key);
				List<string> results = new List<string>();
				// Missing results or named give empty collections, and a missing error code reads
				// as 0.
				JsonArray values = frame["results"] as JsonArray;
				if (values != null)
				{
					foreach (JsonNode value in values)
					{
						results.Add(ProtocolClient.Str(value));
					}
				}
				Dictionary<string, string> named = new Dictionary<string, string>();
				JsonObject names = frame["named"] as JsonObject;
				if (names != null)
				{
					foreach (KeyValuePair<string, JsonNode> pair in names)
					{
						named[pair.Key] = ProtocolClient.Str(pair.Value);
					}
				}
				command.SetResponse((INetworkRequest.ErrorCodes)ProtocolClient.Int(frame["error"]), ProtocolClient.Str(frame["message"]), results, named);
				this.listener.OnCommand(command);
			}
		}

		/// <summary>
		/// Strings come back as they are, booleans as "1" or "0", and everything else as JSON text:
		/// 42 gives "42", and a missing node gives null.
		/// </summary>
		private static string Str(JsonNode node)
		{
			if (node == null)
			{
				return null;
			}
			JsonValue value = node as JsonValue;
			string text;
			if (value != null && value.TryGetValue<string>(out text))
			{
				return text;
			}
			bool flag;
			if (value != null && value.TryGetValue<bool>(out flag))
			{
				return flag ? "1" : "0";
			}
			return node.ToJsonString();
		}

		/// <summary>
		/// Returns 0 when the text does not parse: "4.5" and a missing node both give 0.
		/// </summary>
		private static int Int(JsonNode node)
		{
			int number;
			int.TryParse(ProtocolClient.Str(node), out number);
			return number;
		}

		private static bool ParseAddress(string text, out string host, out int port)
		{
			host = null;
			port = 0;
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			// Splits at the last colon, so "a:b:80" gives host "a:b" and port 80; no colon, or a
			// colon in first place, fails.
			int colon = text.LastIndexOf(':');
			if (colon <= 0 || !int.TryParse(text.Substring(colon + 1), out port))
			{
				return false;
			}
			host = text.Substring(0, colon);
			return true;
		}

		// ---- frame loop -----------------------------------------------------------------------------

		/// <summary>Polls every open client.</summary>
		public static void PollAll()
		{
			ProtocolClient[] clients;
			lock (ProtocolClient.openClients)
			{
				// A snapshot, so clients can be disposed while being polled without the lock held.
				clients = ProtocolClient.openClients.ToArray();
			}
			foreach (ProtocolClient client in clients)
			{
				client.Poll();
			}
		}

		/// <summary>
		/// For a host that steps frames faster than real time (the player stand-in): waits, at most
		/// maxMilliseconds, while an open client awaits an answer that has not arrived yet.
		/// </summary>
		public static void WaitForAnswers(int maxMilliseconds)
		{
			Stopwatch waited = Stopwatch.StartNew();
			while (waited.ElapsedMilliseconds < maxMilliseconds)
			{
				lock (ProtocolClient.openClients)
				{
					// Returns once no client both awaits an answer and has nothing queued,
					// checking about every millisecond.
					if (!ProtocolClient.openClients.Exists(c => !c.disposed && c.Awaiting() && c.events.IsEmpty))
					{
						return;
					}
				}
				System.Threading.Thread.Sleep(1);
			}
		}

		/// <summary>Closes every open client.</summary>
		public static void CloseAll()
		{
			ProtocolClient[] clients;
			lock (ProtocolClient.openClients)
			{
				clients = ProtocolClient.openClients.ToArray();
			}
			foreach (ProtocolClient client in clients)
			{
				client.Dispose();
			}
		}

		private static void EnsurePump()
		{
			if (ProtocolClient.pumpObject == null)
			{
				// Created once and kept across scene loads; its Update drives PollAll.
				ProtocolClient.pumpObject = new GameObject("ProtocolPump");
				UnityEngine.Object.DontDestroyOnLoad(ProtocolClient.pumpObject);
				ProtocolClient.pumpObject.AddComponent<ProtocolPump>();
			}
		}
	}

	/// <summary>Polls the open protocol clients once per frame.</summary>
	public class ProtocolPump : MonoBehaviour
	{
		private void Update()
		{
			ProtocolClient.PollAll();
		}
	}
}
