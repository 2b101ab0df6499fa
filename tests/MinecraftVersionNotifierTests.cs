/*
 * Exercises MinecraftVersionNotifier against a local HTTP server and the real current-user
 * registry. A background thread answers every request with the manifest field, so a test changes
 * what the notifier sees by reassigning it before constructing a notifier or calling
 * CheckForUpdates. Results are read from the open Form1 alerts and the stored registry values.
 * Parallel runs are disabled because all tests share one registry key, one environment variable
 * and the open-forms list.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Minecraft_Version_Notifier.Tests
{
    // Each test serves its own manifest on 127.0.0.1 and starts from a cleared registry key.
    public class MinecraftVersionNotifierTests : IDisposable
    {
        /// <summary>
        /// Registry location under HKEY_CURRENT_USER that the tests clear and then read back
        /// through Stored.
        /// </summary>
        const string KeyPath = "Software\\NorbeFen\\MinecraftVersionNotifier";
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Written by the test methods and read by the server thread on each request; volatile so
        /// each response uses the latest assignment.
        /// </summary>
        volatile string manifest;

        public MinecraftVersionNotifierTests()
        {
            // The false argument makes a missing key a no-op instead of an exception, so the very
            // first run works.
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            // Binding to port 0 lets the OS choose a free loopback port; the probe is stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            // Set before any notifier is built, so the manifest URL resolves to this test's own
            // listener.
            Environment.SetEnvironmentVariable("VERSIONS_MANIFEST_URL", "http://127.0.0.1:" + port + "/mc/game/version_manifest_v2.json");
        }

        /// <summary>
        /// Once the listener stops, GetContext throws and the empty catch ends the thread quietly.
        /// </summary>
        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(manifest);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Values are concatenated without escaping; Manifest("1.0", "24w01a") gives {"latest":
        /// {"release": "1.0", "snapshot": "24w01a"}, "versions": []}.
        /// </summary>
        static string Manifest(string release, string snapshot)
        {
            return "{\"latest\": {\"release\": \"" + release + "\", \"snapshot\": \"" + snapshot + "\"}, \"versions\": []}";
        }

        /// <summary>
        /// Renders each open Form1 as "Text: headline / message", matching the constructor's
        /// versionType, versionIdentifier and customMessage arguments.
        /// </summary>
        static string[] Alerts()
        {
            return Application.OpenForms.OfType<Form1>().Select(f => f.Text + ": " + f.Controls["labelHeadline"].Text + " / " + f.Controls["labelMessage"].Text).ToArray();
        }

        static string Stored(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                return (string)key?.GetValue(name);
        }

        static void CloseAlerts()
        {
            // ToArray copies the list first, because closing a form removes it from
            // Application.OpenForms during the loop.
            foreach (Form1 alert in Application.OpenForms.OfType<Form1>().ToArray())
                alert.Close();
        }

        public void Dispose()
        {
            CloseAlerts();
            // The unreachable-manifest test stops the listener itself, so this check avoids
            // stopping it twice.
            if (listener.IsListening)
                listener.Stop();
        }

        [Fact]
        public void FirstStartIsSilentAndStoresBothThenANewSnapshotIsAnnounced()
        {
            manifest = Manifest("1.0", "24w01a");
            // With the registry cleared, construction fetches the manifest, raises no alert and
            // records both versions.
            var notifier = new MinecraftVersionNotifier();
            Assert.Empty(Alerts());
            Assert.Equal("1.0", Stored("Release"));
            Assert.Equal("24w01a", Stored("Snapshot"));

            manifest = Manifest("1.0", "24w02a");
            notifier.CheckForUpdates(false);
            Assert.Equal(new[] { "snapshot: Minecraft snapshot 24w02a is now available for download! / A new snapshot of Minecraft has been detected in the manifest" }, Alerts());
        }

        [Fact]
        public void NewReleaseAndSnapshotAreAnnouncedOnceAndStored()
        {
            manifest = Manifest("1.0", "24w01a");
            var notifier = new MinecraftVersionNotifier();
            manifest = Manifest("1.1", "24w02a");
            notifier.CheckForUpdates(false);
            string[] alerts = Alerts();
            Assert.Equal(2, alerts.Length);
            Assert.Contains(alerts, a => a.StartsWith("release: Minecraft release 1.1 is now available"));
            Assert.Contains(alerts, a => a.StartsWith("snapshot: Minecraft snapshot 24w02a is now available"));
            Assert.Equal("1.1", Stored("Release"));
            Assert.Equal("24w02a", Stored("Snapshot"));

            // Once the versions are stored, neither another check nor a fresh notifier announces
            // 1.1 or 24w02a again.
            CloseAlerts();
            notifier.CheckForUpdates(false);
            new MinecraftVersionNotifier();
            Assert.Empty(Alerts());
        }

        [Fact]
        public void CheckNowWithNothingNewSaysSoAndTheTimerStaysQuiet()
        {
            manifest = Manifest("1.0", "24w01a");
            var notifier = new MinecraftVersionNotifier();
            // Passing true, unlike false, shows a message even when both versions match the stored
            // ones.
            notifier.CheckForUpdates(true);
            Assert.Equal(new[] { "message: No new versions of Minecraft detected / Latest is still release 1.0 and snapshot 24w01a" }, Alerts());

            CloseAlerts();
            notifier.CheckForUpdates(false);
            Assert.Empty(Alerts());
        }

        [Fact]
        public void ABadOrUnreachableManifestAlertsNothingAndKeepsTheStoredVersions()
        {
            manifest = Manifest("1.0", "24w01a");
            var notifier = new MinecraftVersionNotifier();

            // A non-JSON body, then a stopped listener; neither may raise an alert or overwrite
            // the stored versions.
            manifest = "<html>not json</html>";
            notifier.CheckForUpdates(false);
            listener.Stop();
            notifier.CheckForUpdates(false);
            new MinecraftVersionNotifier();
            Assert.Empty(Alerts());
            Assert.Equal("1.0", Stored("Release"));
            Assert.Equal("24w01a", Stored("Snapshot"));
        }

        [Fact]
        public void RegistryCallsStoreDefaultsRoundTripAndReadNonStringsAsEmpty()
        {
            manifest = Manifest("1.0", "24w01a");
            var notifier = new MinecraftVersionNotifier();
            // Clearing the key after construction makes GetRegistryKey see a missing key, which it
            // fills with the default.
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);

            Assert.Equal("default", notifier.GetRegistryKey(KeyPath, "Release", "default"));
            Assert.Equal("default", Stored("Release"));

            notifier.SetRegistryKey(KeyPath, "Release", "2.0");
            Assert.Equal("2.0", notifier.GetRegistryKey(KeyPath, "Release", "default"));

            // A DWord value is not a string, so GetRegistryKey returns an empty string rather than
            // the default.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                key.SetValue("Snapshot", 5, RegistryValueKind.DWord);
            Assert.Equal("", notifier.GetRegistryKey(KeyPath, "Snapshot", "default"));
        }
    }
}
