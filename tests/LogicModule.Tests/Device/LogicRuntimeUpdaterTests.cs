/*
 * Drives the runtime updater through a test engine whose fake device server supplies device
 * configuration, licences and configuration paths, and checks start-up, reloads and the refusal of
 * packages. Each test builds an engine in a using block, writes a configuration directory with
 * Configuration.Write, and passes it to Start or Change. Results are read back from the fake
 * server through Ask, Next and Feed, and from the engine's logger, its runtime node list and its
 * restart signal. The Device collection keeps these tests from running in parallel with other
 * tests in that collection.
 */
namespace LogicModule.Tests.Device
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using LogicModule.Engine.Core;
    using LogicModule.Engine.Device;
    using Newtonsoft.Json.Linq;
    using Xunit;

    [Collection("Device")]
    public class LogicRuntimeUpdaterTests
    {
        /// <summary>
        /// Runs twice: once with no refused request, and once with the fake server refusing
        /// set_event_type, to show that start-up still succeeds when that request fails.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("set_event_type")]
        public void RegistrationLoadsAndStartsTheConfigurationChosenThroughTheDeviceTiles(string refused)
        {
            using (var engine = new Engine())
            {
                engine.Gds.Refused = refused;
                engine.Gds.DeviceConfig["DeviceName"] = "kitchen";
                // Severity 7 from the device configuration is expected to become the engine's
                // Debug level, as the assert below checks.
                engine.Gds.DeviceConfig["SyslogSeverity"] = "7";

                // The 2 asks for two instances of the node; get_loaded_nodes below reports the
                // Door key with the value 2.
                var state = engine.Start(Configuration.Write(engine.Directory, 2));

                Assert.True((bool)state["success"], (string)state["message"]);
                Assert.True(engine.Started());
                Assert.Equal(LogLevel.Debug, engine.Logger.LogLevel);
                // The middle argument follows the node count written: 2 here, 1 after a reload to
                // one node, and 0 when a licence refusal leaves nothing to run.
                engine.Logged(string.Format(Resources.ConfigurationDataLoaded, 1, 2, 1));

                var loaded = engine.Gds.Ask("get_loaded_nodes");
                Assert.Equal(Configuration.Door, (string)loaded[0]["Key"]);
                Assert.Equal(2, (int)loaded[0]["Value"]);
                var package = engine.Gds.Ask("get_node_packages")[0];
                Assert.Equal(Configuration.G1, (string)package["FileContainerId"]);
                Assert.Contains(Configuration.Door, package["Nodes"].Values<string>());
                Assert.Equal("Selsatia", (string)package["DeveloperList"]["OID.2.5.4.41"]);
                Assert.False((bool)package["LicenseInfo"]["License"]);
                // One state is reported for each of the two node instances.
                Assert.Equal(2, engine.Gds.Ask("get_node_states").Count());

                // A logging event at runtime with severity 4 moves the level to Warning, so the
                // level follows later events and not only the start-up configuration.
                engine.Gds.Feed("event.logging#{\"syslog_severity\":4}");
                Assert.Equal(LogLevel.Warning, engine.Logger.LogLevel);
            }
        }

        /// <summary>
        /// Runs with the package in app domain 0 and in app domain 1; only domain 0 is expected to
        /// signal a restart when the package is dropped.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void ChangesReloadAndOnlyDroppingAPackageLoadedInAppDomainZeroRequiresARestart(int appDomain)
        {
            using (var engine = new Engine())
            {
                engine.Gds.DeviceConfig["DeviceName"] = "kitchen";
                Assert.True((bool)engine.Start(Configuration.Write(engine.Directory, 2, appDomain: appDomain))["success"]);
                Assert.True(engine.Started());

                // LoadedTime is cleared before each Change; after the package is dropped, the test
                // waits for the engine itself to set it back to null.
                engine.Protocol.LoadedTime = null;
                // Going from two nodes to one reloads in place in both domains, leaving a single
                // node runtime and no restart.
                Assert.True((bool)engine.Change(Configuration.Write(engine.Directory, 1, appDomain: appDomain))["success"]);
                engine.Logged(string.Format(Resources.ConfigurationDataLoaded, 1, 1, 1));
                Assert.Single(engine.Runtime.NodeRuntimes);
                Assert.True(engine.Started());

                // The configuration event makes the engine take this path from the fake server;
                // with 0 nodes the package is dropped.
                engine.Gds.ConfigurationPath = Configuration.Write(engine.Directory, 0);
                engine.Gds.Feed("event.configuration#{}");
                // In domain 0 the drop must signal a restart; in domain 1 the engine instead
                // answers configuration_state with success.
                Assert.True(appDomain == 0 ? engine.Restarts.Wait(FakeGds.Wait) : (bool)engine.Gds.Next("configuration_state")["success"]);
                // Wait(0) returning false shows that no second restart signal is pending.
                Assert.False(engine.Restarts.Wait(0));

                engine.Protocol.LoadedTime = null;
                Assert.True((bool)engine.Change(Configuration.Write(engine.Directory, 1, appDomain: appDomain))["success"]);
                Assert.True(engine.Started());
                // A directory that does not exist is treated as an empty configuration: success,
                // an empty message and no node runtimes.
                var state = engine.Change(Path.Combine(engine.Directory, "missing"));
                Assert.True((bool)state["success"]);
                Assert.Equal(string.Empty, (string)state["message"]);
                Assert.Empty(engine.Runtime.NodeRuntimes);
                Assert.True(SpinWait.SpinUntil(() => engine.Protocol.LoadedTime == null, FakeGds.Wait));
                // The same rule as above: dropping the package signals a restart only in domain 0.
                Assert.Equal(appDomain == 0, engine.Restarts.Wait(0));

                var truncated = Configuration.Write(engine.Directory, 1, appDomain: appDomain);
                // Overwrites the graph with JSON that is cut off mid-object, so Change must report
                // failure instead of loading it.
                File.WriteAllText(Path.Combine(truncated, "graphs/door.bin"), "[{\"PageName\":\"Door\",\"Nodes\":[{\"Config\":{\"a\":1");
                Assert.False((bool)engine.Change(truncated)["success"]);
            }
        }

        /// <summary>
        /// Each variant alters one thing about the written package. The refusal names the resource
        /// text that is expected in the message or the log, or is null when the package must run.
        /// </summary>
        [Theory]
        [InlineData("tampered", nameof(Resources.InvalidSignature))]
        [InlineData("foreign root", nameof(Resources.SignatureValidButModified))]
        [InlineData("other developer", nameof(Resources.DeveloperIdError))]
        [InlineData("root version", nameof(Resources.RootDocumentIncompatible))]
        [InlineData("no licence", nameof(Resources.LicenseMissing))]
        [InlineData("expired licence", nameof(Resources.LicenseExpired))]
        [InlineData("valid licence", null)]
        [InlineData("note in signature directory", null)]
        public void OnlyPackagesSignedUnderTheRootByTheirDeveloperAndLicensedRun(string variant, string refusal)
        {
            using (var engine = new Engine())
            {
                engine.Gds.DeviceConfig["DeviceName"] = "kitchen";
                // The expired variant gets a licence date in the past and all others a date far in
                // the future.
                string expiry = variant == "expired licence" ? "2020-01-01" : "2999-01-01";
                engine.Gds.Licenses = variant == "no licence" ? new JObject() : JObject.Parse("{\"Selsatia.G1Nodes\":{\"license_expiry_date\":\"" + expiry + "\"}}");
                // Changes the package before it is written, and null keeps the defaults. Tampered
                // flips one bit of the node assembly, foreign root signs with another certificate,
                // and other developer packs an assembly and type of a different node. The default
                // case makes the package require a licence, which covers the three licence
                // variants.
                Action<Package> change = variant switch
                {
                    "tampered" => p => p.Tamper = files => files["LogicModule.Nodes.dll"][100] ^= 1,
                    "foreign root" => p => p.Signer = "foreign-developer.pfx",
                    "other developer" => p =>
                    {
                        p.Dll = typeof(LogicModule.Nodes.Torredex).Assembly.Location;
                        p.Types = new[] { typeof(LogicModule.Nodes.Torredex).FullName };
                    },
                    "root version" => null,
                    "note in signature directory" => null,
                    _ => p => p.License = "LogicNode"
                };

                // The root version variant writes 1.1.0 in place of 1.0.0, and the note variant
                // keeps its signatures in a separate directory that still has to verify.
                var state = engine.Start(Configuration.Write(
                    engine.Directory,
                    package: change,
                    version: variant == "root version" ? "1.1.0" : "1.0.0",
                    signatureDirectory: variant == "note in signature directory" ? Path.Combine(engine.Directory, "signatures") : null));

                // Resource texts are format strings, so only the part before the first placeholder
                // is compared; a text "Refused {0}" would be matched by "Refused ".
                string refused = refusal == null ? null : Resources.ResourceManager.GetString(refusal).Split('{')[0];
                if (refusal == null)
                {
                    Assert.True((bool)state["success"], (string)state["message"]);
                    engine.Logged(string.Format(Resources.ConfigurationDataLoaded, 1, 1, 1));
                    Assert.True(engine.Started());
                }
                else if (variant.Contains("licence"))
                {
                    Assert.True((bool)state["success"]);
                    engine.Logged(refused);
                    engine.Logged(Resources.LoadingGraphLicensesMissing);
                    engine.Logged(string.Format(Resources.ConfigurationDataLoaded, 0, 0, 1));
                    Assert.Empty(engine.Runtime.NodeRuntimes);
                }
                else
                {
                    Assert.False((bool)state["success"]);
                    Assert.Contains(refused, (string)state["message"]);
                    Assert.Empty(engine.Runtime.NodeRuntimes);
                }
            }
        }
    }
}
