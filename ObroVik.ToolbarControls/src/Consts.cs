/*
 * Holds the strings the installer entry point compares its command-line arguments against, plus
 * the messages it shows. Main upper-cases both sides of each comparison, so the case of these
 * values does not affect matching. args[0] is checked against the product codes, args[1] against
 * the operation names, and args[2] against the object-type names. The fields are static but not
 * readonly, so any code in the assembly can reassign them.
 */
namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// Summary description for Consts.
	/// </summary>
	internal class Consts
	{

		#region Consts

		/// <summary>
		/// These short versions are spliced into the not-compatible messages below. Static field
		/// initializers run in textual order, so these fields must stay above those messages.
		/// </summary>
		internal static string ObroVikMSO_2003_MinCompatibleVersionShort = "2.6.1760.0";
		internal static string ObroVikMSO_2005_MinCompatibleVersionShort = "2.6.1760.1";

		internal static string ObroVikOL_2003_VersionFull = "ObroVik.OL.2003, Version=1.1.897.0, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
		internal static string ObroVikOL_2005_VersionFull = "ObroVik.OL.2005, Version=1.1.897.1, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";

		internal static string ObroVikXL_2003_VersionFull = "ObroVik.XL.2003, Version=1.0.888.0, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
		internal static string ObroVikXL_2005_VersionFull = "ObroVik.XL.2005, Version=1.0.888.1, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";

		internal static string commandNewADXOLFormsManager = "Add Outlook Forms Manager";
		internal static string commandNewADXXLFormsManager = "Add Excel Forms Manager";

		/// <summary>
		/// Main compares these to args[1]. If args[1] matches neither, no branch runs and Main
		/// returns 0.
		/// </summary>
		internal static string operationInstall = "Install";
		internal static string operationUnInstall = "UnInstall";
		
		/// <summary>
		/// Main compares these to args[2], and each match runs its own independent if-block. The
		/// values must stay distinct, or one argument would trigger several blocks.
		/// </summary>
		internal static string typeObjectCheckADXMSOVersion = "CheckADXMSOVersion";	
		internal static string typeObjectDeleteFile = "DeleteFile";	
		internal static string typeObjectDeleteDir = "DeleteDir";	
		internal static string typeObjectExtractFile = "ExtractFile";	
		internal static string typeObjectExtractCryptFile = "ExtractCryptFile";	
		internal static string typeObjectUncryptFiles = "UncryptFiles";	
		internal static string typeObjectWizards = "Wizards";		
		internal static string typeObjectADXMSOCommand = "ADXMSOCommand";		
		internal static string typeObjectRegisterPackage = "RegisterPackage";		
		internal static string typeObjectRegisterComponent = "RegisterComponent";		
		internal static string typeObjectRegisterAssembly = "RegisterAssembly";		
		internal static string typeObjectRegister = "Register";		
		internal static string typeObjectUnRegisterComponent = "UnRegisterComponent";		
		internal static string typeObjectUnRegisterAssembly = "UnRegisterAssembly";		
		internal static string typeObjectAssemblyFolder = "AssemblyFolder";
		internal static string typeObjectToolBox = "ToolBox";
		internal static string typeObjectGAC = "GAC";		
		internal static string typeObjectRemoveRegKeys = "RemoveRegistryKeys";

		/// <summary>
		/// Main compares this and the two codes below to args[0]. Any other value skips every
		/// branch.
		/// </summary>
		internal static string productFullName = "Toolbar Controls for Microsoft Office";
		internal static string productOBDELIXOlFormsManager = "ADXOLFM";
		internal static string productOBDELIXXlFormsManager = "ADXXLFM";
		internal static string recourceOBDELIXOlFormsManager = "ObroVik.ToolbarControls.OBDELIXExt";
		internal static string recourceOBDELIXOlEncrypt = "ObroVik.ToolbarControls.OBDELIXExtEncrypt";
		internal static string recourceOBDELIXXlFormsManager = "ObroVik.XL.OBDELIXXlFormsManager";
		internal static string recourceOBDELIXXlEncrypt = "ObroVik.XL.OBDELIXXlEncrypt";
		/// <summary>
		/// Main accepts this value in place of either product code, so a call with it runs the same
		/// operations.
		/// </summary>
		internal static string productANY = "ANY";




		internal static string index_crypt2003 = "crypt2003";
		internal static string index_crypt2005 = "crypt2005";
		internal static string index_2008 = "2008";
		internal static string index_2010 = "2010";
		internal static string index_2012 = "2012";
		internal static string index_2013 = "2013";
		internal static string index_2015 = "2015";
		internal static string index_2017 = "2017";
		internal static string index_2019 = "2019";
		internal static string index_encrypt = "encrypt";

		internal static string cryptext = "crypt";

		internal static string ADXXName = "Toolbar Controls for Microsoft Office";
		/// <summary>
		/// The message is built once, when the type is initialized. Reassigning the version field
		/// later does not change the text.
		/// </summary>
		internal static string msgNotCompatibleVersion_ADXMSO2003 = "Toolbar Controls for Microsoft Office requires ObroVik .NET version " + ObroVikMSO_2003_MinCompatibleVersionShort + " or higher installed.";
		internal static string msgNotCompatibleVersion_ADXMSO2005 = "Toolbar Controls for Microsoft Office requires ObroVik .NET version " + ObroVikMSO_2005_MinCompatibleVersionShort + " or higher installed.";
		/// <summary>
		/// Main sets a flag before throwing this message when GAC registration returns false.
		/// Because of that flag, its catch block shows this text in a plain message box and returns
		/// 1, instead of passing it to the detailed error dialog and returning 0.
		/// </summary>
		internal static string ExceptionWrongRegCode = "The ObroVik installation error!" +
			System.Environment.NewLine + System.Environment.NewLine +
			"Possible reasons:" + System.Environment.NewLine +
			"  * an error while activating the product." + System.Environment.NewLine +
			"  * using a wrong product key (e.g. a key for another product or version)." + System.Environment.NewLine +
			System.Environment.NewLine +
			"Please try to activate the product again or contact the support service at:" + System.Environment.NewLine +
			"support@vendor.example";


		#endregion

	}
}
