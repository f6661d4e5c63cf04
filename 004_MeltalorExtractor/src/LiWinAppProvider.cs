/*
 * Windows implementation of the app-provider interface: it reports platform facts (device type,
 * screen resolution, user agent, ready removable drives, the Documents folder as default
 * destination), fixed capability flags, and performs native actions such as folder dialogs, shell
 * opens and process launches. The constructor opens a "Toosheh" storage under the local
 * application data folder and captures the user agent once. The folder pickers and the contents
 * viewer read and write state on LiApp.current, so that app object must exist before they are
 * called. Sending email is reported as unsupported and throws if called anyway.
 */
namespace Meltalor.Extractor {
    using Meltalor.Core;
    using Meltalor.Extractor.App;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Win32 = Microsoft.Win32;

    internal class LiWinAppProvider : LiWinCoreProvider, ILiAppProvider {

        public LiWinAppProvider() {                       
            var localAppDataStorage = LiWinStorge.createLiStorage(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), false);            
            this.localStorage = localAppDataStorage.openStorage("Toosheh", true);
            // Read once here, so later changes to SystemInfo.userAgent are not seen unless this
            // internal setter is used.
            this.systemUserAgent = SystemInfo.userAgent;            
        }

        public LiStorage localStorage { get; private set; }
        public string legacyAnonymousClientId {
            get {
                // GetValue yields null when the key is missing and the "" default when the value
                // is missing, so both cases fall through to the second key.
                var cid = Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Toosheh.org\Toosheh", "AnonymousClientId", "") as string;
                if (string.IsNullOrEmpty(cid)) {
                    cid = Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\SYLERO\Toosheh", "AnonymousClientId", "") as string;
                }
                // May still be null or empty when neither registry key holds an id.
                return cid;
            }
        }

        public Uri defaultDestinationUri { get { return new Uri(Environment.GetFolderPath(Environment.SpecialFolder.Personal)); } }
        public string systemDeviceType { get { return SystemInfo.deviceType.ToString(); } }
        public string systemScreenResolution { get { return SystemInfo.screenRes; } }
        public string systemUserAgent { get; internal set; }
        public string[] packageExtensions { get { return new String[] { "msi", "exe" }; } }
        public bool is_installPackageSupported { get { return true; } }
        public bool is_selectSourceSupported { get { return true; } }
        public bool is_selectDestinationSupported { get { return true; } }
        public bool is_removableStorageUrisSupported { get { return true; } }
        public bool is_openStorageUriByShellSupported { get { return true; } }
        public bool is_mobile { get { return false; } }


        public bool is_sendEmailSupported { get { return false; } }
        public void sendEmail(string[] emails, string subject, string body, LiStorageItem attachmentStorageItem) { throw new NotSupportedException(); }

        /// <summary>
        /// Only drives that are removable and ready are kept; for example, a card reader with no
        /// card is not ready and is skipped.
        /// </summary>
        static DriveInfo[] getRemovableDrives() {
            var drives = DriveInfo.GetDrives();
            var removableDrives = new System.Collections.Generic.List<DriveInfo>();

            foreach (DriveInfo d in drives) {
                if (d.DriveType == DriveType.Removable && d.IsReady) {
                    removableDrives.Add(d);
                }
            }
            return removableDrives.ToArray();
        }

        public Uri[] removableStorageUris {
            get {
                // Each drive root, such as "E:\", is passed through addLastSeparator before
                // becoming a file Uri.
                return getRemovableDrives().Select(x => new Uri(LiPath.addLastSeparator(x.Name, Path.DirectorySeparatorChar))).ToArray();
            }
        }

        public bool is_beta { get { return false; } }

        public LiStorage openStorageByUri(Uri uri, bool createIfNotExists) {
            return LiWinStorge.createLiStorage(uri.LocalPath, createIfNotExists);
        }

        public void runJavaScript(string script) {
            // Does nothing when no web form is current, so scripts sent before the form exists are
            // dropped.
            if (MainFormWeb.current != null) {
                MainFormWeb.current.runJavaScript(script);
            }
        }

        public void installPackage(LiStorageItem packageStorageItem) {
            System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo {
                FileName = packageStorageItem.uri.LocalPath,
                UseShellExecute = true,
                Verb = "open",
            };
            // Process.Start does not wait for the installer, so the main form closes while the
            // package is still running.
            Process.Start(proc);
            Program.mainForm.Close();
        }

        public void selectSource() {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            // Preselects the current source so the dialog opens where the user last was.
            if (LiApp.current.sourceUri != null) {
                fbd.SelectedPath = LiApp.current.sourceUri.LocalPath;
            }
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                LiApp.current.sourceUri = new Uri(LiPath.addLastSeparator(fbd.SelectedPath, '\\'));
                // A manual choice switches off automatic source discovery.
                LiApp.current.autoFindSource = false;
            }
        }

        public void selectDestination() {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (LiApp.current.destinationUri != null) {
                fbd.SelectedPath = LiApp.current.destinationUri.LocalPath;
            }
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                LiApp.current.destinationUri = new Uri(LiPath.addLastSeparator(fbd.SelectedPath, '\\'));
                // A manually chosen destination is no longer tied to the source storage.
                LiApp.current.desStorageSameAsSrcStorage = false;
            }
        }

        public void openStorageUriByShell(Uri storageUri) {
            System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo {
                FileName = storageUri.LocalPath,
                UseShellExecute = true,
                Verb = "open",
            };
            Process.Start(proc);
        }

        public string getDisplayTextForUri(Uri uri) {
            var text = uri.LocalPath;
            // Rooted paths such as "C:\" keep their trailing separator; other paths have it
            // removed for display.
            if (!Path.IsPathRooted(text)) {
                text = LiPath.removeLastSeparator(text);
            }
            return text;
        }

        public void systemGoBack() {}

        public bool is_launchContentsViewerSupported { get { return true;  } }

        public bool is_launchContentsViewerEnabled {
            get {
                // Any failure, such as a missing Updates/viewer folder, is reported as false
                // rather than thrown.
                try {
                    var updatesStorage = LiApp.current.openDestStorage(false).openStorageByPath("Updates/viewer", false);
                    // Only .exe packages count here, while launchContentsViewer also accepts .cmd,
                    // so a folder holding only a .cmd viewer reports disabled.
                    var viewerPackage = LiExtractorUtil.findLatestVersion(updatesStorage, new string[] { "*TooshehViewer*.exe"}, null);
                    return viewerPackage != null;
                }
                catch {
                    return false;
                }
            }
        }

        public bool is_UsbDriveSupported { get { return true; } }

        public void launchContentsViewer() {
            try {
                var destRoot = LiApp.current.openDestStorage(false);
                var contentsRoot = destRoot.openStorage("Toosheh");
                var updatesStorage = destRoot.openStorageByPath("Updates/viewer", false);
                var viewerPackage = LiExtractorUtil.findLatestVersion(updatesStorage, new string[] { "*TooshehViewer*.exe", "*TooshehViewer*.cmd" }, null);

                if (viewerPackage == null) {
                    throw new LiStreamNotFoundException(updatesStorage.uri, "*TooshehViewer*.exe");
                }

                // For a contents root "D:\out\Toosheh\" this builds -content-root "D:\out\Toosheh"
                // -client-id followed by the id; dropping the trailing backslash keeps it from
                // escaping the closing quote under Windows argument parsing.
                var args = String.Format(" -content-root \"{0}\" -client-id {1}", LiPath.removeLastSeparator(contentsRoot.uri.LocalPath), LiApp.current.settings.anonymousClientId);
                System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo {
                    FileName = viewerPackage.uri.LocalPath,
                    UseShellExecute = true,
                    Arguments = args,
                    Verb = "open",
                };
                Process.Start(proc);
            } catch(FileNotFoundException) {
                // Only FileNotFoundException becomes a user alert; any other exception leaves this
                // method.
                LiApp.current.showAlert(LiAlertType.error, LiStringId.msg_canFindViewer, 0);
            }
        }
    }
}
