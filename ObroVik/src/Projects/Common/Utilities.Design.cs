using System;

namespace ObroVik.Projects.Common
{
	internal static partial class Utilities
	{
		/// <summary>Reads a GUID in any of the usual formats; false, and an empty GUID, for anything else.</summary>
		public static bool TryParseGuid(string s, out Guid guid)
		{
			return Guid.TryParse(s, out guid);
		}
	}
}
