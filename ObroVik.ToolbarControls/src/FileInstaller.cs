using System;
using System.IO;
using System.Reflection;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// The installer's file operations: deleting what the product leaves behind and writing out the
	/// files embedded in this helper (Consts.recource* and the names the installer passes).
	/// </summary>
	internal class FileInstaller
	{
		/// <summary>
		/// Deletes the file, read-only or not; a file that is not there is no error.
		/// </summary>
		internal static void DeleteFile(string strFile)
		{
			if (File.Exists(strFile))
			{
				File.SetAttributes(strFile, FileAttributes.Normal);
				File.Delete(strFile);
			}
		}

		/// <summary>
		/// Deletes the folder with everything in it; a folder that is not there is no error.
		/// </summary>
		internal static void DeleteDirWithFiles(string strDir)
		{
			if (!Directory.Exists(strDir))
				return;

			foreach (string strFile in Directory.GetFiles(strDir, "*", SearchOption.AllDirectories))
				File.SetAttributes(strFile, FileAttributes.Normal);
			Directory.Delete(strDir, true);
		}

		/// <summary>
		/// Writes the embedded resource to the target file, replacing it.
		/// </summary>
		internal static void ExtractFile(string strProductId, string strResourceName, string strTargetFile)
		{
			WriteResource(strResourceName, strTargetFile);
		}

		/// <summary>
		/// Writes the resource to the target file and its encrypted companion beside it, with the
		/// extension Consts.cryptext appended, byte for byte as it is embedded.
		/// </summary>
		internal static void ExtractCryptFile(string strProductId, string strResourceName, string strTargetFile, string strResourceEncryptName)
		{
			WriteResource(strResourceName, strTargetFile);
			WriteResource(strResourceEncryptName, strTargetFile + "." + Consts.cryptext);
		}

		/// <summary>
		/// Moves the files named in the ';'-separated list from the source temporary folder to the
		/// target one, as they are.
		/// </summary>
		internal static void UncryptFiles(string strIDs, string strSourceTempDir, string strTargetTempDir)
		{
			Directory.CreateDirectory(strTargetTempDir);
			foreach (string strID in strIDs.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string strTarget = Path.Combine(strTargetTempDir, strID.Trim());
				DeleteFile(strTarget);
				File.Move(Path.Combine(strSourceTempDir, strID.Trim()), strTarget);
			}
		}

		private static void WriteResource(string strResourceName, string strTargetFile)
		{
			using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName))
			{
				if (resource == null)
					throw new FileNotFoundException("The resource '" + strResourceName + "' is not in " + Assembly.GetExecutingAssembly().GetName().Name + ".", strResourceName);

				string strDir = Path.GetDirectoryName(Path.GetFullPath(strTargetFile));
				Directory.CreateDirectory(strDir);
				DeleteFile(strTargetFile);
				using (FileStream target = File.Create(strTargetFile))
					resource.CopyTo(target);
			}
		}
	}
}
