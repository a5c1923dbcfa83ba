/*
 * Tests a registry wrapper against the real current-user hive in three ways: wrapper objects
 * opened by path, static helpers that take a root, a parent path and a name, and a key object with
 * subkey and value methods. Each test instance gets its own unique key name, and Dispose deletes
 * that whole tree afterward, so tests do not see each other's data. Some values are written
 * directly through Microsoft.Win32, to check that the wrapper reads back what the platform wrote.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The registry wrapper creates, reads and deletes keys and values. Each test works under its
	/// own key at the top of HKCU (Mono keeps it in files under the user's home) and deletes it.
	/// </summary>
	public class RegistryTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens, so the name is a single path
		/// segment.
		/// </summary>
		readonly string key = "ObroVik.Tests." + Guid.NewGuid().ToString("N");

		public void Dispose()
		{
			// Passing false means no exception if the key is already gone, as after the second
			// test deletes it itself.
			Registry.CurrentUser.DeleteSubKeyTree(key, false);
		}

		[Fact]
		public void UserSettingWrittenThroughWrapperReadsBack()
		{
			string settings = key + @"\User Settings\ObroVik for Internet Explorer and .NET";
			using (OBDELIXRegistry registry = OBDELIXRegistry.CurrentUser.CreateKey(settings))
				registry.CurrentKey.SetValue("LastLanguage", 2);

			using (OBDELIXRegistry registry = OBDELIXRegistry.CurrentUser.OpenKey(settings, true))
			{
				Assert.Equal(2, registry.CurrentKey.GetValue("LastLanguage"));
				registry.CurrentKey.DeleteValue("LastLanguage");
				Assert.Null(registry.CurrentKey.GetValue("LastLanguage"));
			}
			// Opening a missing key for reading gives a wrapper whose CurrentKey is null instead
			// of throwing.
			using (OBDELIXRegistry registry = OBDELIXRegistry.CurrentUser.OpenKey(key + @"\Missing", false))
				Assert.Null(registry.CurrentKey);
		}

		[Fact]
		public void StaticHelpersRoundTripEachValueTypeAndDeleteTree()
		{
			var root = OBDELIXRegistryRootKeys.rrkCurrentUser;
			string path = key + @"\Sub";
			// Creating Sub fails while its parent does not exist yet; the empty parent path in the
			// next call puts the test key directly under the root.
			Assert.False(OBDELIXRegistry.CreateKey64(root, key, "Sub", true));
			Assert.True(OBDELIXRegistry.CreateKey64(root, "", key, true));
			Assert.True(OBDELIXRegistry.CreateKey64(root, key, "Sub", true));

			object[] written = { "text", 7, uint.MaxValue, 1L << 40, new byte[] { 1, 2, 3 } };
			// The test expects uint.MaxValue to come back as -1, a signed 32-bit value with all
			// bits set.
			object[] expected = { "text", 7, -1, 1L << 40, new byte[] { 1, 2, 3 } };
			for (int i = 0; i < written.Length; i++)
			{
				object read = null;
				Assert.True(OBDELIXRegistry.SetValue64(root, path, "Value" + i, written[i], true));
				Assert.True(OBDELIXRegistry.GetValue64(root, path, "Value" + i, ref read));
				Assert.Equal(expected[i], read);
			}
			object list = null;
			using (RegistryKey sub = Registry.CurrentUser.OpenSubKey(path, true))
				sub.SetValue("List", new[] { "first", "second" });
			Assert.True(OBDELIXRegistry.GetValue64(root, path, "List", ref list));
			Assert.Equal(new[] { "first", "second" }, list);

			// A failed read, whether of a missing value or of a missing key, leaves the ref
			// argument unchanged.
			object missing = "unchanged";
			Assert.False(OBDELIXRegistry.GetValue64(root, path, "None", ref missing));
			Assert.False(OBDELIXRegistry.GetValue64(root, key + @"\None", "Value0", ref missing));
			Assert.Equal("unchanged", missing);
			Assert.True(OBDELIXRegistry.DeleteValue64(root, path, "Value0"));
			Assert.False(OBDELIXRegistry.GetValue64(root, path, "Value0", ref missing));

			Assert.True(OBDELIXRegistry.DeleteKey64(root, key, true));
			Assert.Null(Registry.CurrentUser.OpenSubKey(key));
		}

		[Fact]
		public void RegistryKeyDeletesSubKeyWithChildrenOnlyWhenRecursive()
		{
			using (OBDELIXRegistryKey user = OBDELIXRegistry.CurrentUser64)
			using (OBDELIXRegistryKey test = user.CreateSubKey(key))
			using (OBDELIXRegistryKey child = test.CreateSubKey(@"Child\Grandchild"))
			{
				object read = null;
				// Name is the path relative to the hive, which is why it can be passed straight to
				// OpenSubKey below.
				Assert.Equal(key + @"\Child\Grandchild", child.Name);
				Assert.True(child.SetValue("Name", "value"));
				Assert.True(child.GetValue("Name", ref read));
				Assert.Equal("value", read);
				Assert.Equal(new[] { "Name" }, child.GetValueNames());
				using (RegistryKey written = Registry.CurrentUser.OpenSubKey(child.Name, true))
					written.SetValue("List", new[] { "first", "second" });
				Assert.True(child.GetValue("List", ref read));
				Assert.Equal(new[] { "first", "second" }, read);
			}

			using (OBDELIXRegistryKey user = OBDELIXRegistry.CurrentUser64)
			using (OBDELIXRegistryKey test = user.OpenSubKey(key, true))
			{
				Assert.True(test.HasSubKeys);
				// Lowercasing makes the check hold whatever letter case the enumeration returns.
				Assert.Equal(new[] { "child" }, test.GetSubKeyNames().Select(n => n.ToLowerInvariant()));
				// A non-recursive delete fails because Child still holds Grandchild; the recursive
				// one removes both.
				Assert.False(test.DeleteSubKey("Child", false));
				Assert.True(test.DeleteSubKey("Child", true));
				Assert.False(test.HasSubKeys);
				Assert.Null(test.OpenSubKey("Child", false));
			}
		}
	}
}
