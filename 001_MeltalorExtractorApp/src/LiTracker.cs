#pragma warning disable 1591
using System;

namespace Meltalor.Extractor.App
{
	/// <summary>
	/// Sends usage actions, with the client id and the provider's system, to the usage service while
	/// the settings allow it.
	/// </summary>
	public class LiTracker
	{
		public void trackAction(string action, string value)
		{
			var app = LiApp.current;
			if (!app.settings.sendAnonymousUsage)
				return;

			LiUsageService.send(string.Format("cid={0}&ua={1}&dt={2}&sr={3}&ea={4}&ev={5}",
				Uri.EscapeDataString(app.settings.anonymousClientId), Uri.EscapeDataString(app.provider.systemUserAgent ?? ""),
				app.provider.systemDeviceType, app.provider.systemScreenResolution, Uri.EscapeDataString(action), Uri.EscapeDataString(value ?? "")));
		}
	}
}

#pragma warning restore 1591
