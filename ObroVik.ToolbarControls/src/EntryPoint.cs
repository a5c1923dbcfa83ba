using System;

namespace ObroVik.ToolbarControls
{

	/// <summary>
	/// Class EntryPoint
	/// </summary>
	internal class EntryPoint
	{

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static int Main(string[] args)
		{
			bool flagException = false;
			try
			{
				if (args.Length == 0)
					return 0;

				for (int i=0; i<args.Length; i++)
				{
				}

				if (args[0].ToUpper() == Consts.productANY.ToUpper() 
					|| args[0].ToUpper() == Consts.productOBDELIXOlFormsManager.ToUpper()
					|| args[0].ToUpper() == Consts.productOBDELIXXlFormsManager.ToUpper())
				{
					if (args[1].ToUpper() == Consts.operationInstall.ToUpper())
					{

						if (args[2].ToUpper() == Consts.typeObjectRemoveRegKeys.ToUpper())
						{
							ObroVik.ToolbarControls.RegistryUtils.CheckBeforeInstall();
						}

						if (args[2].ToUpper() == Consts.typeObjectGAC.ToUpper())
						{
							string strFileVersion = args[3];
							string strAssemblyPath = args[4];
							string strProductId = args[5];
							if (!ObroVik.ToolbarControls.InstallerUtils.AssemblyRegistration(strProductId, strAssemblyPath))
							{
								flagException = true;
								throw new Exception(Consts.ExceptionWrongRegCode);
							}
						}

						if (args[2].ToUpper() == Consts.typeObjectDeleteFile.ToUpper())
						{
							string strProductId = args[0];
#if (EXPANDER)
							string strPrefix = args[1];
#endif

							string strObjectFile = args[3];
							ObroVik.ToolbarControls.FileInstaller.DeleteFile(strObjectFile);
						}

						if (args[2].ToUpper() == Consts.typeObjectExtractFile.ToUpper())
						{
							string strProductId = args[0];
#if (EXPANDER)
							string strPrefix = args[1];
#endif

							string strResourceName = args[3];
							string strTargetFileName = args[4];
							ObroVik.ToolbarControls.FileInstaller.ExtractFile(strProductId, strResourceName, strTargetFileName);
						}

						if (args[2].ToUpper() == Consts.typeObjectExtractCryptFile.ToUpper())
						{
							string strProductId = args[0];
#if (EXPANDER)
							string strPrefix = args[1];
#endif

							string strResourceName = args[3];
							string strTargetFileName = args[4];
							string strResourceEncryptName = args[5];
							ObroVik.ToolbarControls.FileInstaller.ExtractCryptFile(strProductId, strResourceName, strTargetFileName, strResourceEncryptName);
						}

						if (args[2].ToUpper() == Consts.typeObjectUncryptFiles.ToUpper())
						{
							string strProductId = args[0];
#if (EXPANDER)
							string strPrefix = args[1];
#endif
							string strIDs = args[3];
							string strSourceTempDir = args[4];
							string strTargetTempDir = args[5];
							ObroVik.ToolbarControls.FileInstaller.UncryptFiles(strIDs, strSourceTempDir, strTargetTempDir);
						}

						if (args[2].ToUpper() == Consts.typeObjectAssemblyFolder.ToUpper())
						{
							string strProductId = args[0];
#if (EXPANDER)
							string strPrefix = args[1];
#endif
							string AssemblyPath = args[4];
							string ProductFullName = args[5];
							ObroVik.ToolbarControls.InstallerUtils.RegistryAssemblyFolder(AssemblyPath, ProductFullName);
						}

						if (args[2].ToUpper() == Consts.typeObjectToolBox.ToUpper())
						{
							string strProductId = args[0];
#if (EXPANDER)
							string strPrefix = args[1];
#endif
							string strToolBoxName = args[3];
							string strClassName = args[4];
							string strFilePath = args[5];
							ObroVik.ToolbarControls.InstallerUtils.InstallToolBox(strToolBoxName, strClassName, strFilePath);
						}
					}

					if (args[1].ToUpper() == Consts.operationUnInstall.ToUpper())
					{
						if (args[2].ToUpper() == Consts.typeObjectRemoveRegKeys.ToUpper())
						{
							ObroVik.ToolbarControls.RegistryUtils.CheckBeforeUninstall();
						}

						if (args[2].ToUpper() == Consts.typeObjectGAC.ToUpper())
						{
							string strProductFullName = args[3];
							string strAssemblyPath = args[4];

							if (!System.IO.File.Exists(strAssemblyPath))
							{
								string strAssemblyFileName = System.IO.Path.GetFileName(strAssemblyPath);
								strAssemblyPath = System.IO.Path.Combine(GetTargetDir(), strAssemblyFileName);
							}
							ObroVik.ToolbarControls.InstallerUtils.AssemblyUninstall(strAssemblyPath);
						}
						if (args[2].ToUpper() == Consts.typeObjectDeleteFile.ToUpper())
						{
#if (EXPANDER)
							string strPrefix = args[1];
#endif

							string strObjectFile = args[3];
							if (!System.IO.File.Exists(strObjectFile))
							{
								string strFileName = System.IO.Path.GetFileName(strObjectFile);
								strObjectFile = System.IO.Path.Combine(GetTargetDir(), strFileName);
							}

							ObroVik.ToolbarControls.FileInstaller.DeleteFile(strObjectFile);
						}
						if (args[2].ToUpper() == Consts.typeObjectDeleteDir.ToUpper())
						{
#if (EXPANDER)
							string strPrefix = args[1];
#endif
							string strObjectDir = args[3];
							ObroVik.ToolbarControls.FileInstaller.DeleteDirWithFiles(strObjectDir);
						}
						if (args[2].ToUpper() == Consts.typeObjectAssemblyFolder.ToUpper())
						{
							string strProductId = args[0];
#if (EXPANDER)
							string strPrefix = args[1];
#endif
							string AssemblyPath = args[4];
							string ProductFullName = args[5];
							if (!System.IO.Directory.Exists(ProductFullName))
							{
								ProductFullName = GetTargetDir();
							}
							ObroVik.ToolbarControls.InstallerUtils.UnRegistryAssemblyFolder(AssemblyPath, ProductFullName);
						}

						if (args[2].ToUpper() == Consts.typeObjectToolBox.ToUpper())
						{
							string strProductId = args[0];
#if (EXPANDER)
							string strPrefix = args[1];
#endif
							string strToolBoxName = args[3];
							string strClassName = args[4];
							string strFilePath = args[5];
							if (!System.IO.File.Exists(strFilePath))
							{
								string strFileName = System.IO.Path.GetFileName(strFilePath);
								strFilePath = System.IO.Path.Combine(GetTargetDir(), strFileName);
							}
							ObroVik.ToolbarControls.InstallerUtils.UnInstallToolBox(strToolBoxName, strClassName, strFilePath);
						}
					}
				}				
			}
			catch(System.Exception ex)
			{
				if (flagException)
				{
					System.Windows.Forms.MessageBox.Show(ex.Message, "ObroVik", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
					return 1;
				}
				ObroVik.ToolbarControls.OBDELIXExceptionManager.DoError(ex, null, "Toolbar Controls Installer");
				return 0;
			}
			return 0;
		}

		#region utilities

		public static string GetTargetDir()
		{
			string strExeFilePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			strExeFilePath = strExeFilePath.TrimStart('"').TrimEnd('"').TrimEnd('\\')+"\\";
			return strExeFilePath;
		}			//public static string GetTargetDir()

		#endregion

	}			//Class EntryPoint
}
