/*
 * Extends ILiCoreProvider with the platform services the app needs: system and device information,
 * local and URI-addressed storage, script execution, package install, source and destination
 * pickers, removable storage, shell opening, email and feature flags. Most actions sit beside an
 * is_…Supported flag for the same feature. LiSettings reads localStorage, is_mobile,
 * legacyAnonymousClientId and defaultDestinationUri from it.
 */
#pragma warning disable 1591
using System;
using Meltalor.Core;
using Meltalor.Extractor;

namespace Meltalor.Extractor.App
{
	public interface ILiAppProvider : ILiCoreProvider
	{
		string systemUserAgent { get; }
		string systemDeviceType { get; }
		string systemScreenResolution { get; }

		string[] packageExtensions { get; }

		Uri defaultDestinationUri { get; }

		LiStorage localStorage { get; }

		/// <summary>
		/// With createIfNotExists left at its default of false, the call only opens storage that
		/// already exists.
		/// </summary>
		LiStorage openStorageByUri(Uri uri, bool createIfNotExists = false);

		void runJavaScript(string script);
        
        
        bool is_installPackageSupported { get; }
		/// <summary>
		/// LiSettings adopts this id when it is non-empty and no id was stored, before it generates
		/// a new one.
		/// </summary>
		string legacyAnonymousClientId { get; }
		void installPackage(LiStorageItem packageStorageItem);


		bool is_selectSourceSupported { get; }
		void selectSource();

		bool is_selectDestinationSupported { get; }
		void selectDestination();


		bool is_removableStorageUrisSupported { get; }
		 Uri[] removableStorageUris { get; }

		bool is_openStorageUriByShellSupported { get; }
		void openStorageUriByShell(Uri storageUri);

		string getDisplayTextForUri(Uri uri);


		void systemGoBack();
        


		bool is_sendEmailSupported { get; }
		void sendEmail(string[] emails, string subject, string body, LiStorageItem attachmentStorageItem);

		bool is_UsbDriveSupported{ get;}
        bool is_beta{ get;}
        bool is_launchContentsViewerEnabled{ get;}
        bool is_launchContentsViewerSupported{ get;}
        void launchContentsViewer();
        bool is_mobile { get;}
	}
}

#pragma warning restore 1591
