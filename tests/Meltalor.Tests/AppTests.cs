/*
 * Tests the app object through its JSON command bridge, the way the page drives it. Page records
 * every log line, alert and property change as text, and each test checks those records, the
 * replies of call, and the files written under a new temporary folder. The constructor points
 * XDG_DATA_HOME into that folder so the app's local storage, settings file included, lands there,
 * and init then builds a fresh LiApp on the platform provider. Extraction runs in the background,
 * so tests poll with waitFor until the expected alert shows and the app is no longer busy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Meltalor.Core;
using Meltalor.Extractor;
using Meltalor.Extractor.App;
using Newtonsoft.Json;
using Xunit;

namespace Meltalor.Tests
{
    /// <summary>
    /// Stands for the page: records what the app asks it to do.
    /// </summary>
    public class Page : ILiAgentHandler
    {
        /// <summary>
        /// The test thread and the app's background work both add to this list, so every access
        /// locks it.
        /// </summary>
        public readonly List<string> calls = new List<string>();

        private void add(string call) { lock (calls) calls.Add(call); }
        public void writeLog(LiLogType logType, bool newLine, string value) { add("log " + value); }
        public void clearLog() { }
        public void showAlert(LiAlertType type, string messageId, string messageText, string buttonId1, string buttonText1, string buttonId2, string buttonText2, bool isRTL, int timeout)
        {
            // TrimEnd drops the trailing spaces left by empty or null button ids, so a one-button
            // alert reads "alert msg_x form_close_button".
            add($"alert {messageId} {buttonId1} {buttonId2}".TrimEnd());
        }
        public void clearAlerts() { }
        public void on_propertyChanged(string propertyName) { add("changed " + propertyName); }
        public void goBack() { }

        /// <summary>
        /// Copies under the lock so a caller can count and index the result while new alerts keep
        /// arriving.
        /// </summary>
        public string[] alerts { get { lock (calls) return calls.Where(x => x.StartsWith("alert ")).ToArray(); } }
    }

    /// <summary>
    /// Runs LiApp joined to the real LiWinAppProvider, with the local storage in a new folder.
    /// </summary>
    public class AppTests
    {
        protected readonly string dir = Ts.newFolder();
        protected readonly Page page = new Page();
        protected LiApp app;

        public AppTests()
        {
            // Set before init, so the provider places its local storage under this test's own
            // folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "local"));
            Directory.CreateDirectory(Path.Combine(dir, "local"));
            init();
        }

        protected void init()
        {
            LiApp.init(new LiWinAppProvider());
            app = LiApp.current;
            app.agentHandler = page;
        }

        protected string call(string name, params object[] args)
        {
            // Serialises {name, args} into the JSON the bridge takes and returns its JSON reply.
            // For example, call("notifyUnknownTsFiles") gives "true", and a setter gives "null".
            return app.invokeCommand(JsonConvert.SerializeObject(new { name, args }));
        }

        protected static void waitFor(Func<bool> done)
        {
            // Polls up to 200 times at 50 ms, about ten seconds, then asserts, so a timeout fails
            // the test instead of passing silently.
            for (int i = 0; i < 200 && !done(); i++)
                Thread.Sleep(50);
            Assert.True(done());
        }

        [Fact]
        public void windowStartsWithTitleAndSettings()
        {
            using (var form = new MainFormWeb())
            {
                form.Show();
                Assert.Equal("استخراج‌گر ملتالور", form.Text);
                // The title must follow the new culture, and DoEvents lets the window process that
                // change before the check.
                LiApp.current.cultureName = "en";
                Application.DoEvents();
                Assert.Equal("Meltalor Extractor", form.Text);
            }
            // Settings are saved in the background, so the test waits for the file instead of
            // checking at once.
            waitFor(() => File.Exists(Path.Combine(dir, "local/Toosheh/settings.xml")));
        }

        [Fact]
        public void bridgeGetsSetsAndCalls()
        {
            // With no argument the command reads the property; with one argument it sets the
            // property and answers null.
            Assert.Equal("true", call("notifyUnknownTsFiles"));
            Assert.Equal("null", call("notifyUnknownTsFiles", false));
            Assert.Equal("false", call("notifyUnknownTsFiles"));
            Assert.Equal("\"English\"", call("getCultureNativeName", "en"));
            // Setting a property also sends a change notice to the page.
            Assert.Contains("changed notifyUnknownTsFiles", page.calls);
        }

        [Fact]
        public void cultureChangesStrings()
        {
            Assert.Equal(new[] { "en", "fa" }, app.availableCultureNames.Split(','));
            Assert.True(app.is_rtl);
            foreach (var culture in new[] { "fa", "en" })
            {
                call("cultureName", culture);
                // Every LiStringId name needs a non-empty string in each culture, and cultureCode
                // echoes the selected culture.
                Assert.All(Enum.GetNames(typeof(LiStringId)), id => Assert.False(string.IsNullOrEmpty(app.getString(id))));
                Assert.Equal(culture, app.getString("cultureCode"));
            }
            // After the loop the culture is en, so the title and the right-to-left flag follow
            // English.
            Assert.Equal("Meltalor Extractor", JsonConvert.DeserializeObject(call("title")));
            Assert.False(app.is_rtl);
            Assert.Contains("changed title", page.calls);
            Assert.Equal("فارسی", app.getCultureNativeName("fa"));
            Assert.True(app.getCultureRTL("fa"));
            Assert.False(app.getCultureRTL("en"));
        }

        [Fact]
        public void settingsAreSavedAndReadBack()
        {
            var values = new Dictionary<string, object>
            {
                { "cultureName", "en" }, { "autoLaunchContentsExplorer", true }, { "autoLaunchContentsViewer", true },
                { "notifyUnknownTsFiles", false }, { "autoDeleteSourceFiles", true }, { "sendAnonymousUsage", false },
                { "autoFindSource", false }, { "desStorageSameAsSrcStorage", true }, { "keys", "k1=a=b\nk2=c" }
            };
            // Sets each value through the bridge; keys is given as newline-separated name=value
            // lines and must read back exactly.
            foreach (var value in values)
                call(value.Key, value.Value);
            // Waits out the delayed save, then init builds a new app that reads the file back.
            Thread.Sleep(1500);
            init();
            foreach (var value in values)
                Assert.Equal(JsonConvert.SerializeObject(value.Value), call(value.Key));

            // A bad URI is skipped and the rest is read; a file that can't be read is not saved over.
            var file = Path.Combine(dir, "local/Toosheh/settings.xml");
            // The relative sourceUri can't be used, yet the culture and key after it are still
            // read.
            File.WriteAllText(file, "<liSettings sourceUri='relative' cultureName='en'><keys><key name='k1' value='a' /></keys></liSettings>");
            init();
            Assert.Equal("\"k1=a\"", call("keys"));
            Thread.Sleep(1500);
            // Unclosed XML can't be parsed. After init and the save delay, the file must still
            // hold the same text.
            File.WriteAllText(file, "<liSettings cultureName='en'>");
            init();
            Thread.Sleep(1500);
            Assert.Equal("<liSettings cultureName='en'>", File.ReadAllText(file));
        }

        [Fact]
        public void usageIsSentOnlyWhenAllowed()
        {
            // Only the first action, made while usage is allowed, reaches the log as a hit.
            app.tracker.trackAction("Test", "1");
            app.sendAnonymousUsage = false;
            app.tracker.trackAction("Test", "2");
            var hits = page.calls.Where(x => x.StartsWith("log Usage hit: ")).ToArray();
            Assert.Single(hits);
            // The hit carries the client id as cid, and the event action and value as ea and ev.
            Assert.Contains("cid=" + app.settings.anonymousClientId + "&", hits[0]);
            Assert.Contains("&ea=Test&ev=1", hits[0]);
        }

        [Fact]
        public void flagsAnswerFromAppAndProvider()
        {
            // Version and beta come from the app; which commands are supported or enabled comes
            // from the provider.
            Assert.Equal("\"1.0.0\"", call("version"));
            Assert.Equal("false", call("is_beta"));
            Assert.Equal("true", call("is_supported", "selectSource"));
            Assert.Equal("false", call("is_supported", "sendEmail"));
            Assert.Equal("false", call("is_enabled", "launchContentsViewer"));
        }
        /// <summary>
        /// Starts an extraction as the page does and answers the message id of its result alert.
        /// </summary>
        private string run(string call = "start")
        {
            // Counts the existing alerts first, so the alert this run adds can be picked out by
            // index.
            int count = page.alerts.Length;
            this.call("start");
            if (call != "start")
                this.call(call);
            // Done only when a new alert has shown and the app is idle, so the next run starts
            // clean.
            waitFor(() => page.alerts.Length > count && !app.is_busy);
            // Alert text is "alert id button...", so the second word is the message id.
            return page.alerts[count].Split(' ')[1];
        }

        private string folder(string name)
        {
            Directory.CreateDirectory(Path.Combine(dir, name));
            // The trailing slash makes the URI a folder, so relative names resolve inside it.
            return Path.Combine(dir, name) + "/";
        }

        [Fact]
        public void sourceAndDestinationAreChosen()
        {
            // With no source available, the agent-loaded event shows exactly one alert, for no
            // removable storage.
            call("fireAgentLoaded", "agent");
            Assert.Equal("alert msg_noRemovableStorage form_close_button", page.alerts.Single());
            app.sourceUri = new Uri(folder("src"));
            Assert.Equal(folder("src"), JsonConvert.DeserializeObject(call("sourceName")));
            // Choosing the source as destination makes both names equal. Choosing the device sets
            // the Personal folder and clears desStorageSameAsSrcStorage.
            call("selectDestinationInSource");
            Assert.Equal(call("sourceName"), call("destinationName"));
            call("selectDestinationInDevice");
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), app.destinationName);
            Assert.Equal("false", call("desStorageSameAsSrcStorage"));
            Assert.True(app.destinationFreeSpace > 0);
        }

        [Fact]
        public void extractionBranchesEndInOneAlert()
        {
            // Each run ends in one branch: no source, no TS files, a recording without app files,
            // a locked file with no key, completion once the key is set, a bad checksum, and a
            // cancel.
            Assert.Equal("msg_noSrcStorage", run());
            app.sourceUri = new Uri(folder("src"));
            call("selectDestinationInSource");
            Assert.Equal("msg_couldntFindAnyTS", run());
            Assert.Equal(1, app.track_missed);
            // 600 zero bytes under pid 100 give a valid recording that carries no file.
            new Ts().add(100, new byte[600]).save(Path.Combine(dir, "src/empty.ts"));
            Assert.Equal("msg_couldntFindAppTs", run());
            var ts = new Ts().add(100, Ts.file("a.txt", "a")).add(100, Ts.file("b.txt", "b", "k", "pw")).add(100, Ts.file("c.txt", "c"));
            ts.save(Path.Combine(dir, "src/rec.ts"));
            // b.txt needs key k, so the run stays incomplete until keys is set to k=pw.
            Assert.Equal("msg_extractIncompleted", run());
            call("keys", "k=pw");
            Assert.Equal("msg_exractCompleted", run());
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "src/b.txt")));
            ts.add(100, Ts.file("d.txt", "d", badMd5: true)).save(Path.Combine(dir, "src/rec.ts"));
            Assert.Equal("msg_someFilesCorrupted", run());
            Assert.Equal("msg_userHasCanceledOperation", run("cancel"));
            // The final counts cover all seven runs: 1 + 4 + 2 = 7.
            Assert.Equal("succeeded: 1, failed: 4, missed: 2", app.trackStatus);
        }

        [Fact]
        public void extractionCompletesAndOffersTheUpdate()
        {
            // One recording holds a document, an update package under Updates, and padding.
            new Ts().add(100, Ts.file("docs/a.txt", "alpha")).add(100, Ts.file("Updates/Setup-9.0.0.msi", "package"))
                .add(100, new byte[200]).save(Path.Combine(folder("src"), "rec.ts"));
            new Ts().add(100, new byte[600]).save(Path.Combine(dir, "src/empty.ts"));
            app.sourceUri = new Uri(folder("src"));
            app.destinationUri = new Uri(folder("des"));
            // With autoDeleteSourceFiles, a completed run removes both recordings, and src ends up
            // empty.
            call("autoDeleteSourceFiles", true);

            Assert.Equal("msg_exractCompleted", run());
            // The result alert is followed by two more: the found-TS notice and the new-version
            // offer.
            waitFor(() => page.alerts.Length == 3);
            Assert.Equal(new[] { "alert msg_foundSomeTsFiles form_close_button", "alert msg_foundNewVersion form_install_button form_cancel_button" }, page.alerts.Skip(1));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "des/docs/a.txt")));
            Assert.Contains("File \"docs/a.txt\" has been extracted.", File.ReadAllText(Path.Combine(dir, "des/log.txt")));
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "src")));
            Assert.Equal(100, app.progressValue);
            Assert.Equal("good: 2, corrupted: 0, no key: 0", app.statSummary);
            // 12 is the 5 bytes of "alpha" plus the 7 bytes of "package".
            Assert.Equal("12", call("destinationSize"));
            Assert.Contains("changed is_busy", page.calls);
            Assert.Contains("&ea=Extract&ev=msg_exractCompleted", page.calls.Last(x => x.StartsWith("log Usage hit:")));
            // Installing reaches the provider's installPackage, which throws here; the test only
            // checks that the stack names it.
            var e = Assert.ThrowsAny<Exception>(() => call("processAlertButton", "msg_foundNewVersion", "form_install_button"));
            Assert.Contains("LiWinAppProvider.installPackage", e.ToString());
        }

        [Fact]
        public void contentsAreOpenedDeletedAndReported()
        {
            app.destinationUri = new Uri(folder("des"));
            // With an empty destination, deleting is refused, no log file is found, and the viewer
            // check fails, each as one alert.
            call("deleteExtractedFiles");
            call("reportLog");
            call("launchContentsViewer");
            Assert.Equal(new[] { "msg_cantDeleteNonMeltalorDesFolder", "msg_cantFindLogFile", "msg_canFindViewer" }, page.alerts.Select(x => x.Split(' ')[1]));

            new Ts().add(100, Ts.file("Toosheh/a.txt", "a")).add(100, Ts.file("b.txt", new string('b', 400))).save(Path.Combine(folder("src"), "rec.ts"));
            app.sourceUri = new Uri(folder("src"));
            Assert.Equal("msg_exractCompleted", run());
            // Mono's shell can't open a folder or a text file, so the provider's Process.Start fails.
            Assert.Contains("openStorageUriByShell", Assert.ThrowsAny<Exception>(() => call("reportLog")).ToString());
            Assert.Contains("openStorageUriByShell", Assert.ThrowsAny<Exception>(() => call("launchContentsExplorer")).ToString());

            // After an extraction, deleting asks for confirmation. Once confirmed, the extracted
            // files go, leaving only log.txt and an empty subfolder.
            call("deleteExtractedFiles");
            Assert.Equal("alert msg_deleteExtractedFiles form_deleteExtractedFiles_button form_cancel_button", page.alerts.Last());
            // Confirms through the alert's button, as the page would.
            call("processAlertButton", "msg_deleteExtractedFiles", "form_deleteExtractedFiles_button");
            waitFor(() => page.alerts.Last() == "alert msg_deleteExtractedFilesDone form_close_button");
            Assert.Equal(new[] { "log.txt" }, Directory.GetFiles(Path.Combine(dir, "des")).Select(Path.GetFileName));
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "des/Toosheh")));
        }
    }
}
