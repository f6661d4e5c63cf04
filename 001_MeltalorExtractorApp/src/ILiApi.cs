/*
 * Declares the contract between the app core and its user interface. LiAlertType names the kinds
 * of alert, ILiAgentHandler is what the interface side implements to receive log lines, alerts,
 * property-change names and back navigation, and ILiApi is the surface the interface reads and
 * drives. LiAppLogWriter forwards every core log call to the current handler's writeLog. ILiApi
 * exposes state as properties and inherits INotifyPropertyChanged so views can observe them, while
 * actions such as start, cancel and the select calls are parameterless methods.
 */
#pragma warning disable 1591
using System;
using System.ComponentModel;

namespace Meltalor.Extractor.App
{
	public enum LiAlertType
	{
		question,
		info,
		warning,
		error
	}

	public interface ILiAgentHandler
	{
		void writeLog(Meltalor.Core.LiLogType logType, bool newLine, string value);
		void clearLog();
		/// <summary>
		/// Two optional buttons are described by id and text pairs; processAlertButton later takes
		/// a messageId and buttonId pair of the same shape.
		/// </summary>
		void showAlert(LiAlertType type, string messageId, string messageText, string buttonId1, string buttonText1, string buttonId2, string buttonText2, bool isRTL, int timeout);
		void clearAlerts();
		void on_propertyChanged(string propertyName);
		void goBack();
	}

	public interface ILiApi : INotifyPropertyChanged
	{
		string title { get; }
		string version { get; }
		int progressValue { get; }
		string statusMessage { get; }
		string trackStatus { get; }
		string availableCultureNames { get; }
		string cultureName { get; set; }

		string getCultureNativeName(string cultureName);
		bool getCultureRTL(string cultureName);


		bool is_rtl { get; }

		void launchContentsExplorer();
		bool autoLaunchContentsExplorer { get; set; }
		void launchContentsViewer();
		bool autoLaunchContentsViewer { get; set; }

		string sourceName { get; }
		void selectSource();
		void selectSourceAuto();
		bool autoFindSource { get; set; }

		string destinationName { get; }
		/// <summary>
		/// Both sizes are 64-bit, so storage larger than 2 GB fits without overflow.
		/// </summary>
		Int64 destinationFreeSpace { get; }
		Int64 destinationSize{ get; }
		bool desStorageSameAsSrcStorage { get; set; }
		void selectDestination();
		void selectDestinationInSource();
		void selectDestinationInDevice();
		void autoFindDestination();

		bool is_busy { get; }
		bool is_started { get; }
		void start();
		void cancel();

		string getString(string stringId);
		void processAlertButton(string messageId, string buttonId);
		void cantGoBack();

		string statSummary { get; }
		void fireAgentLoaded(string userAgent);

		bool notifyUnknownTsFiles { get; set; }
		bool autoDeleteSourceFiles { get; set; }
		bool sendAnonymousUsage { get; set; }
		void reportLog();

		/// <summary>
		/// Keys travel as a single string here, while LiSettings stores them as an LiKey array.
		/// </summary>
		string keys { get; set; }

		void deleteExtractedFiles();

		bool is_hosted { get; }
		bool is_beta { get; }
		bool is_debug { get; }

		bool is_enabled(string name);
		bool is_supported(string name);

		int track_missed { get; }
	}
}

#pragma warning restore 1591
