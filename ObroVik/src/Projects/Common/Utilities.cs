using System;
using System.Globalization;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Helpers shared by every part of the product. The class is partial: each group of members
	/// (registry, files, frameworks, FTP...) stands in a file Utilities.&lt;Group&gt;.cs beside this one.
	/// </summary>
	internal static partial class Utilities
	{
		private static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;

		/// <summary>
		/// Compares case-insensitively using the invariant culture, so the result doesn't depend on
		/// the machine's locale.
		/// </summary>
		public static bool CompareOBDELIXStrings(string str1, string str2)
		{
			return string.Compare(str1, str2, true, OBDELIXCultureInfo) == 0;
		}
	}
}
