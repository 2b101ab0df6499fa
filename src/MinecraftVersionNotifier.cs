using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Minecraft_Version_Notifier
{
    public class MinecraftVersionNotifier : ApplicationContext
    {
        private Form1 form1;
        public const System.Security.Authentication.SslProtocols _Tls12 = System.Security.Authentication.SslProtocols.Tls12;
        public const SecurityProtocolType Tls12 = (SecurityProtocolType)_Tls12;
        private string latestSnapshotIdentifier = "";
        private string latestReleaseIdentifier = "";
        private string versionManifestJSON;

        //UI
        private NotifyIcon notifyIcon;
        private ContextMenu contextMenu;
        private MenuItem contextMenuItemCheckNow;
        private MenuItem contextMenuItemExit;
        
        //Timer for update checks
        private System.Windows.Forms.Timer updateTimer;

        public MinecraftVersionNotifier()
        {
            //Create the menu
            contextMenu = new ContextMenu();
            contextMenuItemCheckNow = new MenuItem();
            contextMenuItemCheckNow.Text = "&Check Now";
            contextMenuItemCheckNow.Click += new System.EventHandler(this.contextMenuItemCheckNow_Click);
            contextMenuItemExit = new MenuItem();
            contextMenuItemExit.Text = "E&xit";
            contextMenuItemExit.Click += new System.EventHandler(this.contextMenuItemClose_Click);
            contextMenu.MenuItems.Add(contextMenuItemCheckNow);
            contextMenu.MenuItems.Add("-");
            contextMenu.MenuItems.Add(contextMenuItemExit);

            //Configure the notification area icon and associate the context menu with it
            notifyIcon = new NotifyIcon();
            notifyIcon.Text = "Minecraft Version Notifier";
            notifyIcon.Icon = Properties.Resources.creeperhead16;
            notifyIcon.Visible = true;
            notifyIcon.ContextMenu = contextMenu;
            notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);

            //Start timer, set update check interval
            updateTimer = new System.Windows.Forms.Timer();
            // 1,800,000 ms = 30 × 60 × 1000.
            updateTimer.Interval = 1800000; // 30 minutes
            updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
            updateTimer.Start();
            
            // Checks once at startup instead of waiting for the first 30-minute tick.
            CheckForUpdates(false);
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            //Check for updates
            CheckForUpdates(true);
        }

        private void contextMenuItemCheckNow_Click(object sender, EventArgs e)
        {
            //Check for updates
            CheckForUpdates(true);
        }
        
        private void updateTimer_Tick(object sender, System.EventArgs e)
        {
            //Check for update
            CheckForUpdates(false);
        }

        private void contextMenuItemClose_Click(object sender, EventArgs e)
        {
            //Close app
            this.notifyIcon.Visible = false;
            // The icon is hidden first, otherwise it can linger in the tray after the process
            // ends.
            Environment.Exit(0);
        }

        #region Registry Interop
        public string GetRegistryKey(string RegistryPath, string RegistryKeyName, string DefaultValue)
        {
            try
            {
                Microsoft.Win32.RegistryKey rkSubKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryPath);
                if(rkSubKey != null)
                {
                    // A value stored as a non-string type makes this cast throw, and the catch
                    // returns "", which differs from any real version.
                    string getStr = (string)rkSubKey.GetValue(RegistryKeyName);
                    rkSubKey.Close();
                    if(getStr != null)
                    {
                        return getStr;
                    }
                    else
                    {
                        // A key that exists without this value gets the default stored and
                        // returned, as a missing key does, so the first check stays silent.
                        SetRegistryKey(RegistryPath, RegistryKeyName, DefaultValue);
                        return DefaultValue;
                    }
                }
                else
                {
                    // CreateSubKey opens the key with write access; OpenSubKey above opened it
                    // read-only, so writing requires this call.
                    rkSubKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryPath);
                    rkSubKey.SetValue(RegistryKeyName, DefaultValue, Microsoft.Win32.RegistryValueKind.String);
                    rkSubKey.Close();
                    return DefaultValue;
                }
            }
            catch
            {
                // Any registry error reads as "", which differs from a real identifier and leads
                // to an alert.
                return "";
            }
        }

        public void SetRegistryKey(string RegistryPath, string RegistryKeyName, string RegistryKeyValue)
        {
            try
            {
                // CreateSubKey opens an existing key as well, so this works for first and later
                // writes.
                Microsoft.Win32.RegistryKey rkSubKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryPath);
                if (rkSubKey != null)
                {
                    rkSubKey.SetValue(RegistryKeyName, RegistryKeyValue, Microsoft.Win32.RegistryValueKind.String);
                    rkSubKey.Close();
                }
            }
            catch
            {

            }
        }
        #endregion
        
        /// <summary>
        /// Check online for new version
        /// </summary>
        public void CheckForUpdates(bool ForceNotification)
        {
            // Runs on the UI thread, so the download blocks the tray menu until it finishes. On
            // any download failure the manifest is empty, parsing fails silently, and the
            // identifiers keep their previous values, so no false alert is raised.
            versionManifestJSON = DownloadVersionsManifest();
            CheckVersions(versionManifestJSON);
            // No manifest has been read since start, so there is nothing to compare or store.
            if(latestReleaseIdentifier == "")
            {
                return;
            }
            
            //Load current versions from registry
            string currentRelease = GetRegistryKey("Software\\NorbeFen\\MinecraftVersionNotifier", "Release", latestReleaseIdentifier);
            // On first run the key is absent, so the current latest value is written and returned.
            // This makes the first check silent instead of alerting for versions already out.
            string currentSnapshot = GetRegistryKey("Software\\NorbeFen\\MinecraftVersionNotifier", "Snapshot", latestSnapshotIdentifier);

            //Flags for comparing versions
            bool NoNewVersionsAvailable = true;

            //Compare with Release version
            if(latestReleaseIdentifier != currentRelease)
            {
                //New release available
                ShowAlert("release", "Minecraft release " + latestReleaseIdentifier + " is now available for download!", "A new release of Minecraft has been detected in the manifest");
                // Stored only after the alert so the same version is never announced twice across
                // restarts.
                SetRegistryKey("Software\\NorbeFen\\MinecraftVersionNotifier", "Release", latestReleaseIdentifier);
                NoNewVersionsAvailable = false;
            }

            //Compare with Snapshot version
            if (latestSnapshotIdentifier != currentSnapshot)
            {
                //New snapshot available
                ShowAlert("snapshot", "Minecraft snapshot " + latestSnapshotIdentifier + " is now available for download!", "A new snapshot of Minecraft has been detected in the manifest");
                SetRegistryKey("Software\\NorbeFen\\MinecraftVersionNotifier", "Snapshot", latestSnapshotIdentifier);
                NoNewVersionsAvailable = false;                
            }
            
            // A manual check always gives feedback; timer checks stay quiet unless something
            // changed.
            if(ForceNotification && NoNewVersionsAvailable)
            {
                //Show no updates available
                ShowAlert("message", "No new versions of Minecraft detected", "Latest is still release " + latestReleaseIdentifier + " and snapshot " + latestSnapshotIdentifier);
            }
        }

        /// <summary>
        /// Show a new Chromeless Window with the version details
        /// </summary>
        private void ShowAlert(string versionType, string versionIdentifier, string customMessage)
        {
            // Create.
            Form1 form = new Form1(versionType, versionIdentifier, customMessage); 
            // Show.
            form.Show();
        }

        /// <summary>
        /// Download the versions manifest from Mojang, returns manifest as JSON string
        /// </summary>
        private string DownloadVersionsManifest()
        {
            //Create the HTTP request for the versions manifest file
            var versionsManifestURL = Environment.GetEnvironmentVariable("VERSIONS_MANIFEST_URL") ?? "https://launchermeta.mojang.com/mc/game/version_manifest_v2.json";
            // Overwrites the process-wide protocol setting before each request. The Tls12 constant
            // borrows its value from SslProtocols because SecurityProtocolType in .NET 4.5 has no
            // Tls12 name in every build.
            ServicePointManager.SecurityProtocol = Tls12;
            var versionsManifestUri = new Uri(versionsManifestURL);
            WebRequest versionsManifestRequest = WebRequest.Create(versionsManifestUri);

            //Execute the HTTP request
            try
            {
                HttpWebResponse versionsManifestResponse = (HttpWebResponse)versionsManifestRequest.GetResponse();
                // Non-OK responses that do not throw are treated like a failure and give an empty
                // manifest.
                if(versionsManifestResponse.StatusCode == HttpStatusCode.OK)
                {
                    string result = "";
                    try
                    {
                        //Read the response
                        Stream manifestStream = versionsManifestResponse.GetResponseStream();
                        StreamReader readStream = new StreamReader(manifestStream);
                        // If reading fails partway, result stays "" and the whole manifest is
                        // treated as missing.
                        result = readStream.ReadToEnd();
                        readStream.Close();
                        manifestStream.Dispose();

                        //result is now a string containing the content of the manifest

                    }
                    catch(Exception e)
                    {
                        //Client threw an exception
                    }

                    versionsManifestResponse.Close();
                    return result;
                }
                else
                {
                    versionsManifestResponse.Close();
                    return "";
                }
                
            }
            catch(Exception e)
            {
                //WebRequest failed, could not retrieve versions manifest
                return "";
            }



        }

        /// <summary>
        /// Check for new release/snapshot versions available in version manifest
        /// </summary>
        private void CheckVersions(string jsonString)
        {
            // A null or empty string makes the dictionary null, and ContainsKey then throws; the
            // catch swallows this so a failed download is the same as no change.
            try
            {
                //Deserialize the JSON into C# objects
                Dictionary<string, object> JSONdict = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);

                //Get latest versions
                if (JSONdict.ContainsKey("latest"))
                {
                    // The cast throws if "latest" is not an object; the outer catch then leaves
                    // both identifiers unchanged.
                    JObject latestVersions = (JObject)JSONdict["latest"];
                    // Only "release" is tested, but "snapshot" is read too; a missing snapshot
                    // yields null, which differs from the stored value and triggers a snapshot
                    // alert.
                    if (latestVersions.ContainsKey("release"))
                    {
                        //Get the new version numbers as strings
                        latestSnapshotIdentifier = (string)latestVersions["snapshot"];
                        latestReleaseIdentifier = (string)latestVersions["release"];
                    }
                    else
                    {
                        //No releases available, shouldnt happen
                    }
                }
                else
                {
                    //No versions available
                }
            }
            catch (Exception e)
            {
                //JSON parsing exception
            }
        }
    }
}
