using ObroVik.Projects.Common;

namespace ObroVik.Design
{
	/// <summary>String helpers of the designers; they compare as Utilities does, ignoring case in the invariant culture.</summary>
	internal static class Globals
	{
		public static bool CompareOBDELIXStrings(string str1, string str2)
		{
			return Utilities.CompareOBDELIXStrings(str1, str2);
		}
	}
}
