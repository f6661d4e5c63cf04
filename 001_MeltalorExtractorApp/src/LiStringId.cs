/*
 * Names the localized strings the app uses, grouped by use: culture code, titles, form buttons,
 * messages, status texts, log-email fields and setting labels. Members take implicit ordinals from
 * 0 in declaration order, so inserting one renumbers every member after it.
 */
#pragma warning disable 1591
namespace Meltalor.Extractor.App
{
	public enum LiStringId
	{
		cultureCode,

		error,

		appTitle,
		appTitle2,
		form_install_button,
		form_cancel_button,
		form_close_button,
		form_version_label,
		form_deleteExtractedFiles_button,
		
		msg_couldntFindAppTs,
		msg_couldntFindAnyTS,
		msg_extractHasError,
		msg_extractIncompleted,
		msg_foundNewVersion,
		msg_foundSomeTsFiles,
		msg_noSrcStorage,
		msg_noDesStorage,
		msg_noRemovableStorage,
		msg_setTsFormat,
		msg_foundNewVersionInstallNotSupported,
		msg_exractCompleted,
		msg_cantFindLogFile,
		msg_canFindViewer,
		msg_someFilesCorrupted,
		msg_deleteExtractedFiles,
		msg_deleteExtractedFilesDone,
		msg_cantDeleteNonMeltalorDesFolder,
		msg_deleteIncompleted,
		msg_desStorageIsReadonly,
		msg_userHasCanceledOperation,
		

		warning,


		status_working,
		status_ready,
		status_deleting,

		email_log_address,
		email_log_body,
		email_log_subject,


		/// <summary>
		/// These members come after the earlier groups, so the ordinals of the members above them
		/// stay the same.
		/// </summary>
		msg_notEnoughSpace,
		msg_usbDriveNotSupported,


		desUriSameAsSource, 
		autoFindSource
	}
}
#pragma warning restore 1591
