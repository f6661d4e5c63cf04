/*
 * Hosts a browser control that fills the window and loads ui/main.html from beside the executable.
 * It exposes LiComm so page script can pass command strings to LiApp.current.invokeCommand. The
 * constructor writes a per-user browser emulation registry value before any control is built. Load
 * then initializes LiApp, follows title changes and sets up the page. Script calls and property
 * updates are queued onto the UI thread with BeginInvoke.
 */
using Meltalor.Extractor.App;
using Meltalor.Extractor.Properties;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Meltalor.Extractor
{
	public class MainFormWeb : Form
	{
		/// <summary>
		/// Set in the constructor, so it holds the most recently constructed form.
		/// </summary>
		public static MainFormWeb current;
		private IContainer components;
		private WebBrowser webBrowser;
		LiApp app => LiApp.current;
		LiWinAppProvider winAppProvider = new LiWinAppProvider();

		/// <summary>
		/// Must be COM-visible for the hosted page to reach it through window.external.
		/// </summary>
		[ComVisible(true)]
		public class LiComm
		{
			public string invokeCommand(string msg)
			{
				return LiApp.current.invokeCommand(msg);
			}
		}

		public MainFormWeb()
		{
			current = this;
			// Runs before InitializeComponent so the emulation value exists before the form's
			// browser control is created.
			setLatestBrowser();
			InitializeComponent();
		}

		private void MainFormWeb_Load(object sender, EventArgs e)
		{
			LiApp.init(winAppProvider);
			Text = LiApp.current.title;
			app.PropertyChanged += on_propertyChanged;
			if (!app.is_debug)
			{
				Icon = Resources.logoIcon;
			}
			initWebControl();
			app.tracker.trackAction("IEVersion", webBrowser.Version.Major.ToString(CultureInfo.InvariantCulture));
		}

		private void initWebControl()
		{
			var uri = new Uri(new Uri(Assembly.GetExecutingAssembly().CodeBase), "ui/main.html");
			webBrowser.ObjectForScripting = new LiComm();
			webBrowser.Url = uri;
			webBrowser.IsWebBrowserContextMenuEnabled = false;
			webBrowser.AllowWebBrowserDrop = false;
		}

		public static string getUserAgent(WebBrowser browser)
		{
			try
			{
				// Yields null when the call throws or the script returns null.
				return browser.Document.InvokeScript("eval", new object[] { "navigator.userAgent" })?.ToString();
			}
			catch
			{
				return null;
			}
		}

		private void setLatestBrowser()
		{
			int ieVersion;
			// A temporary control is created only to read the installed engine's major version.
			using (var browser = new WebBrowser())
				ieVersion = browser.Version.Major;
			int ieMode;
			if (ieVersion >= 11)
				ieMode = 11001;
			else if (ieVersion == 10)
				ieMode = 10001;
			else if (ieVersion == 9)
				ieMode = 9999;
			else
				return;
			// Versions below 9 returned above and leave the registry unchanged.
			const string featureControl = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

			var userKey = Registry.CurrentUser.CreateSubKey(featureControl);
			// Keyed by process name plus ".exe", so it affects only this executable for the
			// current user.
			userKey.SetValue(Process.GetCurrentProcess().ProcessName + ".exe", ieMode, RegistryValueKind.DWord);
			userKey.Close();
		}

		private delegate void InvokeDelegate();

		public void runJavaScript(string script)
		{
			BeginInvoke(new Action(() =>
			{
				// The form may be closing by the time the queued call runs.
				if (webBrowser.IsDisposed)
					return;
				webBrowser.Document.InvokeScript("eval", new object[] { script });
			}));
		}

		private void on_propertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var prop = e.PropertyName;
			BeginInvoke(new Action(() =>
			{
				// Only title changes are applied; other property names are ignored.
				if (prop == nameof(app.title))
					Text = app.title;
			}));
		}

		private void webBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// Marking arrow keys as input keys keeps them in the page instead of moving focus.
			if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
			{
				e.IsInputKey = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			webBrowser = new WebBrowser();
			SuspendLayout();
			webBrowser.Dock = DockStyle.Fill;
			webBrowser.Location = new Point(0, 0);
			webBrowser.Margin = new Padding(4, 4, 4, 4);
			webBrowser.MinimumSize = new Size(27, 25);
			webBrowser.Name = "webBrowser";
			webBrowser.Size = new Size(1172, 687);
			webBrowser.TabIndex = 0;
			webBrowser.PreviewKeyDown += webBrowser_PreviewKeyDown;
			AutoScaleDimensions = new SizeF(8F, 16F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(1172, 687);
			Controls.Add(webBrowser);
			Margin = new Padding(4, 4, 4, 4);
			MinimumSize = new Size(394, 605);
			Name = "MainFormWeb";
			Text = "WebUI";
			Load += MainFormWeb_Load;
			ResumeLayout(false);
		}
	}
}
