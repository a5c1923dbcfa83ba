using System.IO;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>The help launcher, ralnotro.exe, starts the help viewer that HKLM names.</summary>
	public class HelpLauncherTests
	{
		/// <summary>
		/// The help query that version 14 hands to the viewer after /helpQuery.
		/// </summary>
		const string Query = "ms-xhelp:///?method=toc&id=3ec460af-48a3-4b54-a993-73a6d3218830&product=vs&productversion=100&locale=en-us";

		[Fact]
		public void Version14StartsHelpViewerWithCatalog()
		{
			string registry = TestEnv.NewTempDir(), viewerDir = TestEnv.NewTempDir();
			TestEnv.SetRegistryValue(registry, @"LocalMachine\SOFTWARE\Microsoft\Help\v2.2", "AppRoot", viewerDir);
			string log = TestEnv.InstallRecorder(viewerDir, "HlpViewer.exe");

			Assert.Equal(0, TestEnv.RunProgram("ralnotro.exe", registry, "14"));

			Assert.True(TestEnv.WaitForFile(log, 30000));
			// The recorder logs the viewer's arguments joined by "|".
			Assert.Equal("/catalogName|VisualStudio14|/helpQuery|" + Query, File.ReadAllText(log).Trim());
		}

		[Fact]
		public void Version2005StartsDocumentExplorer()
		{
			string registry = TestEnv.NewTempDir(), viewerDir = TestEnv.NewTempDir();
			TestEnv.SetRegistryValue(registry, @"LocalMachine\SOFTWARE\Microsoft\MSDN\8.0", "InstallDir", viewerDir);
			string log = TestEnv.InstallRecorder(viewerDir, "dexplore.exe");

			Assert.Equal(0, TestEnv.RunProgram("ralnotro.exe", registry, "2005"));

			Assert.True(TestEnv.WaitForFile(log, 30000));
			Assert.Equal("/HelpCol|ms-help://obrovik.ie", File.ReadAllText(log).Trim());
		}

		[Fact]
		public void UnknownVersionOrMissingKeyStartsNothing()
		{
			string registry = TestEnv.NewTempDir(), viewerDir = TestEnv.NewTempDir();
			TestEnv.SetRegistryValue(registry, @"LocalMachine\SOFTWARE\Microsoft\Help\v2.2", "AppRoot", viewerDir);
			string log = TestEnv.InstallRecorder(viewerDir, "HlpViewer.exe");

			// Neither version reaches the viewer registered under v2.2, yet both runs still exit
			// 0.
			Assert.Equal(0, TestEnv.RunProgram("ralnotro.exe", registry, "2017"));
			Assert.Equal(0, TestEnv.RunProgram("ralnotro.exe", registry, "12"));

			// Nothing is expected to start, so a short wait is enough.
			Assert.False(TestEnv.WaitForFile(log, 3000));
		}
	}
}
