/*
 * Holds the user's preferences and usage counters and keeps them in the XML stream "settings.xml"
 * in the provider's local storage. Each setter returns when the value is unchanged and otherwise
 * calls update, which clears isSaved and schedules a write 500 ms later. The first scheduled task
 * to run under updateLock writes the current state and sets the flag, so the other pending tasks
 * return without writing. Loading goes through deserialize, which assigns backing fields directly
 * and so schedules no write. checkDefaults then fills the blanks through the setters, and those
 * calls do schedule one.
 */
#pragma warning disable 1591
using System;
using System.Linq;
using System.Threading.Tasks;
using Meltalor.Core;
using Meltalor.Extractor;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Meltalor.Extractor.App
{
	public class LiSettings : ILiXmlSerializable
	{
		/// <summary>
		/// Cleared by every change and set once a write has started or has been suppressed; it is
		/// read and written only under updateLock.
		/// </summary>
		private bool isSaved;

		public readonly string settingsStreamName = "settings.xml";

		public readonly int wiseFinderSearchLevel = 2;

		/// <summary>
		/// Starts as an empty array rather than null, and the setter skips the save when
		/// LiUtil.isEqual reports no change.
		/// </summary>
		private LiKey[] _keys = new LiKey[0];

		public LiKey[] keys
		{
			get
			{
				return _keys;
			}
			set
			{
				if (LiUtil.isEqual<LiKey>(_keys, value))
					return;

				_keys = value;
				update();
			}
		}

		/// <summary>
		/// This default, like those of notifyUnknownTsFiles and autoFindSource, is true and stays
		/// in force whenever the file lacks the attribute.
		/// </summary>
		private bool _sendAnonymousUsage = true;

		public bool sendAnonymousUsage
		{
			get
			{
				return _sendAnonymousUsage;
			}
			set
			{
				if (_sendAnonymousUsage == value)
					return;

				_sendAnonymousUsage = value;
				update();
			}
		}

		private bool _autoLaunchContentsExplorer;

		public bool autoLaunchContentsExplorer
		{
			get
			{
				return _autoLaunchContentsExplorer;
			}
			set
			{
				if (_autoLaunchContentsExplorer == value)
					return;

				_autoLaunchContentsExplorer = value;
				update();
			}
		}

		private bool _autoLaunchContentsViewer;

		public bool autoLaunchContentsViewer
		{
			get
			{
				return _autoLaunchContentsViewer;
			}
			set
			{
				if (_autoLaunchContentsViewer == value)
					return;

				_autoLaunchContentsViewer = value;
				update();
			}
		}
		
		private bool _notifyUnknownTsFiles = true;

		public bool notifyUnknownTsFiles
		{
			get
			{
				return _notifyUnknownTsFiles;
			}
			set
			{
				if (_notifyUnknownTsFiles == value)
					return;

				_notifyUnknownTsFiles = value;
				update();
			}
		}

		private bool _autoDeleteSourceFiles;

		public bool autoDeleteSourceFiles
		{
			get
			{
				return _autoDeleteSourceFiles;
			}
			set
			{
				if (_autoDeleteSourceFiles == value)
					return;

				_autoDeleteSourceFiles = value;
				update();
			}
		}

		private bool _autoFindSource = true;

		public bool autoFindSource
		{
			get
			{
				return _autoFindSource;
			}
			set
			{
				if (_autoFindSource == value)
					return;

				_autoFindSource = value;
				update();
			}
		}
		
		/// <summary>
		/// The constructor sets this from provider.is_mobile before loading, so a value stored in
		/// the file overrides the platform default.
		/// </summary>
		private bool _desStorageSameAsSrcStorage ;

		public bool desStorageSameAsSrcStorage
		{
			get
			{
				return _desStorageSameAsSrcStorage;
			}
			set
			{
				if (_desStorageSameAsSrcStorage == value)
					return;

				_desStorageSameAsSrcStorage = value;
				update();
			}
		}


		private int _track_succeeded;

		public int track_succeeded
		{
			get
			{
				return _track_succeeded;
			}
			set
			{
				if (_track_succeeded == value)
					return;

				_track_succeeded = value;
				update();
			}
		}
		
		private int _track_failed;

		public int track_failed
		{
			get
			{
				return _track_failed;
			}
			set
			{
				if (_track_failed == value)
					return;

				_track_failed = value;
				update();
			}
		}

		private int _track_missed;

		public int track_missed
		{
			get
			{
				return _track_missed;
			}
			set
			{
				if (_track_missed == value)
					return;

				_track_missed = value;
				update();
			}
		}

		private Uri _sourceUri;

		public Uri sourceUri
		{
			get
			{
				return _sourceUri;
			}
			set
			{
				// System.Uri overloads == to compare by value, so an equal URI in a new instance
				// counts as unchanged.
				if (_sourceUri == value)
					return;

				_sourceUri = value;
				update();
			}
		}

		private Uri _destinationUri;

		public Uri destinationUri
		{
			get
			{
				return _destinationUri;
			}
			set
			{
				if (_destinationUri == value)
					return;

				_destinationUri = value;
				update();
			}
		}

		private string _anonymousClientId;

		public string anonymousClientId
		{
			get
			{
				return _anonymousClientId;
			}
			set
			{
				// String != compares contents, so reassigning the same text schedules no save.
				if (_anonymousClientId != value)
				{
					_anonymousClientId = value;
					update();
				}
			}
		}

		private string _cultureName;

		public string cultureName
		{
			get
			{
				return _cultureName;
			}
			set
			{
				if (_cultureName != value)
				{
					_cultureName = value;
					update();
				}
			}
		}
		
		/// <summary>
		/// Any failure in reading the provider or loading the file is swallowed, so the object
		/// still starts from its field defaults and checkDefaults fills the gaps; a file that failed
		/// to load is not saved over until a setting changes.
		/// </summary>
		public LiSettings()
		{
			var isLoaded = false;
			try
			{
				// Set through the setter, which can schedule a save; if the provider throws here,
				// load is skipped as well.
				desStorageSameAsSrcStorage = LiApp.current.provider.is_mobile;
				load();
				isLoaded = true;
			}
			catch
			{
			}
			// Runs whether or not loading succeeded, so culture, client id and destination are
			// never left empty afterwards.
			checkDefaults();

			// The saves scheduled above find the flag set and return.
			if (!isLoaded)
				lock (updateLock)
					isSaved = true;
		}

		private void checkDefaults()
		{
			// "fa" is the culture used when nothing was stored.
			if (string.IsNullOrEmpty(cultureName))
				cultureName = "fa";

			if (string.IsNullOrEmpty(anonymousClientId))
			{
				// Prefers the provider's legacy id so an id that existed before this settings file
				// is kept.
				if (!string.IsNullOrEmpty(LiApp.current.provider.legacyAnonymousClientId))
					anonymousClientId = LiApp.current.provider.legacyAnonymousClientId;
				else
					anonymousClientId = generateNewClientId();
			}

			if (destinationUri == null)
				destinationUri = LiApp.current.provider.defaultDestinationUri;
		}

		/// <summary>
		/// Builds the id from local time as a four-digit year followed by two-digit month, day,
		/// hour, minute and second, 14 digits in all.
		/// </summary>
		private static string generateNewClientId()
		{
			var date = DateTime.Now;
			return string.Format("{0}{1}{2}{3}{4}{5}", date.Year.ToString("00"), date.Month.ToString("00"), date.Day.ToString("00"), date.Hour.ToString("00"), date.Minute.ToString("00"), date.Second.ToString("00"));
		}

		private void load()
		{
			var localStorage = LiApp.current.provider.localStorage;

			// A missing file is not an error: the constructor treats it as loaded, and the saves
			// scheduled by checkDefaults go ahead.
			if (!localStorage.streamExists(settingsStreamName))
				return;

			using (var stream = localStorage.openStreamRead(settingsStreamName, 0))
			{
				var doc = XDocument.Load(stream);
				deserialize(doc.Root);
			}
		}

		private void update()
		{
			lock (updateLock)
				isSaved = false;
			
			// The 500 ms delay lets a run of setter calls share one write; the continuation runs
			// on a thread-pool thread.
			Task.Delay(500).ContinueWith(x =>
			{
				lock(updateLock)
				{
					// A task that ran earlier has already written the latest state.
					if (isSaved)
						return;

					// The flag is set before serializing, so if the write throws it is not retried
					// until another change calls update.
					isSaved = true;

					// Each save starts a fresh liSettings root, so the whole file is rewritten
					// rather than patched.
					var doc = XDocument.Parse("<?xml version='1.0' encoding='utf-8' ?><liSettings/>");
					serialize(doc.Root);

					using (var stream = LiApp.current.provider.localStorage.createStream(settingsStreamName, 0))
						doc.Save(stream);
				}
			});
		}
		/// <summary>
		/// Static, so the lock is shared by every LiSettings instance and saves from any of them
		/// run one at a time.
		/// </summary>
		private static object updateLock = new object();

		/// <summary>
		/// Null URIs and culture are left out; all other values are always written, and the keys
		/// wrapper is added even when it is empty.
		/// </summary>
		public void serialize(XElement element)
		{
			if (sourceUri != null)
				element.SetAttributeValue("sourceUri", sourceUri);

			if (destinationUri != null)
				element.SetAttributeValue("destinationUri", destinationUri);

			if (cultureName != null)
				element.SetAttributeValue("cultureName", cultureName);
			
			element.SetAttributeValue("anonymousClientId", anonymousClientId);
			// XAttribute writes booleans as lowercase "true" and "false", which bool.Parse in
			// deserialize accepts.
			element.SetAttributeValue("sendAnonymousUsage", sendAnonymousUsage);
			element.SetAttributeValue("autoLaunchContentsExplorer", autoLaunchContentsExplorer);
			element.SetAttributeValue("autoLaunchContentsViewer", autoLaunchContentsViewer);
			element.SetAttributeValue("notifyUnknownTsFiles", notifyUnknownTsFiles);
			element.SetAttributeValue("autoDeleteSourceFiles", autoDeleteSourceFiles);
			element.SetAttributeValue("desStorageSameAsSrcStorage", desStorageSameAsSrcStorage);
			element.SetAttributeValue("autoFindSource", autoFindSource);
			element.SetAttributeValue("track_succeeded", track_succeeded);
			element.SetAttributeValue("track_missed", track_missed);
			element.SetAttributeValue("track_failed", track_failed);

			var keysElement = new XElement("keys");
			element.Add(keysElement);

			if (_keys != null)
				foreach (var key in _keys)
				{
					var keyElement = new XElement("key");
					keysElement.Add(keyElement);

					// Each LiKey writes itself into its own key element, and the LiKey(XElement)
					// constructor in deserialize reads it back.
					key.serialize(keyElement);
				}
		}

		/// <summary>
		/// Missing attributes keep the current value; URIs, booleans and counters that fail to parse
		/// are skipped the same way.
		/// </summary>
		public void deserialize(XElement element)
		{
			// Assigning fields rather than properties keeps loading from calling update.
			var a = element.Attribute("sourceUri");
			if (a != null)
				try
				{
					_sourceUri = new Uri(a.Value);
				}
				catch
				{
				}

			a = element.Attribute("destinationUri");
			if (a != null)
				try
				{
					_destinationUri = new Uri(a.Value);
				}
				catch
				{
				}

			a = element.Attribute("cultureName");
			if (a != null)
				_cultureName = a.Value;
			
			a = element.Attribute("anonymousClientId");
			if (a != null)
				_anonymousClientId = a.Value;

			a = element.Attribute("sendAnonymousUsage");
			if (a != null)
				try
				{
					_sendAnonymousUsage = bool.Parse(a.Value);
				}
				catch
				{
				}

			a = element.Attribute("autoLaunchContentsExplorer");
			if (a != null)
				try
				{
					_autoLaunchContentsExplorer = bool.Parse(a.Value);
				}
				catch
				{
				}

			
			a = element.Attribute("autoLaunchContentsViewer");
			if (a != null)
				try
				{
					_autoLaunchContentsViewer = bool.Parse(a.Value);
				}
				catch
				{
				}

			a = element.Attribute("notifyUnknownTsFiles");
			if (a != null)
				try
				{
					_notifyUnknownTsFiles = bool.Parse(a.Value);
				}
				catch
				{
				}

			a = element.Attribute("autoDeleteSourceFiles");
			if (a != null)
				try
				{
					_autoDeleteSourceFiles = bool.Parse(a.Value);
				}
				catch
				{
				}

			a = element.Attribute("desStorageSameAsSrcStorage");
			if (a != null)
				try
				{
					_desStorageSameAsSrcStorage = bool.Parse(a.Value);
				}
				catch
				{
				}

			a = element.Attribute("autoFindSource");
			if (a != null)
				try
				{
					_autoFindSource = bool.Parse(a.Value);
				}
				catch
				{
				}

			a = element.Attribute("track_succeeded");
			if (a != null)
				try
				{
					_track_succeeded = int.Parse(a.Value);
				}
				catch
				{
				}
			
			a = element.Attribute("track_failed");
			if (a != null)
				try
				{
					_track_failed = int.Parse(a.Value);
				}
				catch
				{
				}

			a = element.Attribute("track_missed");
			if (a != null)
				try
				{
					_track_missed = int.Parse(a.Value);
				}
				catch
				{
				}
			// Only when track_missed is absent is the missedRunCount attribute read instead; a
			// present but unparsable track_missed gets no fallback.
			if (a == null)
			{
				a = element.Attribute("missedRunCount");
				if (a != null)
					try
					{
						_track_missed = int.Parse(a.Value);
					}
					catch
					{
					}
			}

			// Elements returns a sequence and never null, so this block always runs and _keys is
			// replaced, with an empty array when the file has no keys.
			var keysElement = element.Elements("keys");
			if (keysElement != null)
			{
				// Collects the key children of every keys element found.
				var keyElements = keysElement.Elements("key");
				var list = new List<LiKey>();
				foreach (var keyElement in keyElements)
					try
					{
						// A key that throws while being read is dropped on its own, and the rest
						// are kept.
						list.Add(new LiKey(keyElement));
					}
					catch (Exception)
					{
					}
					
				_keys = list.ToArray();
			}
		}
	}
}
#pragma warning restore 1591
