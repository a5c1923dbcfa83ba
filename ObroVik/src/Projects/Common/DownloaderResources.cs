using System;

// The resource ids of the downloader that the publish path patches; the resource classes that
// patch it are the stand-in stubs/ResourceLib.

namespace ObroVik.Projects.Common
{
	/// <summary>The resource ids of the downloader (string table, icons, embedded setup, manifest).</summary>
	internal enum InstallerResourceIDs : ushort
	{
		IDR_MANIFEST_ID = 1,
		IDI_APP_ICON = 101,
		IDI_SMALL_ICON = 102,
		IDR_SETUP_COMPLETE = 103,
		IDS_TITLE = 201,
		IDS_PROGRESS_LABEL,
		IDS_INSTALLATION_URL,
		IDS_PROJECT_NAME,
		IDS_PRODUCT,
		IDS_PRODUCT_CODE,
		IDS_PRIVILEGES,
		IDS_LANGUAGE,
		IDS_VERSION,
		IDS_COMPONENT_ID,
		IDS_SUPPORTED_APPS,
		IDS_VISIBLE,
		IDS_CANCEL_TEXT
	}
}
