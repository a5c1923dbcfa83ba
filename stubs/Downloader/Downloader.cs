// Stand-in for the product's downloader (its own native program, whose source is not here): the
// PE file that the publish dialog extracts as "bootstrapperexe_unmanaged" and patches. It carries
// the resources the dialog reads and sets, with the ids of InstallerResourceIDs:
// the version information, the manifest with requestedExecutionLevel and, as
// BIN 103, the setup-complete program (the recording stand-in); the dialog adds the string
// table. Run, it only says what it is.
using System;

static class Downloader
{
	static int Main()
	{
		Console.WriteLine("ObroVik downloader stand-in: its product data are in its string table.");
		return 0;
	}
}
