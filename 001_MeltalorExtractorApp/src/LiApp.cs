/*
 * Serves a UI page as one shared instance made by init. The page sends JSON commands to
 * invokeCommand, which reads, sets or calls ILiApi members by reflection. Setters store values in
 * LiSettings and report each change to PropertyChanged subscribers and to the agent handler. start
 * runs an extraction on a background task: it opens the source and destination, finds TS files,
 * runs LiExtractor, and writes log.txt and stat.xml into the destination. The result's message id
 * then updates the counters, the tracker, the alert and the follow-up steps. stat.xml is read back
 * later for the size, the summary and deletion.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Meltalor.Core;
using Meltalor.Extractor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Meltalor.Extractor.App
{
	/// <summary>
	/// The application behind the page: ILiApi joined to the provider, the settings and the engine.
	/// </summary>
	public class LiApp : ILiApi
	{
		/// <summary>
		/// Set only by init; LiTracker reaches the settings and the provider through it, so init
		/// must run before anything is tracked.
		/// </summary>
		public static LiApp current { get; private set; }

		public ILiAppProvider provider { get; private set; }
		/// <summary>
		/// onPropertyChanged tolerates null here, but showAlert calls it directly, so alerts need a
		/// handler to be set.
		/// </summary>
		public ILiAgentHandler agentHandler { get; set; }
		public LiSettings settings { get; private set; }
		public LiTracker tracker { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Each culture's strings by LiStringId name, from the strings.txt resource: a header of
		/// culture names, then an id and its text in each culture a line, tab-separated.
		/// </summary>
		private static readonly string[][] strings = new StreamReader(typeof(LiApp).Assembly.GetManifestResourceStream("strings.txt"))
			.ReadToEnd().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('\t')).ToArray();

		/// <summary>
		/// Both names are streams inside the destination storage: the extraction log and the XML
		/// stat written by LiExtractor.saveStat.
		/// </summary>
		private const string logStreamName = "log.txt";
		private const string statStreamName = "stat.xml";
		/// <summary>
		/// Kept after a run so that cancel can reach it and afterCompleted can read its stat.
		/// </summary>
		private LiExtractor extractor;
		private bool canceled;
		/// <summary>
		/// Found by afterCompleted and held until processAlertButton installs it.
		/// </summary>
		private LiStorageItem newPackage;

		public static void init(ILiAppProvider provider)
		{
			// current is assigned first, so code reaching LiApp.current during the later steps
			// finds the instance; settings and tracker exist only after init returns.
			current = new LiApp { provider = provider };
			LiModule.init(provider);
			LiModule.logWriter += new LiAppLogWriter();
			current.agentHandler = new LiWebAgentHandler();
			current.settings = new LiSettings();
			current.tracker = new LiTracker();
		}

		private void onPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// CallerMemberName makes a setter pass its own name, for example "is_busy" from the
			// is_busy setter.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			agentHandler?.on_propertyChanged(propertyName);
		}

		/// <summary>
		/// Runs {"name": member, "args": [...]} on ILiApi: a property is read with no args and set
		/// with one; a method is called. Answers the result as JSON.
		/// </summary>
		public string invokeCommand(string msg)
		{
			var command = JObject.Parse(msg);
			var name = (string)command["name"];
			// A missing or non-array args becomes empty, so {"name":"title"} reads the title
			// property.
			var args = command["args"] as JArray ?? new JArray();
			object result = null;
			var property = typeof(ILiApi).GetProperty(name);
			// With one or more args, only args[0] is used to set the property, and the answer is
			// the JSON "null".
			if (property != null && args.Count == 0)
				result = property.GetValue(this);
			else if (property != null)
				property.SetValue(this, args[0].ToObject(property.PropertyType));
			else
			{
				var method = typeof(ILiApi).GetMethod(name);
				// Each parameter takes the arg at its own index, so args must have at least as
				// many items as parameters; extra items are ignored. A void method answers "null".
				result = method.Invoke(this, method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray());
			}
			// Json.NET text, for example true for a bool and a quoted string for text.
			return JsonConvert.SerializeObject(result);
		}

		#region culture and strings

		/// <summary>
		/// Cell 0 of the header row heads the id column, so it is skipped.
		/// </summary>
		public string availableCultureNames { get { return string.Join(",", strings[0].Skip(1)); } }

		/// <summary>
		/// title, is_rtl and statusMessage are localized through getString, so they are reported as
		/// changed as well.
		/// </summary>
		public string cultureName
		{
			get { return settings.cultureName; }
			set
			{
				settings.cultureName = value;
				onPropertyChanged();
				onPropertyChanged(nameof(title));
				onPropertyChanged(nameof(is_rtl));
				onPropertyChanged(nameof(statusMessage));
			}
		}

		public string getCultureNativeName(string cultureName) { return new CultureInfo(cultureName).NativeName; }
		public bool getCultureRTL(string cultureName) { return new CultureInfo(cultureName).TextInfo.IsRightToLeft; }
		public bool is_rtl { get { return getCultureRTL(cultureName); } }

		public string getString(string stringId)
		{
			// Finds the culture's column in the header. When the culture is unknown, IndexOf gives
			// -1, and Max turns that into 1, the first culture. For example, with the header "id,
			// en, fa", "fa" gives 2 and "de" gives 1.
			var column = Math.Max(1, Array.IndexOf(strings[0], cultureName));
			// null when no row has this id in its first cell.
			return strings.FirstOrDefault(x => x[0] == stringId)?[column];
		}

		private string getString(LiStringId stringId) { return getString(stringId.ToString()); }

		public string title { get { return getString(LiStringId.appTitle); } }

		#endregion

		#region alerts

		public void showAlert(LiAlertType type, LiStringId messageId, int timeout)
		{
			showAlert(type, messageId, timeout, LiStringId.form_close_button, null);
		}

		/// <summary>
		/// The agent receives both the ids and the localized texts, plus the RTL flag for layout;
		/// with no second button, both of its values are null.
		/// </summary>
		public void showAlert(LiAlertType type, LiStringId messageId, int timeout, LiStringId button1, LiStringId? button2)
		{
			agentHandler.showAlert(type, messageId.ToString(), getString(messageId), button1.ToString(), getString(button1),
				button2?.ToString(), button2 == null ? null : getString(button2.Value), is_rtl, timeout);
		}

		/// <summary>
		/// Only these two message/button pairs do anything; other presses, such as cancel buttons,
		/// are ignored.
		/// </summary>
		public void processAlertButton(string messageId, string buttonId)
		{
			if (messageId == nameof(LiStringId.msg_foundNewVersion) && buttonId == nameof(LiStringId.form_install_button))
				provider.installPackage(newPackage);
			if (messageId == nameof(LiStringId.msg_deleteExtractedFiles) && buttonId == nameof(LiStringId.form_deleteExtractedFiles_button))
				Task.Run(() => deleteFiles());
		}

		public void cantGoBack() { provider.systemGoBack(); }

		#endregion

		#region flags

		/// <summary>
		/// Major.minor.build, for example "1.2.3"; afterCompleted compares update package versions
		/// against it.
		/// </summary>
		public string version { get { return typeof(LiApp).Assembly.GetName().Version.ToString(3); } }
		public bool is_hosted { get { return true; } }
		public bool is_beta { get { return provider.is_beta; } }
		public bool is_debug { get { return System.Diagnostics.Debugger.IsAttached; } }

		/// <summary>
		/// Answers the provider's is_{name}Supported flag; false where it has none.
		/// </summary>
		public bool is_supported(string name)
		{
			// For example, is_supported("UsbDrive") reads is_UsbDriveSupported from the provider
			// interface.
			var property = typeof(ILiAppProvider).GetProperty("is_" + name + "Supported");
			return property != null && (bool)property.GetValue(provider);
		}

		/// <summary>
		/// Answers the provider's is_{name}Enabled flag, or is_supported where it has none.
		/// </summary>
		public bool is_enabled(string name)
		{
			var property = typeof(ILiAppProvider).GetProperty("is_" + name + "Enabled");
			// For example, is_enabled("sendEmail") falls back to is_sendEmailSupported when the
			// provider has no is_sendEmailEnabled.
			return property != null ? (bool)property.GetValue(provider) : is_supported(name);
		}

		#endregion

		#region settings

		public bool autoLaunchContentsExplorer { get { return settings.autoLaunchContentsExplorer; } set { settings.autoLaunchContentsExplorer = value; onPropertyChanged(); } }
		public bool autoLaunchContentsViewer { get { return settings.autoLaunchContentsViewer; } set { settings.autoLaunchContentsViewer = value; onPropertyChanged(); } }
		public bool autoFindSource { get { return settings.autoFindSource; } set { settings.autoFindSource = value; onPropertyChanged(); } }
		public bool notifyUnknownTsFiles { get { return settings.notifyUnknownTsFiles; } set { settings.notifyUnknownTsFiles = value; onPropertyChanged(); } }
		public bool autoDeleteSourceFiles { get { return settings.autoDeleteSourceFiles; } set { settings.autoDeleteSourceFiles = value; onPropertyChanged(); } }
		public bool sendAnonymousUsage { get { return settings.sendAnonymousUsage; } set { settings.sendAnonymousUsage = value; onPropertyChanged(); } }

		/// <summary>
		/// One name=value a line.
		/// </summary>
		public string keys
		{
			get { return string.Join("\n", settings.keys.Select(x => x.name + "=" + x.value)); }
			set
			{
				// Replaces the whole key set. Lines without '=' are dropped, and each line splits
				// at its first '=', so "k1=ab=c" gives the name k1 and the value "ab=c".
				settings.keys = value.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Where(x => x.Contains('='))
					.Select(x => new LiKey(x.Substring(0, x.IndexOf('=')), x.Substring(x.IndexOf('=') + 1))).ToArray();
				onPropertyChanged();
			}
		}

		public int track_missed { get { return settings.track_missed; } }
		public string trackStatus { get { return string.Format("succeeded: {0}, failed: {1}, missed: {2}", settings.track_succeeded, settings.track_failed, settings.track_missed); } }

		public void fireAgentLoaded(string userAgent)
		{
			tracker.trackAction("UserAgent", userAgent);
			// The automatic source search runs only after the user agent has been tracked.
			if (autoFindSource)
				selectSourceAuto();
		}

		#endregion
		#region source and destination

		public Uri sourceUri
		{
			get { return settings.sourceUri; }
			set
			{
				// Only sourceName is reported; autoFindDestination may also set destinationUri,
				// which raises its own notifications.
				settings.sourceUri = value;
				onPropertyChanged(nameof(sourceName));
				autoFindDestination();
			}
		}

		public Uri destinationUri
		{
			get { return settings.destinationUri; }
			set
			{
				settings.destinationUri = value;
				onPropertyChanged(nameof(destinationName));
				// Free space and size are read from the storage on each get, so they are reported
				// as changed whenever the URI changes.
				onPropertyChanged(nameof(destinationFreeSpace));
				onPropertyChanged(nameof(destinationSize));
			}
		}

		public string sourceName { get { return sourceUri == null ? "" : provider.getDisplayTextForUri(sourceUri); } }
		public string destinationName { get { return destinationUri == null ? "" : provider.getDisplayTextForUri(destinationUri); } }

		public LiStorage openDestStorage(bool createIfNotExists)
		{
			// Unlike openStorage, this passes through any exception from the provider.
			return provider.openStorageByUri(destinationUri, createIfNotExists);
		}

		/// <summary>
		/// Opens the storage of a URI, or gives null where there is none.
		/// </summary>
		private LiStorage openStorage(Uri uri)
		{
			try
			{
				// Only FileNotFoundException becomes null; other exceptions propagate.
				return uri == null ? null : provider.openStorageByUri(uri, false);
			}
			catch (FileNotFoundException)
			{
				return null;
			}
		}

		/// <summary>
		/// 0 when the destination is unset or missing.
		/// </summary>
		public long destinationFreeSpace { get { return openStorage(destinationUri)?.freeSpace ?? 0; } }

		/// <summary>
		/// The size of the good files that the destination's stat lists.
		/// </summary>
		public long destinationSize { get { return readStat(openStorage(destinationUri)).Where(x => x.result == LiFileResult.good).Sum(x => x.size); } }

		private LiFileStat[] readStat(LiStorage storage)
		{
			var stat = new LiExtractorStat();
			// A missing storage or stat.xml leaves the stat empty, so the answer is an empty
			// array.
			if (storage != null && storage.streamExists(statStreamName))
				using (var stream = storage.openStreamRead(statStreamName, 0))
					stat.deserialize(XDocument.Load(stream).Root);
			// Flattens the files of every TS stream into one list.
			return stat.tsStreamStats.SelectMany(x => x.files).ToArray();
		}

		public void selectSource() { provider.selectSource(); }

		/// <summary>
		/// Takes the first removable storage that holds a TS file.
		/// </summary>
		public void selectSourceAuto()
		{
			// Checks are made in order: no USB support, then no removable storage, then no storage
			// holding TS. Each case ends with its own warning.
			if (!provider.is_UsbDriveSupported)
			{
				showAlert(LiAlertType.warning, LiStringId.msg_usbDriveNotSupported, 0);
				return;
			}
			var uris = provider.removableStorageUris;
			if (uris.Length == 0)
			{
				showAlert(LiAlertType.warning, LiStringId.msg_noRemovableStorage, 0);
				return;
			}
			foreach (var uri in uris)
			{
				// A new finder for each URI, so only that storage's matches count; the search
				// depth comes from the settings.
				var finder = new LiWiseTsFileFinder("*");
				finder.start(provider.openStorageByUri(uri, false), settings.wiseFinderSearchLevel);
				if (finder.tsStorageItems.Count > 0)
				{
					// The first URI with a TS file wins; setting it may also move the destination
					// through autoFindDestination.
					sourceUri = uri;
					return;
				}
			}
			showAlert(LiAlertType.warning, LiStringId.msg_couldntFindAnyTS, 0);
		}

		public bool desStorageSameAsSrcStorage
		{
			get { return settings.desStorageSameAsSrcStorage; }
			set
			{
				settings.desStorageSameAsSrcStorage = value;
				onPropertyChanged();
				// Turning the flag off leaves the destination unchanged.
				autoFindDestination();
			}
		}

		public void selectDestination() { provider.selectDestination(); }

		public void selectDestinationInSource() { desStorageSameAsSrcStorage = true; }

		public void selectDestinationInDevice()
		{
			// The flag is cleared first, so autoFindDestination cannot replace the default URI
			// with the source.
			desStorageSameAsSrcStorage = false;
			destinationUri = provider.defaultDestinationUri;
		}

		/// <summary>
		/// The source's storage is the destination while desStorageSameAsSrcStorage is on.
		/// </summary>
		public void autoFindDestination()
		{
			if (desStorageSameAsSrcStorage && sourceUri != null)
				destinationUri = sourceUri;
		}

		#endregion

		#region extraction

		private bool _is_busy;
		public bool is_busy { get { return _is_busy; } private set { _is_busy = value; onPropertyChanged(); } }

		private bool _is_started;
		public bool is_started { get { return _is_started; } private set { _is_started = value; onPropertyChanged(); } }

		private int _progressValue;
		public int progressValue { get { return _progressValue; } private set { _progressValue = value; onPropertyChanged(); } }

		/// <summary>
		/// The id is stored rather than the text, so statusMessage follows culture changes.
		/// </summary>
		private LiStringId status = LiStringId.status_ready;
		public string statusMessage { get { return getString(status); } }

		private void setStatus(LiStringId value)
		{
			status = value;
			onPropertyChanged(nameof(statusMessage));
		}

		public string statSummary
		{
			get
			{
				// Reads stat.xml from the destination on each get.
				var files = readStat(openStorage(destinationUri));
				return string.Format("good: {0}, corrupted: {1}, no key: {2}", files.Count(x => x.result == LiFileResult.good),
					files.Count(x => x.result == LiFileResult.corrupted), files.Count(x => x.result == LiFileResult.noKey));
			}
		}

		/// <summary>
		/// Extracts the source's TS files into the destination on a background task, once at a time.
		/// </summary>
		public void start()
		{
			if (is_busy)
				return;
			// Flags are set before the task starts, so a second start returns early. canceled is
			// cleared so that an earlier cancel cannot stop this run.
			is_busy = true;
			is_started = true;
			canceled = false;
			progressValue = 0;
			setStatus(LiStringId.status_working);
			Task.Run(() =>
			{
				LiStringId result;
				try
				{
					// Any exception is logged and becomes msg_extractHasError.
					result = extract();
				}
				catch (Exception e)
				{
					LiModule.logWriter.log(LiLogType.LOG_ERROR, e.ToString());
					result = LiStringId.msg_extractHasError;
				}
				// Completed counts as succeeded, and the two "nothing found" ids count as missed.
				// Every other id counts as failed, including cancel, no space and corrupted files.
				if (result == LiStringId.msg_exractCompleted)
					settings.track_succeeded++;
				else if (result == LiStringId.msg_couldntFindAnyTS || result == LiStringId.msg_couldntFindAppTs)
					settings.track_missed++;
				else
					settings.track_failed++;
				tracker.trackAction("Extract", result.ToString());
				onPropertyChanged(nameof(trackStatus));
				onPropertyChanged(nameof(track_missed));
				// These values depend on the destination's new stat.xml and contents.
				onPropertyChanged(nameof(statSummary));
				onPropertyChanged(nameof(destinationSize));
				onPropertyChanged(nameof(destinationFreeSpace));
				setStatus(LiStringId.status_ready);
				// Cleared before the alert and the follow-up steps, so a new run can start while
				// they are still going.
				is_busy = false;
				showAlert(result == LiStringId.msg_exractCompleted ? LiAlertType.info : LiAlertType.error, result, 0);
				if (result == LiStringId.msg_exractCompleted)
					afterCompleted();
			});
		}

		/// <summary>
		/// The inputs of the last run, kept for afterCompleted to delete.
		/// </summary>
		private List<LiStorageItem> tsStorageItems;

		private LiStringId extract()
		{
			// Checks are made in order: source, destination, then writing the log; an
			// UnauthorizedAccessException on the log means a read-only destination.
			var source = openStorage(sourceUri);
			if (source == null)
				return LiStringId.msg_noSrcStorage;
			var destination = openStorage(destinationUri);
			if (destination == null)
				return LiStringId.msg_noDesStorage;
			StreamWriter log;
			try
			{
				log = new StreamWriter(destination.createStream(logStreamName, 0)) { AutoFlush = true };
			}
			catch (UnauthorizedAccessException)
			{
				return LiStringId.msg_desStorageIsReadonly;
			}

			// During the run, every LiModule log line also goes to log.txt; the finally block
			// restores the saved writer and closes the log, even on early returns and exceptions.
			var logWriter = LiModule.logWriter;
			LiModule.logWriter += new LiLogWriterStream(log);
			try
			{
				var finder = new LiWiseTsFileFinder("*");
				finder.start(source, settings.wiseFinderSearchLevel);
				tsStorageItems = finder.tsStorageItems;
				if (tsStorageItems.Count == 0)
					return LiStringId.msg_couldntFindAnyTS;
				// Compares the total input bytes with the free space; for example, two recordings
				// of 1 GB each need 2 GB free.
				if (tsStorageItems.Sum(x => x.storage.getStreamSize(x.name)) > destination.freeSpace)
					return LiStringId.msg_notEnoughSpace;

				// PID 0 extracts from every PID.
				extractor = new LiExtractor(tsStorageItems.ToArray(), destination, 0) { keys = settings.keys };
				extractor.progressChanged += (sender, e) => progressValue = extractor.progressValue;
				// A cancel made before the extractor existed only set the flag, so it is checked
				// here.
				if (canceled)
					return LiStringId.msg_userHasCanceledOperation;
				extractor.start();
				// The stat is saved before the second cancel check, so even a canceled run records
				// its results.
				using (var stream = destination.createStream(statStreamName, 0))
					extractor.saveStat(stream);
				if (canceled)
					return LiStringId.msg_userHasCanceledOperation;

				// Checked in order: a corrupted file outranks a noKey file, so one of each gives
				// msg_someFilesCorrupted.
				var files = extractor.stat.tsStreamStats.SelectMany(x => x.files).ToArray();
				if (files.Length == 0)
					return LiStringId.msg_couldntFindAppTs;
				if (files.Any(x => x.result == LiFileResult.corrupted))
					return LiStringId.msg_someFilesCorrupted;
				if (files.Any(x => x.result == LiFileResult.noKey))
					return LiStringId.msg_extractIncompleted;
				return LiStringId.msg_exractCompleted;
			}
			finally
			{
				LiModule.logWriter = logWriter;
				log.Dispose();
			}
		}

		private void afterCompleted()
		{
			// Removes the inputs that the finder found in the last run.
			if (autoDeleteSourceFiles)
				foreach (var item in tsStorageItems)
					item.storage.removeStream(item.name);
			// Warns when a TS input carried no file.
			if (notifyUnknownTsFiles && extractor.stat.tsStreamStats.Any(x => x.files.Count == 0))
				showAlert(LiAlertType.warning, LiStringId.msg_foundSomeTsFiles, 0);
			if (autoLaunchContentsExplorer)
				launchContentsExplorer();
			if (autoLaunchContentsViewer)
				launchContentsViewer();

			try
			{
				var extensions = provider.packageExtensions.Select(x => "*." + x).ToArray();
				// Looks in the destination's Updates storage for packages with the provider's
				// extensions that are newer than this version; a missing Updates storage ends up
				// as null.
				newPackage = LiExtractorUtil.findLatestVersion(openDestStorage(false).openStorage("Updates"), extensions, version);
			}
			catch (FileNotFoundException)
			{
				newPackage = null;
			}
			if (newPackage != null && provider.is_installPackageSupported)
				showAlert(LiAlertType.question, LiStringId.msg_foundNewVersion, 0, LiStringId.form_install_button, LiStringId.form_cancel_button);
			else if (newPackage != null)
				showAlert(LiAlertType.info, LiStringId.msg_foundNewVersionInstallNotSupported, 0);
		}

		public void cancel()
		{
			// The flag covers the moments before and after the extractor runs; the extractor
			// itself stops at its next packet.
			canceled = true;
			extractor?.cancel();
		}

		#endregion

		#region contents

		public void launchContentsExplorer() { provider.openStorageUriByShell(destinationUri); }
		public void launchContentsViewer() { provider.launchContentsViewer(); }

		public void deleteExtractedFiles()
		{
			// stat.xml marks a folder made by extraction; without it, nothing is deleted.
			if (!(openStorage(destinationUri)?.streamExists(statStreamName) ?? false))
				showAlert(LiAlertType.error, LiStringId.msg_cantDeleteNonMeltalorDesFolder, 0);
			else
				showAlert(LiAlertType.question, LiStringId.msg_deleteExtractedFiles, 0, LiStringId.form_deleteExtractedFiles_button, LiStringId.form_cancel_button);
		}

		/// <summary>
		/// Deletes the good files that the destination's stat lists, then the stat.
		/// </summary>
		private void deleteFiles()
		{
			setStatus(LiStringId.status_deleting);
			var destination = openDestStorage(false);
			var done = true;
			// Removes only the files recorded as good, by their recorded paths. Each failure is
			// logged, and the loop goes on.
			foreach (var file in readStat(destination).Where(x => x.result == LiFileResult.good))
				try
				{
					destination.removeStream(file.path);
				}
				catch (Exception e)
				{
					LiModule.logWriter.log(LiLogType.LOG_ERROR, e.Message);
					done = false;
				}
			// The stat is removed even after failures, so destinationSize then reads 0 and the
			// folder no longer counts as extracted.
			destination.removeStream(statStreamName);
			setStatus(LiStringId.status_ready);
			onPropertyChanged(nameof(destinationSize));
			showAlert(done ? LiAlertType.info : LiAlertType.error, done ? LiStringId.msg_deleteExtractedFilesDone : LiStringId.msg_deleteIncompleted, 0);
		}

		public void reportLog()
		{
			var destination = openStorage(destinationUri);
			// When email is supported, the log is attached to a message built from localized
			// strings; otherwise, the shell opens the log.
			if (destination == null || !destination.streamExists(logStreamName))
				showAlert(LiAlertType.error, LiStringId.msg_cantFindLogFile, 0);
			else if (provider.is_sendEmailSupported)
				provider.sendEmail(new[] { getString(LiStringId.email_log_address) }, getString(LiStringId.email_log_subject),
					getString(LiStringId.email_log_body), new LiStorageItem(destination, logStreamName));
			else
				provider.openStorageUriByShell(new LiStorageItem(destination, logStreamName).uri);
		}

		#endregion
	}
}

#pragma warning restore 1591
