using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObroVik.MSI
{
	/// <summary>Return codes of the Windows Installer functions (Win32 error codes).</summary>
	public enum MsiError : uint
	{
		NoError = 0,
		InvalidHandle = 6,
		OpenFailed = 110,
		/// <summary>
		/// Returned when the caller's buffer is too small. The length argument then holds the size
		/// needed, so the call is repeated with a larger buffer.
		/// </summary>
		MoreData = 234,
		NoMoreItems = 259,
		UnknownProduct = 1605,
		UnknownProperty = 1608,
		BadQuerySyntax = 1615,
		FunctionFailed = 1627
	}

	/// <summary>How MsiOpenDatabase opens a database (the predefined MSIDBOPEN_* values).</summary>
	public enum MsiDbPersistMode
	{
		ReadOnly = 0,
		Transact = 1,
		Direct = 2,
		Create = 3
	}

	/// <summary>The variant type of a summary information property.</summary>
	public enum VariantType : uint
	{
		Empty = 0,
		I2 = 2,
		I4 = 3,
		LPStr = 30,
		FileTime = 64
	}

	/// <summary>Summary information property ids.</summary>
	public enum SummaryProperty : uint
	{
		PIDSI_CODEPAGE = 1,
		PIDSI_TITLE = 2,
		PIDSI_SUBJECT = 3,
		PIDSI_AUTHOR = 4,
		PIDSI_KEYWORDS = 5,
		PIDSI_COMMENTS = 6,
		PIDSI_TEMPLATE = 7,
		PIDSI_REVNUMBER = 9
	}

	/// <summary>The msi.dll functions that read an installer database and the installed products.</summary>
	public static class MsiInterop
	{
		const string MsiDll = "msi.dll";

		[DllImport(MsiDll, EntryPoint = "MsiOpenDatabaseW", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern MsiError MsiOpenDatabase(string databasePath, MsiDbPersistMode persist, out IntPtr database);

		/// <summary>
		/// With a zero database handle the file at databasePath is opened. An updateCount of 0
		/// opens the summary information read-only.
		/// </summary>
		[DllImport(MsiDll, EntryPoint = "MsiGetSummaryInformationW", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern MsiError MsiGetSummaryInformation(IntPtr database, string databasePath, uint updateCount, out IntPtr summaryInfo);

		/// <summary>
		/// stringValueLength is a count of characters. On input it gives the buffer size, and on
		/// return it holds the length of the value.
		/// </summary>
		[DllImport(MsiDll, EntryPoint = "MsiSummaryInfoGetPropertyW", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern MsiError MsiSummaryInfoGetProperty(IntPtr summaryInfo, uint property, out VariantType dataType, out int integerValue, out System.Runtime.InteropServices.ComTypes.FILETIME fileTimeValue, StringBuilder stringValue, ref int stringValueLength);

		[DllImport(MsiDll, EntryPoint = "MsiDatabaseOpenViewW", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern MsiError MsiDatabaseOpenView(IntPtr database, string query, out IntPtr view);

		/// <summary>
		/// Pass IntPtr.Zero as record when the query has no parameters.
		/// </summary>
		[DllImport(MsiDll, ExactSpelling = true)]
		public static extern MsiError MsiViewExecute(IntPtr view, IntPtr record);

		/// <summary>
		/// Returns NoMoreItems after the last row. Each fetched record is a handle of its own and
		/// must be closed.
		/// </summary>
		[DllImport(MsiDll, ExactSpelling = true)]
		public static extern MsiError MsiViewFetch(IntPtr view, ref IntPtr record);

		[DllImport(MsiDll, EntryPoint = "MsiRecordGetStringW", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern MsiError MsiRecordGetString(IntPtr record, uint field, StringBuilder value, ref uint valueLength);

		/// <summary>
		/// A null field yields MSI_NULL_INTEGER rather than an error code.
		/// </summary>
		[DllImport(MsiDll, ExactSpelling = true)]
		public static extern int MsiRecordGetInteger(IntPtr record, uint field);

		[DllImport(MsiDll, ExactSpelling = true)]
		public static extern MsiError MsiViewClose(IntPtr view);

		/// <summary>
		/// Every handle from the open, view, summary and fetch calls must be released here.
		/// </summary>
		[DllImport(MsiDll, ExactSpelling = true)]
		public static extern MsiError MsiCloseHandle(IntPtr handle);

		[DllImport(MsiDll, EntryPoint = "MsiGetProductInfoW", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern MsiError MsiGetProductInfo(string product, string property, StringBuilder value, ref uint valueLength);
	}
}
