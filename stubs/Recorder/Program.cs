// Stand-in for the outside programs that the product starts (help viewers and the like): it does
// none of their work, only records how it was started. Copied under the name of the program it
// replaces, it appends its arguments, one line a call, to "<its own file name>.log" beside itself.
using System;
using System.IO;
using System.Reflection;

namespace Stubs
{
	static class Recorder
	{
		static int Main(string[] args)
		{
			string self = Assembly.GetEntryAssembly().Location;
			File.AppendAllText(self + ".log", String.Join("|", args) + Environment.NewLine);
			return 0;
		}
	}
}
