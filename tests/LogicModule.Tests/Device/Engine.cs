/*
 * Provides a test harness that stands in for the GDS and runs the real device wiring against it.
 * FakeGds receives every frame the engine sends through Send and splits it at the first '#' into a
 * command and a JSON body. Log messages go to Log; all other frames are queued per command, and
 * for most commands an answer is fed straight back through MessageReceived on the same thread.
 * Engine builds the logger, protocol, scheduler, GdsService, loader, runtime and updater over one
 * FakeGds in a fresh temporary directory. Configuration and Package write the configuration
 * folders and signed node zips that Engine.Start and Engine.Change point the fake at.
 */
namespace LogicModule.Tests.Device
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using LogicModule.Engine.Core;
    using LogicModule.Engine.Device;
    using LogicModule.Engine.Runner;
    using LogicModule.GdsClient;
    using Newtonsoft.Json.Linq;
    using SharpCompress.Archives.Zip;
    using SharpCompress.Common;
    using SharpCompress.Writers;
    using Xunit;

    /// <summary>
    /// The GDS as the engine sees it: answers the engine's requests from its datapoints, app values, device
    /// config values, configuration path and licences, and keeps every frame the engine sends.
    /// </summary>
    internal sealed class FakeGds : IGdsConnection
    {
        /// <summary>
        /// Upper bound for every blocking wait in these tests (Next, Logged, Started and the test
        /// setup), so a silent engine fails a test after 20 seconds instead of hanging it.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// One blocking queue per command name, created on first use by either side, so a test can
        /// start waiting for a command before the engine has sent it.
        /// </summary>
        private readonly ConcurrentDictionary<string, BlockingCollection<JObject>> sent = new ConcurrentDictionary<string, BlockingCollection<JObject>>();

        /// <summary>
        /// Connect(Uri) raises this without a null check, so the protocol must subscribe before
        /// Connect is called.
        /// </summary>
        public event EventHandler<EventArgs> Connected;

        /// <summary>
        /// Both accessors ignore subscribers, so the fake never reports a disconnect.
        /// </summary>
        public event EventHandler<EventArgs> Disconnected
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Subscriptions are dropped, so the fake never reports a transport error.
        /// </summary>
        public event EventHandler<LogicModule.GdsClient.ErrorEventArgs> ErrorOccurred
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Feed raises this directly, so a subscriber must be attached before any frame is fed.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageReceived;

        /// <summary>
        /// get_device_config answers from this, returning only the requested keys that are present
        /// here.
        /// </summary>
        public Dictionary<string, string> DeviceConfig { get; } = new Dictionary<string, string>();

        /// <summary>
        /// get_app_value reads from this; a missing key gives a null result.
        /// </summary>
        public ConcurrentDictionary<string, string> AppValues { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Datapoint ids are positions in this dictionary's enumeration: get_id returns the urn's
        /// index (-1 if absent), and get_value returns the value at that index.
        /// </summary>
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public JObject Licenses { get; set; } = new JObject();

        public string ConfigurationPath { get; set; }

        /// <summary>Gets or sets the command whose requests are answered with an error.</summary>
        public string Refused { get; set; }

        /// <summary>
        /// Holds the "message" of each log frame; these frames are neither queued nor answered.
        /// </summary>
        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Counts the frames of this command that are still queued, i.e. sent but not yet taken by
        /// Next or Sends.
        /// </summary>
        public int Count(string command)
        {
            return this.Queue(command).Count;
        }

        /// <summary>
        /// Removes and returns the oldest queued frame of the command, failing the test if none
        /// arrives within Wait.
        /// </summary>
        public JObject Next(string command)
        {
            JObject body;
            Assert.True(this.Queue(command).TryTake(out body, Wait), "the engine sent no " + command);
            return body;
        }

        /// <summary>
        /// Like Next, but returns false after a short wait instead of failing; it checks that the
        /// engine stays silent, and it consumes a frame if one arrives.
        /// </summary>
        public bool Sends(string command, int milliseconds = 300)
        {
            JObject body;
            return this.Queue(command).TryTake(out body, milliseconds);
        }

        /// <summary>
        /// Plays the GDS making a request with request_id 77, then returns the "result" of the next
        /// response frame the engine sends.
        /// </summary>
        public JToken Ask(string command)
        {
            this.Feed(command + "#{\"request_id\":77}");
            return this.Next("response")["result"];
        }

        /// <summary>
        /// Handlers run on the caller's thread, so the engine has processed the frame before Feed
        /// returns.
        /// </summary>
        public void Feed(string frame)
        {
            this.MessageReceived(this, new MessageEventArgs(frame));
        }

        /// <summary>
        /// The URI is ignored; raising Connected is what starts the engine's registration.
        /// </summary>
        public void Connect(Uri uri)
        {
            this.Connected(this, EventArgs.Empty);
        }

        /// <summary>
        /// For example, "get_id#{\"urn\":\"urn:b\"}" gives the command get_id and the body
        /// {"urn":"urn:b"}. A message without '#' makes IndexOf return -1, so Substring throws.
        /// </summary>
        public void Send(string message)
        {
            int spacer = message.IndexOf('#');
            string command = message.Substring(0, spacer);
            JObject body = JObject.Parse(message.Substring(spacer + 1));
            if (command == "log")
            {
                this.Log.Enqueue((string)body["message"]);
                return;
            }

            // The frame is queued before the answer is fed back, so it is already recorded while
            // the engine handles the response.
            this.Queue(command).Add(body);
            JToken result;
            switch (command)
            {
                case "register":
                case "set_event_type":
                    result = true;
                    break;
                case "refresh_licenses":
                    result = false;
                    break;
                case "get_licenses":
                    result = this.Licenses;
                    break;
                case "get_device_config":
                    // For example, keys ["a","b"] with only "a" configured give {"a": value}.
                    result = new JObject(body["keys"].Select(k => (string)k).Where(this.DeviceConfig.ContainsKey).Select(k => new JProperty(k, this.DeviceConfig[k])));
                    break;
                case "get_app_configuration":
                    result = this.ConfigurationPath;
                    break;
                case "get_id":
                    result = this.Values.Keys.ToList().IndexOf((string)body["urn"]);
                    break;
                case "get_value":
                    result = JToken.FromObject(this.Values.Values.ElementAt((int)body["id"]));
                    break;
                case "get_app_value":
                    string value;
                    this.AppValues.TryGetValue((string)body["key"], out value);
                    result = value;
                    break;
                // Other commands are answered only when their body carries a request_id, and then
                // with a null result.
                default:
                    if (body["request_id"] == null)
                    {
                        return;
                    }

                    result = null;
                    break;
            }

            // The response echoes the request_id and the command. The error becomes "refused" only
            // for the command named by Refused, and the result is still included. It is fed back
            // inside Send, so the engine sees the answer before its Send call returns.
            this.Feed("response#" + new JObject { ["request_id"] = body["request_id"], ["command"] = command, ["error"] = command == this.Refused ? "refused" : null, ["result"] = result });
        }

        /// <summary>
        /// Only Connect(Uri) is supported; the other overloads throw.
        /// </summary>
        public void Connect(string host, int port)
        {
            throw new NotSupportedException();
        }

        public void Connect(string host, int port, bool secure, string user, string password)
        {
            throw new NotSupportedException();
        }

        public void Connect(Uri uri, string basicAuthorization)
        {
            throw new NotSupportedException();
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Shared by the producer (Send) and the consumers (Next, Sends, Count) through GetOrAdd,
        /// so both always use the same collection.
        /// </summary>
        private BlockingCollection<JObject> Queue(string command)
        {
            return this.sent.GetOrAdd(command, c => new BlockingCollection<JObject>());
        }
    }

    /// <summary>
    /// The device glue joined as the program joins it, over a <see cref="FakeGds"/>.
    /// </summary>
    internal sealed class Engine : IDisposable
    {
        /// <summary>
        /// Dispose walks this list in order: updater first, then runtime, loader, GdsService,
        /// scheduler and logger.
        /// </summary>
        private readonly List<IDisposable> parts = new List<IDisposable>();

        public Engine()
        {
            // A unique folder per instance ("logic-" plus 32 hex digits) keeps the nodes and
            // signatures of concurrent engines apart.
            this.Directory = System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "logic-" + Guid.NewGuid().ToString("N"))).FullName;
            var gdsLogger = new Logger();
            this.Logger = new LoggerAdapter(gdsLogger);
            this.Logger.LogLevel = LogLevel.Information;
            this.Protocol = new GdsClientProtocol(gdsLogger, this.Gds, "LogicEngine", 10);
            // The logger is given the protocol only after the protocol is built, because the
            // protocol itself takes this logger.
            gdsLogger.SetGdsProtocol(this.Protocol);
            var scheduler = new SchedulerService(this.Logger, 100);
            var gdsService = new GdsService(this.Protocol, this.Logger, TimeSpan.FromHours(1), 5000);
            var factory = Program.CreateNodeContextFactory(scheduler, gdsService, new AppConfigParser.AppConfigData { Timeout = 5000 });
            var persistence = new FilePersistenceService(this.Logger);
            // Packages are unpacked under "nodes" and detached signatures are read from
            // "signatures", both inside the temporary folder; root.cer comes from the test data.
            var loader = new NodePackageLoader(this.Logger, persistence, Path.Combine(this.Directory, "nodes"), Configuration.Data("root.cer"), Path.Combine(this.Directory, "signatures"));
            this.Runtime = new LogicRuntime(factory, this.Logger, loader, gdsService, 10, false);
            var updater = new LogicRuntimeUpdater(this.Protocol, this.Runtime, persistence, loader, this.Logger, 0);
            // Lets the updater empty the GdsService caches, such as its cached urn ids.
            updater.ClearCacheMethod = gdsService.ClearCache;
            // Each restart request adds one count, so a test waits on Restarts once for every
            // restart it expects.
            updater.RestartRequired += (sender, args) => this.Restarts.Release();
            this.parts.AddRange(new IDisposable[] { updater, this.Runtime, loader, gdsService, scheduler, this.Logger });
        }

        /// <summary>
        /// Property initializers run before the constructor body, so Gds already exists when it is
        /// passed to GdsClientProtocol.
        /// </summary>
        public FakeGds Gds { get; } = new FakeGds();

        public string Directory { get; }

        public LoggerAdapter Logger { get; }

        public GdsClientProtocol Protocol { get; }

        public LogicRuntime Runtime { get; }

        public SemaphoreSlim Restarts { get; } = new SemaphoreSlim(0);

        public string Logs
        {
            // Rebuilds the text from the queue on every read, so polling sees log lines as they
            // arrive.
            get { return string.Join("\n", this.Gds.Log); }
        }

        /// <summary>Waits until the engine has logged <paramref name="text"/> to the GDS.</summary>
        public void Logged(string text)
        {
            // Polls the joined log until it contains the text; on a timeout, the failure message
            // carries the whole log.
            Assert.True(SpinWait.SpinUntil(() => this.Logs.Contains(text), FakeGds.Wait), "not logged: " + text + "\n" + this.Logs);
        }

        /// <summary>Connects (the engine registers and loads its configuration) and returns the configuration state it reports.</summary>
        public JObject Start(string configurationPath)
        {
            // Set first, because the fake reads this path whenever get_app_configuration is asked.
            this.Gds.ConfigurationPath = configurationPath;
            this.Gds.Connect(new Uri("ws://127.0.0.1:1/"));
            // The configuration_state frame consumed here is the first one queued since the last
            // read.
            return this.Gds.Next("configuration_state");
        }

        /// <summary>Announces a configuration change and returns the configuration state the engine reports.</summary>
        public JObject Change(string configurationPath)
        {
            this.Gds.ConfigurationPath = configurationPath;
            // An empty configuration event makes the engine reload; the fake answers
            // get_app_configuration with the new path.
            this.Gds.Feed("event.configuration#{}");
            return this.Gds.Next("configuration_state");
        }

        public bool Started()
        {
            // Returns true once the protocol reports a LoadedTime, or false after Wait.
            return SpinWait.SpinUntil(() => this.Protocol.LoadedTime != null, FakeGds.Wait);
        }

        public void Dispose()
        {
            // The temporary folder is deleted recursively only after every part has been disposed.
            this.parts.ForEach(p => p.Dispose());
            System.IO.Directory.Delete(this.Directory, true);
        }
    }

    /// <summary>
    /// Writes configuration folders as the GDS hands them out, with node packages built from the real node
    /// assemblies and signed under the test PKI in Data (root.cer; developer.pfx and foreign-developer.pfx, password
    /// "test", subject 2.5.4.41 = Selsatia; the foreign one chains to another root of the same name).
    /// </summary>
    internal static class Configuration
    {
        /// <summary>
        /// Package id written into the manifest and the roots; Door is the node type placed in the
        /// graph.
        /// </summary>
        public const string G1 = "Selsatia.G1Nodes-1.0.0";
        public const string Door = "Selsatia.Logic.G1Nodes.DoorcomStateNode";

        /// <summary>
        /// Listed as the manifest's node types; graph nodes use the first entry.
        /// </summary>
        private static readonly string[] G1Types = { Door, "Selsatia.Logic.G1Nodes.NotificationNode" };

        /// <summary>
        /// CallerFilePath is filled in at compile time with this source file's path, so files
        /// resolve to the Data folder beside the sources. Callers pass only the file name.
        /// </summary>
        public static string Data(string file, [CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), "Data", file);
        }

        /// <summary>
        /// Writes a configuration folder (under <paramref name="parent"/>) holding the G1 node package (changed by <paramref name="package"/>) and one graph
        /// of <paramref name="doors"/> DoorcomStateNodes, both in <paramref name="appDomain"/>, chosen through two device tiles by the DeviceName "kitchen".
        /// </summary>
        public static string Write(string parent, int doors = 1, Action<Package> package = null, string version = "1.0.0", string signatureDirectory = null, int appDomain = 0)
        {
            // Each call writes a new random subfolder, so several configurations can live under
            // one parent.
            string path = Path.Combine(parent, Guid.NewGuid().ToString("N"));
            var g1 = new Package { Id = G1, Dll = typeof(Selsatia.Logic.G1Nodes.DoorcomStateNode).Assembly.Location, Types = G1Types };
            package?.Invoke(g1);
            // Built after the callback, so any change it makes to Types, License, Signer or Tamper
            // ends up in the zip.
            File(path, "packages/g1/logicnodecollection/g1.zip", g1.Build(signatureDirectory));
            // Nodes are named door0 to door(n-1). With doors = 0, the graph has no nodes and the
            // kitchen root carries no logic.
            var nodes = Enumerable.Range(0, doors).Select(i => new JObject { ["Type"] = g1.Types[0], ["Version"] = "1.0.0", ["FileId"] = g1.Id, ["Id"] = "door" + i, ["Config"] = new JObject() });
            File(path, "graphs/door.bin", new JArray(new JObject { ["PageName"] = "Door", ["PageId"] = "p1", ["Nodes"] = new JArray(nodes), ["Connections"] = new JArray() }));
            // Two tiles, kitchen and hall, each naming its root; the root files are written as
            // "roots/$<root>.bin".
            File(path, "logic/1/devicetiles/kitchen.xml", Tile("kitchen", "kitchenRoot"));
            File(path, "logic/1/devicetiles/hall.xml", Tile("hall", "hallRoot"));
            // The hall root is always version 0.9.0 with no packages or graphs.
            File(path, "roots/$hallRoot.bin", Root("0.9.0", false, 0));
            File(path, "roots/$kitchenRoot.bin", Root(version, doors > 0, appDomain));
            return path;
        }

        private static string Tile(string logicalName, string root)
        {
            // Names are inserted into the XML unescaped, so they must be plain identifiers.
            return "<conf:Tile><conf:TableOfContents>" + root + "</conf:TableOfContents><conf:LogicalName>" + logicalName + "</conf:LogicalName><conf:Name>" + logicalName + "</conf:Name></conf:Tile>";
        }

        private static JObject Root(string version, bool withLogic, int appDomain)
        {
            var root = new JObject { ["Version"] = version, ["AssemblyZips"] = new JArray(), ["Graphs"] = new JArray() };
            if (withLogic)
            {
                // The package's AppDomains and the graph's AppDomainId both hold the same
                // appDomain.
                root["AssemblyZips"] = new JArray(new JObject { ["Uri"] = "packages/g1", ["Id"] = G1, ["AppDomains"] = new JArray(appDomain) });
                root["Graphs"] = new JArray(new JObject { ["Uri"] = "graphs/door", ["Hash"] = "1", ["IsActive"] = true, ["AppDomainId"] = appDomain });
            }

            return root;
        }

        /// <summary>
        /// Creates missing directories. Byte arrays are written as they are; anything else is
        /// written as the UTF-8 text of ToString(), so JObject and JArray become JSON.
        /// </summary>
        private static void File(string path, string name, object content)
        {
            string file = Path.Combine(path, name);
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(file));
            var bytes = content as byte[];
            System.IO.File.WriteAllBytes(file, bytes ?? Encoding.UTF8.GetBytes(content.ToString()));
        }
    }

    /// <summary>
    /// A node package: Manifest.json, the node assembly and the logic note signed by a developer certificate.
    /// </summary>
    internal sealed class Package
    {
        public string Id { get; set; }

        public string Dll { get; set; }

        public string[] Types { get; set; }

        /// <summary>
        /// Written into the manifest's "License" field.
        /// </summary>
        public string License { get; set; } = "None";

        /// <summary>
        /// File name under Data of the signing PFX, opened with the password "test".
        /// </summary>
        public string Signer { get; set; } = "developer.pfx";

        /// <summary>
        /// Runs after signing, so any change it makes leaves the files out of step with the digests
        /// in the note.
        /// </summary>
        public Action<Dictionary<string, byte[]>> Tamper { get; set; }

        /// <summary>
        /// Builds the manifest and the DLL bytes, signs them, applies Tamper, then stores the note
        /// as Signed.xml inside the zip, or as a detached file when signatureDirectory is given. It
        /// returns the zip as bytes.
        /// </summary>
        public byte[] Build(string signatureDirectory)
        {
            var files = new Dictionary<string, byte[]>
            {
                ["Manifest.json"] = Encoding.UTF8.GetBytes(new JObject
                {
                    ["Version"] = "1.0.0",
                    ["Assembly"] = Path.GetFileName(this.Dll),
                    ["Nodes"] = new JArray(this.Types.Select(t => new JObject { ["Type"] = t })),
                    ["License"] = this.License
                }.ToString()),
                [Path.GetFileName(this.Dll)] = System.IO.File.ReadAllBytes(this.Dll)
            };
            // The note covers only Manifest.json and the DLL, because Signed.xml is added after
            // signing.
            string note = Sign(files, new X509Certificate2(Configuration.Data(this.Signer), "test"));
            this.Tamper?.Invoke(files);
            if (signatureDirectory == null)
            {
                files["Signed.xml"] = Encoding.UTF8.GetBytes(note);
            }
            else
            {
                System.IO.Directory.CreateDirectory(signatureDirectory);
                // For a DLL named "X.dll", the detached note is "X-1.0.0.xml".
                System.IO.File.WriteAllText(Path.Combine(signatureDirectory, Path.GetFileNameWithoutExtension(this.Dll) + "-1.0.0.xml"), note);
            }

            using (var zip = ZipArchive.Create())
            using (var stream = new MemoryStream())
            {
                foreach (var file in files)
                {
                    zip.AddEntry(file.Key, new MemoryStream(file.Value));
                }

                // Entries are compressed with Deflate and saved into the memory stream, whose
                // bytes are returned.
                zip.SaveTo(stream, new WriterOptions(CompressionType.Deflate));
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Builds a LogicNote with one File element per entry, carrying its base64 SHA-256 digest.
        /// It then signs the whole document (empty reference URI) with an enveloped signature,
        /// which leaves the Signature element out of its own digest. KeyInfo carries the developer
        /// certificate, and the signature is appended inside LogicNote.
        /// </summary>
        private static string Sign(Dictionary<string, byte[]> files, X509Certificate2 developer)
        {
            var note = new XmlDocument { PreserveWhitespace = true };
            var root = note.AppendChild(note.CreateElement("LogicNote"));
            foreach (var file in files)
            {
                var element = note.CreateElement("File");
                element.SetAttribute("Name", file.Key);
                element.SetAttribute("Digest", Convert.ToBase64String(SHA256.Create().ComputeHash(file.Value)));
                root.AppendChild(element);
            }

            var signedXml = new SignedXml(note) { SigningKey = developer.PrivateKey, KeyInfo = new KeyInfo() };
            var reference = new Reference(string.Empty);
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(developer));
            signedXml.ComputeSignature();
            root.AppendChild(note.ImportNode(signedXml.GetXml(), true));
            return note.OuterXml;
        }
    }
}
