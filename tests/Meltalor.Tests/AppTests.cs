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
        public readonly List<string> calls = new List<string>();

        private void add(string call) { lock (calls) calls.Add(call); }
        public void writeLog(LiLogType logType, bool newLine, string value) { add("log " + value); }
        public void clearLog() { }
        public void showAlert(LiAlertType type, string messageId, string messageText, string buttonId1, string buttonText1, string buttonId2, string buttonText2, bool isRTL, int timeout)
        {
            add($"alert {messageId} {buttonId1} {buttonId2}".TrimEnd());
        }
        public void clearAlerts() { }
        public void on_propertyChanged(string propertyName) { add("changed " + propertyName); }
        public void goBack() { }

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
            return app.invokeCommand(JsonConvert.SerializeObject(new { name, args }));
        }

        protected static void waitFor(Func<bool> done)
        {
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
                LiApp.current.cultureName = "en";
                Application.DoEvents();
                Assert.Equal("Meltalor Extractor", form.Text);
            }
            waitFor(() => File.Exists(Path.Combine(dir, "local/Toosheh/settings.xml")));
        }

        [Fact]
        public void bridgeGetsSetsAndCalls()
        {
            Assert.Equal("true", call("notifyUnknownTsFiles"));
            Assert.Equal("null", call("notifyUnknownTsFiles", false));
            Assert.Equal("false", call("notifyUnknownTsFiles"));
            Assert.Equal("\"English\"", call("getCultureNativeName", "en"));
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
                Assert.All(Enum.GetNames(typeof(LiStringId)), id => Assert.False(string.IsNullOrEmpty(app.getString(id))));
                Assert.Equal(culture, app.getString("cultureCode"));
            }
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
            foreach (var value in values)
                call(value.Key, value.Value);
            Thread.Sleep(1500);
            init();
            foreach (var value in values)
                Assert.Equal(JsonConvert.SerializeObject(value.Value), call(value.Key));
        }

        [Fact]
        public void usageIsSentOnlyWhenAllowed()
        {
            app.tracker.trackAction("Test", "1");
            app.sendAnonymousUsage = false;
            app.tracker.trackAction("Test", "2");
            var hits = page.calls.Where(x => x.StartsWith("log Usage hit: ")).ToArray();
            Assert.Single(hits);
            Assert.Contains("cid=" + app.settings.anonymousClientId + "&", hits[0]);
            Assert.Contains("&ea=Test&ev=1", hits[0]);
        }

        [Fact]
        public void flagsAnswerFromAppAndProvider()
        {
            Assert.Equal("\"1.0.0\"", call("version"));
            Assert.Equal("false", call("is_beta"));
            Assert.Equal("true", call("is_supported", "selectSource"));
            Assert.Equal("false", call("is_supported", "sendEmail"));
            Assert.Equal("false", call("is_enabled", "launchContentsViewer"));
        }
    }
}
