// Stand-in for the device's GDS server (the real one is not available here), with the device's IPC watchdog.
// It speaks the protocol of LogicModule.GdsClient (GdsClientProtocol) over a WebSocket on a loopback port:
// frames are 'command#json'; requests carry "request_id" and are answered by
// 'response#{"request_id","command","error","hint","result"}'; notifications are 'event.*' frames.
// It keeps datapoints (urn -> id, value), app values, device config values and, for app "logic", the configuration
// folder given on its command line. It has no licences. Typed commands on standard input ("help" lists them).
// The watchdog answers the IPC messages on udp 127.0.0.1:1901 with OK and sends heartbeat requests.
// Usage: dotnet run --project stubs/GdsServer -- [port (8182)] [configuration folder]
namespace GdsServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Net.WebSockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal static class Program
    {
        private const string IpcPrefix = "selsatia:ipc:1.0:";

        private static readonly object Sync = new object();
        private static readonly List<Client> Clients = new List<Client>();
        private static readonly Dictionary<string, Datapoint> Datapoints = new Dictionary<string, Datapoint>();
        private static readonly Dictionary<string, Dictionary<string, string>> AppValues = new Dictionary<string, Dictionary<string, string>>();
        private static readonly Dictionary<string, string> DeviceConfig = new Dictionary<string, string>
        {
            { "AppDeviceName", "LogicEngine" },
            { "DeviceName", "GDS stand-in" },
            { "SyslogSeverity", "6" },
        };

        private static string configurationFolder;

        internal static void Main(string[] args)
        {
            var port = args.Length >= 1 ? int.Parse(args[0]) : 8182;
            configurationFolder = args.Length >= 2 ? Path.GetFullPath(args[1]) : null;

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"GDS stand-in on ws://127.0.0.1:{port}/, configuration of app 'logic': {configurationFolder ?? "(none)"}");
            Task.Run(() => AcceptLoop(listener));
            Task.Run(Watchdog);
            CommandLoop();
        }

        private static async Task AcceptLoop(HttpListener listener)
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                if (!context.Request.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }

                _ = Task.Run(() => Serve(context));
            }
        }

        private static async Task Serve(HttpListenerContext context)
        {
            var authorization = context.Request.Headers["Authorization"];
            var client = new Client((await context.AcceptWebSocketAsync(null)).WebSocket);
            Console.WriteLine($"client connected{(authorization != null ? " (" + authorization + ")" : string.Empty)}");
            lock (Sync)
            {
                Clients.Add(client);
            }

            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (client.Socket.State == WebSocketState.Open)
                {
                    var result = await client.Socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await client.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        break;
                    }

                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        var frame = Encoding.UTF8.GetString(message.ToArray());
                        message.SetLength(0);
                        Handle(client, frame);
                    }
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is HttpListenerException)
            {
            }

            lock (Sync)
            {
                Clients.Remove(client);
            }

            Console.WriteLine($"client '{client.App}' disconnected");
        }

        private static void Handle(Client client, string frame)
        {
            var spacer = frame.IndexOf('#');
            JObject body = null;
            try
            {
                body = spacer < 0 ? null : JObject.Parse(frame.Substring(spacer + 1));
            }
            catch (JsonException)
            {
            }

            if (body == null)
            {
                Console.WriteLine($"engine> invalid frame: {frame}");
                return;
            }

            var command = frame.Substring(0, spacer);
            switch (command)
            {
                case "log":
                    Console.WriteLine($"log [{body["level"]}]{((bool?)body["syslog"] == true ? " syslog" : string.Empty)}: {body["message"]}");
                    return;
                case "response":
                    Console.WriteLine($"engine> {body["command"]}: {(body["error"]?.Type == JTokenType.String ? "error " + body["error"] : body["result"]?.ToString(Formatting.Indented))}");
                    return;
                case "configuration_state":
                case "event.application":
                    Console.WriteLine($"engine> {command} {body.ToString(Formatting.None)}");
                    return;
            }

            Console.WriteLine($"engine> {frame}");
            if (client.App == null && command != "register")
            {
                Reply(client, command, body, null, "Registration needed", "register first");
                return;
            }

            lock (Sync)
            {
                Request(client, command, body);
            }
        }

        private static void Request(Client client, string command, JObject body)
        {
            Datapoint datapoint;
            switch (command)
            {
                case "register":
                    client.App = (string)body["app"];
                    Reply(client, command, body, true);
                    break;
                case "get_configuration":
                    Reply(client, command, body, new JObject { ["logic"] = configurationFolder });
                    break;
                case "get_app_configuration":
                    Reply(client, command, body, (string)body["app"] == "logic" ? configurationFolder : null);
                    break;
                case "get_app_value":
                    Reply(client, command, body, AppValuesOf(client).GetValueOrDefault((string)body["key"]));
                    break;
                case "set_app_value":
                    AppValuesOf(client)[(string)body["key"]] = (string)body["value"];
                    Reply(client, command, body, null);
                    break;
                case "delete_app_value":
                    AppValuesOf(client).Remove((string)body["key"]);
                    Reply(client, command, body, null);
                    break;
                case "set_device_config":
                    foreach (var property in ((JObject)body["values"]).Properties())
                    {
                        DeviceConfig[property.Name] = property.Value.ToString();
                    }

                    Reply(client, command, body, null);
                    break;
                case "get_device_config":
                    Reply(client, command, body, new JObject(body["keys"].Select(key => new JProperty((string)key, DeviceConfig.GetValueOrDefault((string)key)))));
                    break;
                case "get_id":
                    datapoint = Find((string)body["urn"], true);
                    client.Asked.Add(datapoint.Id);
                    Reply(client, command, body, datapoint.Id);
                    break;
                case "get_value":
                case "set_value":
                    datapoint = Find(body["id"].ToString(), body["id"].Type == JTokenType.String);
                    if (datapoint == null)
                    {
                        Reply(client, command, body, null, "unknown datapoint", "id " + body["id"]);
                        break;
                    }

                    client.Asked.Add(datapoint.Id);
                    if (command == "get_value")
                    {
                        Reply(client, command, body, datapoint.Value);
                        break;
                    }

                    datapoint.Value = body["value"];
                    Reply(client, command, body, null);
                    Console.WriteLine($"datapoint {datapoint.Id} '{datapoint.Urn}' = {datapoint.Value.ToString(Formatting.None)}");
                    Notify(datapoint);
                    break;
                case "set_event_type":
                    client.EventType = (string)body["event_type"];
                    client.Items = new HashSet<string>(body["items"].Select(item => (string)item));
                    Reply(client, command, body, null);
                    break;
                case "get_licenses":
                    Reply(client, command, body, new JObject());
                    break;
                case "refresh_licenses":
                    Reply(client, command, body, false);
                    break;
                default:
                    Reply(client, command, body, null, "unknown command", command);
                    break;
            }
        }

        private static Dictionary<string, string> AppValuesOf(Client client)
        {
            if (!AppValues.TryGetValue(client.App, out var values))
            {
                AppValues[client.App] = values = new Dictionary<string, string>();
            }

            return values;
        }

        /// <summary>Finds a datapoint by urn or id; an unknown urn becomes a new datapoint when create is set.</summary>
        private static Datapoint Find(string urnOrId, bool create)
        {
            var datapoint = Datapoints.Values.FirstOrDefault(d => d.Urn == urnOrId || d.Id.ToString() == urnOrId);
            if (datapoint == null && create)
            {
                datapoint = new Datapoint { Id = Datapoints.Count + 1, Urn = urnOrId, Value = JValue.CreateNull() };
                Datapoints.Add(urnOrId, datapoint);
            }

            return datapoint;
        }

        private static void Notify(Datapoint datapoint)
        {
            var frame = "event.value#" + new JObject { ["id"] = datapoint.Id, ["urn"] = datapoint.Urn, ["value"] = datapoint.Value }.ToString(Formatting.None);
            foreach (var client in Clients.Where(c => c.App != null))
            {
                if (client.EventType == "DataPoints" || client.EventType == "All" || client.Items.Contains(datapoint.Urn)
                    || (client.EventType == "RequestResponse" && client.Asked.Contains(datapoint.Id)))
                {
                    client.Send(frame);
                }
            }
        }

        private static void Reply(Client client, string command, JObject body, JToken result, string error = null, string hint = null)
        {
            var response = new JObject { ["request_id"] = body["request_id"], ["command"] = command, ["error"] = error, ["result"] = result };
            if (hint != null)
            {
                response["hint"] = hint;
            }

            client.Send("response#" + response.ToString(Formatting.None));
        }

        private static void Broadcast(string command, JObject body)
        {
            lock (Sync)
            {
                foreach (var client in Clients.Where(c => c.App != null))
                {
                    if (command.StartsWith("get_", StringComparison.Ordinal))
                    {
                        body["request_id"] = ++client.LastRequestId;
                    }

                    client.Send(command + "#" + body.ToString(Formatting.None));
                }
            }
        }

        private static void CommandLoop()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                switch (words.FirstOrDefault())
                {
                    case "set" when words.Length == 3:
                        JToken value = words[2];
                        lock (Sync)
                        {
                            var datapoint = Find(words[1], true);
                            datapoint.Value = value;
                            Console.WriteLine($"datapoint {datapoint.Id} '{datapoint.Urn}' = {value.ToString(Formatting.None)}");
                            Notify(datapoint);
                        }

                        break;
                    case "list":
                        lock (Sync)
                        {
                            foreach (var datapoint in Datapoints.Values)
                            {
                                Console.WriteLine($"datapoint {datapoint.Id} '{datapoint.Urn}' = {datapoint.Value.ToString(Formatting.None)}");
                            }
                        }

                        break;
                    case "config":
                        Broadcast("event.configuration", new JObject());
                        break;
                    case "loglevel" when words.Length == 2 && int.TryParse(words[1], out var severity):
                        lock (Sync)
                        {
                            DeviceConfig["SyslogSeverity"] = words[1];
                        }

                        Broadcast("event.logging", new JObject { ["syslog_severity"] = severity });
                        break;
                    case "reset" when words.Length == 2 && (words[1] == "begin" || words[1] == "end"):
                        Broadcast("event.state", new JObject { ["state"] = words[1] == "begin" ? "AppDataResetBegin" : "AppDataResetEnd" });
                        break;
                    case "nodestates":
                        Broadcast("get_node_states", new JObject());
                        break;
                    case "loadednodes":
                        Broadcast("get_loaded_nodes", new JObject());
                        break;
                    case "packages":
                        Broadcast("get_node_packages", new JObject());
                        break;
                    case "quit":
                        return;
                    case null:
                        break;
                    default:
                        Console.WriteLine("commands: set <urn> <value> | list | config | loglevel <0-7> | reset begin|end | nodestates | loadednodes | packages | quit");
                        break;
                }
            }
        }

        private static async Task Watchdog()
        {
            UdpClient udp;
            try
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1901));
            }
            catch (SocketException ex)
            {
                Console.WriteLine($"watchdog not started: {ex.Message}");
                return;
            }

            var registered = new Dictionary<string, IPEndPoint>();
            using var heartbeat = new Timer(
                _ =>
                {
                    var request = Encoding.ASCII.GetBytes(IpcPrefix + "heartbeat");
                    lock (registered)
                    {
                        foreach (var endPoint in registered.Values)
                        {
                            udp.Send(request, request.Length, endPoint);
                        }
                    }
                },
                null,
                TimeSpan.FromSeconds(10),
                TimeSpan.FromSeconds(10));

            while (true)
            {
                var received = await udp.ReceiveAsync();
                var message = Encoding.ASCII.GetString(received.Buffer);
                Console.WriteLine($"watchdog< {message.TrimEnd('\0')}");
                if (!message.StartsWith(IpcPrefix, StringComparison.Ordinal))
                {
                    continue;
                }

                var tokens = message.Substring(IpcPrefix.Length).Split(':');
                lock (registered)
                {
                    switch (tokens[0])
                    {
                        case "register" when tokens.Length >= 3:
                            registered[tokens[1]] = new IPEndPoint(IPAddress.Loopback, int.Parse(tokens[2]));
                            break;
                        case "unregister" when tokens.Length >= 2:
                            registered.Remove(tokens[1]);
                            break;
                    }
                }

                var known = tokens[0] == "register" || tokens[0] == "status" || tokens[0] == "heartbeat" || tokens[0] == "unregister";
                var answer = Encoding.ASCII.GetBytes(known ? "OK\0" : "UNHANDLED\0");
                await udp.SendAsync(answer, answer.Length, received.RemoteEndPoint);
            }
        }

        private sealed class Datapoint
        {
            public int Id { get; set; }

            public string Urn { get; set; }

            public JToken Value { get; set; }
        }

        private sealed class Client
        {
            private readonly object sendLock = new object();

            public Client(WebSocket socket)
            {
                this.Socket = socket;
            }

            public WebSocket Socket { get; }

            public string App { get; set; }

            public string EventType { get; set; } = "None";

            public HashSet<string> Items { get; set; } = new HashSet<string>();

            public HashSet<int> Asked { get; } = new HashSet<int>();

            public int LastRequestId { get; set; }

            public void Send(string frame)
            {
                lock (this.sendLock)
                {
                    try
                    {
                        this.Socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                    }
                    catch (WebSocketException ex)
                    {
                        Console.WriteLine($"send to '{this.App}' failed: {ex.Message}");
                    }
                }
            }
        }
    }
}
