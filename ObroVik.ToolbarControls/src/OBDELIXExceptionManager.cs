using System;
using System.Net;
using System.Windows.Forms;
using System.Diagnostics;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// The ExceptionManager does two basic things:
	/// 
	/// 1) It displays exceptions in a show dialog with enhanced capabilities.
	/// 2) It provides a collection of helper methods to help understand 
	/// the exceptions or to display detailed information about the exceptions.
	/// 
	/// </summary>
	/// 
	/// <example>
	/// This sample shows how to call the method DoError.
	/// <code>
	/// try
	/// {
	/// // some code that might cause an exception
	/// }
	/// catch(System.Exception e)
	/// {
	/// // catch the exception and pass it to the ExceptionManager
	/// OBDELIXExceptionManager.DoError(e, this, "Obtaining initial values");
	/// }
	/// </code>
	/// </example>
	internal class OBDELIXExceptionManager
	{


		//The default for non-application exceptions is to show the details to the user.
		private const string _strDefaultMore = "No further information is available. " +
			"If the problem persists, contact support of ObroVik Ltd. via the following email: net@vendor.example";

		private static string _strExceptionType;
		/// <summary>
		/// Filled on the first call to ParentAssembly and never reset, so every later report names
		/// the same assembly.
		/// </summary>
		private static System.Reflection.Assembly _objParentAssembly = null;

		public enum UserErrorDefaultButton
		{
			Default = 0,
			Button1 = 1,
			Button2 = 2,
			Button3 = 3,
		}


		/// <summary>
		/// This method can be called within catch blocks to bubble up the exception (via a Windows message box).
		/// </summary>
		/// <param name="e">The exception that is to be logged and/or displayed to the user.</param>
		/// <param name="sender">The class instance that the exception originated from.</param>
		/// <param name="whereHappened">The context of the exception; one or two lines covering what the developer was doing when the app hit the exception. Close to the event logger's usage of it.</param>
		internal static void DoError(System.Exception e,
			object sender,
			string whereHappened)			
		{
			// Main passes a null sender, so it takes the else branch and the title is just "Error:
			// ". Button3 is made the default, and with OKCancel btn3 is the Cancel button, so
			// pressing Enter rethrows. A dialog that fails to show returns Abort, which is not
			// Cancel, so nothing is rethrown then.
			string strErrorMessage = "Error occured in " + whereHappened + " . See 'Details' section to get more detailed information about the error.";
			// Note that the strErrorMessage is not linked to the exception itself. This allows the development team to code
			// their interface with an application-specific message.

			// In any event, the error is written to the trace output.
			System.Diagnostics.Trace.WriteLine(e.Message, strErrorMessage);

			// Show the user the error.
			if (sender != null)
			{
				if (ShowDialog(string.Format("{0} error: ", sender.GetType().FullName), strErrorMessage, e, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Error, UserErrorDefaultButton.Button3) == System.Windows.Forms.DialogResult.Cancel)
				{
					throw e;
				}
			}
			else
			{
				if (ShowDialog("Error: ", strErrorMessage, e, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Error, UserErrorDefaultButton.Button3) == System.Windows.Forms.DialogResult.Cancel)
				{
					throw e;
				}
			}

		} //end DoError

		/// <summary>
		/// Same as DoError, except a null sender still gets a titled dialog, named "Unknown
		/// Object".
		/// </summary>
		internal static void DoError1(System.Exception e,
			object sender,
			string whereHappened)			
		{
			string strErrorMessage = "Error occured in " + whereHappened + " . See 'Details' section to get more detailed information about the error.";
			// Note that the strErrorMessage is not linked to the exception itself. This allows the development team to code
			// their interface with an application-specific message.

			// In any event, the error is written to the trace output.
			System.Diagnostics.Trace.WriteLine(e.Message, strErrorMessage);

			string strObjectName = "";
			// Show the user the error.
			if (sender != null)
			{
				strObjectName = sender.GetType().FullName;
			}
			else
			{
				strObjectName = "Unknown Object";
			}
		
			if (ShowDialog(string.Format("{0} error: ", strObjectName), strErrorMessage, e, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Error, UserErrorDefaultButton.Button3) == System.Windows.Forms.DialogResult.Cancel)
			{
				throw e;
			}

		} //end DoError

		//====================================================================================================
		// Now come the helper methods used in the execution of the main verbs.

		#region Utility Functions

		/// <summary>
		/// Finds the current IP address associated with this client.
		/// </summary>
		/// <returns>The current IP address</returns>
		private static string GetCurrentIP()
		{
			try
			{
				// Takes the first resolved address, which may be IPv6. An empty list or a failed
				// lookup throws, and the catch turns that into the loopback text.
				string strValue = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
				return (strValue);
			}
			catch
			{
				return (@"127.0.0.1");
			}
		} // end function GetCurrentIP

		/// <summary>
		/// Returns the current Window Identity
		/// If we're impersonating it will be the impersonate identity
		/// Otherwise it will be the current thread identity
		/// </summary>
		/// <returns></returns>
		private static string CurrentWindowsIdentity()
		{

			// Any failure yields an empty string, and UserIdentity treats that as the signal to
			// try the environment names.
			try
			{
				return (System.Security.Principal.WindowsIdentity.GetCurrent().Name);
			}
			catch
			{

				// we're probably on Win98, which doesnt support Windows Identity
				return (String.Empty);


			}


		}

		/// <summary>
		/// Returns the current Environment Identity (Domain\UserName)
		/// If the application has not been configured to impersonate, then this value 
		/// will match the running Thread Principal Identity
		/// </summary>
		/// <returns></returns>
		private static string CurrentEnvironmentIdentity()
		{

			try
			{
				return (Environment.UserDomainName + "\\" + Environment.UserName);
			}
			catch
			{
				// we're probably not on Win2K
				return (String.Empty);
			}
		}

		/// <summary>
		/// Returns the string formatted name of the calling User. 
		/// If impersonating the impersonate identity will be returned.
		/// We try various WindowsIdentities because the CrashReport
		/// could be running on any OS with .NET Installed.
		/// </summary>
		/// <returns></returns>
		private static string UserIdentity()
		{

			// Only an exact empty string triggers the fallback. If both sources fail, the report
			// shows an empty user.
			string thisUser = CurrentWindowsIdentity();
			if (thisUser == String.Empty)
			{
				thisUser = CurrentEnvironmentIdentity();
			}

			return (thisUser);


		}


		/// <summary>
		/// Returns an Assembly instance that represents the application that contains this class.
		/// </summary>
		/// <returns></returns>
		private static System.Reflection.Assembly ParentAssembly()
		{
			// GetEntryAssembly is null when no managed entry point started the process.
			// GetCallingAssembly is then asked from this private method, so it gives the assembly
			// that contains this class.
			if (_objParentAssembly == (System.Reflection.Assembly)null)
			{

				// Find entry assembly for Winform Apps
				if (System.Reflection.Assembly.GetEntryAssembly() == (System.Reflection.Assembly)null)
				{
					// Get calling assembly for ASP.NET App
					_objParentAssembly = System.Reflection.Assembly.GetCallingAssembly();
				}
				else
				{
					_objParentAssembly = System.Reflection.Assembly.GetEntryAssembly();
				}
			}
			return _objParentAssembly;
		}


		/// <summary>
		/// Returns the file modification date of the specified assembly
		/// </summary>
		/// <param name="objAssembly"></param>
		/// <returns></returns>
		private static DateTime AssemblyFileTime(System.Reflection.Assembly objAssembly)
		{

			try
			{
				return (System.IO.File.GetLastWriteTime(objAssembly.Location));
			}
			catch
			{
				// MaxValue marks an unreadable file time. AssemblyBuildDate can pass it through as
				// the build date.
				return (DateTime.MaxValue);
			}

		}

		/// <summary>
		/// Returns the build DateTime of the assembly using the method
		/// outlined in this article
		/// http://www.codeproject.com/dotnet/AssemblyBuildVersion.asp
		/// if the assembly was built in debug mode or the the special
		/// private build method is used, we will return the Modified date
		/// of the file instead since the Version build number will be wrong
		/// </summary>
		/// <param name="objAssembly"></param>
		/// <returns></returns>
		private static DateTime AssemblyBuildDate(System.Reflection.Assembly objAssembly, bool blnForceFileDate)
		{
			System.Version objVersion = objAssembly.GetName().Version;
			DateTime dteBuildDate;
			if (blnForceFileDate)
			{
				dteBuildDate = AssemblyFileTime(objAssembly);
			}
			else
			{
				// "01/01/2000" reads the same whether the current culture puts the day or the
				// month first.
				DateTime dteStartOfYear = DateTime.Parse("01/01/2000");
				DateTime dteStartBuildTime = dteStartOfYear.AddDays((double)objVersion.Build);
				// Build counts days from that start, and Revision counts two-second steps after
				// midnight. Build 10 with Revision 1800 gives the tenth day after the start at
				// 3600 s, which is 01:00.
				dteBuildDate = dteStartBuildTime.AddSeconds((double)(objVersion.Revision * 2));

				// The hour is added when the current moment is in daylight saving time, not when
				// the build moment was.
				if (TimeZone.IsDaylightSavingTime(DateTime.Now, System.TimeZone.CurrentTimeZone.GetDaylightChanges(DateTime.Now.Year)))
				{
					dteBuildDate = dteBuildDate.AddHours(1);
				}

				// A computed date in the future, a Build below 730 or a zero Revision means the
				// version does not carry a build stamp, so the file time is used instead.
				if (dteBuildDate > DateTime.Now || objVersion.Build < 730 || objVersion.Revision == 0)
					dteBuildDate = AssemblyFileTime(objAssembly);

			} // if i'm forcing file date...

			return dteBuildDate;


		}

		/// <summary>
		/// Formats a StackFrameinto a nice string
		/// 
		/// at Utilities.ExceptionCatcher.FormWithError.DoSomething(Int32 
		///  i, String s) in 
		///  c:\web\WebApplication1\ExceptionManager\Utilities\ExceptionForms.cs:line 103
		/// 
		/// or if PDBs aren't available which is usual
		/// at Utilities.ExceptionCatcher.FormWithError.DoSomething(Int32 i, 
		/// String s) + 0x5d [0x24] in
		///  d:\Projects\ExceptionHandling\ExceptionManager\ExceptionCatcher\ExceptionForms.cs:0
		/// 
		/// The code [0x24] is the IL byte code offset within the function
		/// the function [0x5d] is the (inline MSIL) native offset with the function
		/// 
		/// </summary>
		/// <param name="sf"></param>
		/// <returns></returns>
		private static string StackFrameToString(StackFrame sf)
		{

			System.Text.StringBuilder objStringBuilder = new System.Text.StringBuilder();
			int intParam;

			System.Reflection.MemberInfo objMethodBase = sf.GetMethod();

			// Build method name
			objStringBuilder.Append("   ");
			objStringBuilder.Append(objMethodBase.DeclaringType.Namespace);
			objStringBuilder.Append(".");
			objStringBuilder.Append(objMethodBase.DeclaringType.Name);
			objStringBuilder.Append(".");
			objStringBuilder.Append(objMethodBase.Name);

			// Build method params
			System.Reflection.ParameterInfo[] objParameters = sf.GetMethod().GetParameters();
			objStringBuilder.Append("(");
			intParam = 0;

			foreach (System.Reflection.ParameterInfo objParameter in objParameters)
			{
				// A separator goes before every parameter except the first. Parameters are written
				// as "name As Type".
				intParam += 1;
				if (intParam > 1)
				{
					objStringBuilder.Append(", ");
				}
				objStringBuilder.Append(objParameter.Name);
				objStringBuilder.Append(" As ");
				objStringBuilder.Append(objParameter.ParameterType.Name);
			}
			objStringBuilder.Append(")");
			objStringBuilder.Append(System.Environment.NewLine);

			// Build method location
			objStringBuilder.Append("       ");
			// Source is not available and there is no line/file information

			if (sf.GetFileName() == null || sf.GetFileName().Length == 0)
			{
				// Without a source file, the location is the parent assembly's file name plus an
				// offset. "#0000" pads to at least four digits, so IL offset 36 shows as 0036. The
				// native offset uses five digits.
				objStringBuilder.Append(System.IO.Path.GetFileName(ParentAssembly().CodeBase));
				objStringBuilder.Append(": N ");

				// The PDB files are missing - hence we can't determine the line
				// and column
				if (sf.GetILOffset() != System.Diagnostics.StackFrame.OFFSET_UNKNOWN)
				{
					// IL is the Microsoft Intermediate language
					// MSIL will be compiled into native code when
					// the program is run
					objStringBuilder.Append(string.Format("{0:#0000} (0x{0:X0000})", sf.GetILOffset()));
					objStringBuilder.Append(" IL ");
				}
				else
				{

					objStringBuilder.Append(string.Format("{0:#00000} (0x{0:X0000})", sf.GetNativeOffset()));
					objStringBuilder.Append(" JIT ");
				}

			}
			else
			{

				// Source code is available
				objStringBuilder.Append(System.IO.Path.GetFileName(sf.GetFileName()));
				objStringBuilder.Append(": line ");
				// The line number is padded to four digits and the column to two, so line 7, col 3
				// shows as "line 0007, col 03".
				objStringBuilder.Append(string.Format("{0:#0000}", sf.GetFileLineNumber()));
				objStringBuilder.Append(", col ");
				objStringBuilder.Append(string.Format("{0:#00}", sf.GetFileColumnNumber()));
				if (sf.GetILOffset() != System.Diagnostics.StackFrame.OFFSET_UNKNOWN)
				{
					// IL is the Microsoft Intermediate language
					// MSIL will be compiled into native code when
					// the program is run
					objStringBuilder.Append(", IL ");
					objStringBuilder.Append(string.Format("{0:#0000} (0x{0:X0000})", sf.GetILOffset()));
				}
			}
			objStringBuilder.Append(System.Environment.NewLine);

			return objStringBuilder.ToString();

		}

		/// <summary>
		/// Generates a nice stack trace on the current instance
		/// </summary>
		/// <param name="objStackTrace">The .NET Stack Trace object</param>
		/// <param name="strSkipClassName">
		/// The name of the class where we want to start logging from
		/// </param>
		/// <returns></returns>
		private static string EnhancedStackTrace(StackTrace objStackTrace, string strSkipClassName)
		{

			int intStackFrame;

			System.Text.StringBuilder objStringBuilder = new System.Text.StringBuilder();
			objStringBuilder.Append(System.Environment.NewLine);
			objStringBuilder.Append("---- Stack Trace ----");
			objStringBuilder.Append(System.Environment.NewLine);


			for (intStackFrame = 0; intStackFrame < objStackTrace.FrameCount; intStackFrame++)
			{

				StackFrame objStackFrame = objStackTrace.GetFrame(intStackFrame);
				System.Reflection.MemberInfo objMethodBase = objStackFrame.GetMethod();

				// Frames whose declaring type name contains strSkipClassName are left out. An
				// empty name keeps every frame.
				if (strSkipClassName == String.Empty || objMethodBase.DeclaringType.Name.IndexOf(strSkipClassName) <= -1)
				{

					objStringBuilder.Append(StackFrameToString(objStackFrame));
				}
			}
			objStringBuilder.Append(System.Environment.NewLine);

			return (objStringBuilder.ToString());

		}

		/// <summary>
		/// Generates a nice stack trace on the specific exception which
		/// will show the line of code that the exception was raised
		/// </summary>
		/// <param name="objException">An instance of the exception object</param>
		/// <returns></returns>
		private static string EnhancedStackTrace(Exception objException)
		{
			// Passing true captures file, line and column where debug symbols are available;
			// otherwise StackFrameToString takes the offset branch.
			StackTrace objStackTrace = new StackTrace(objException, true);
			return (EnhancedStackTrace(objStackTrace, String.Empty));
		}


		/// <summary>
		/// Generates a nice stack trace for the current instance of the application
		/// if the source information is available then we will log it in the form
		/// FileName: Line Num, Column Num.
		/// Otherwise it will be [From Assembly FileName] : [Native Offset] (code address)
		/// </summary>
		/// <returns></returns>
		private static string EnhancedStackTrace()
		{

			StackTrace objStackTrace = new StackTrace(true);
			// This class's own name contains "ExceptionManager", so its own frames are dropped and
			// the trace starts at the caller.
			return (EnhancedStackTrace(objStackTrace, "ExceptionManager"));
		}

		/// <summary>
		/// A little utility method to format the environment info into a nice
		/// string for logging and display purposes
		/// 
		/// ASSUMPTIONS; The Caller will handle any exceptions that are thrown
		/// </summary>
		/// <param name="blnIncludeStackTrace">Specifies whether or not to include the stack trace, if available. There might not be a stack trace because the Exception Manager supports re-throwing a "caught" exception back up the call stack.</param>
		/// <returns></returns>
		public static string SysInfoToString(bool blnIncludeStackTrace)
		{
			System.Text.StringBuilder objStringBuilder = new System.Text.StringBuilder();

			objStringBuilder.Append("Date and Time:         ");
			objStringBuilder.Append(DateTime.Now);
			objStringBuilder.Append(System.Environment.NewLine);


			objStringBuilder.Append("Machine Name:          ");
			try
			{
				objStringBuilder.Append(Environment.MachineName);
			}
			catch (System.Exception objException)
			{
				objStringBuilder.Append(objException.Message);
			}
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append("IP Address:            ");
			objStringBuilder.Append(GetCurrentIP());
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append("Current User:          ");
			objStringBuilder.Append(UserIdentity());
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append("Application Domain:    ");
			try
			{
				objStringBuilder.Append(AppDomain.CurrentDomain.FriendlyName);
			}
			catch (System.Exception objException)
			{
				objStringBuilder.Append(objException.Message);
			}
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append("Assembly Codebase:     ");
			try
			{
				objStringBuilder.Append(ParentAssembly().CodeBase);
			}
			catch (System.Exception objException)
			{
				objStringBuilder.Append(objException.Message);
			}
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append("Assembly Full Name:    ");
			try
			{
				objStringBuilder.Append(ParentAssembly().FullName);
			}
			catch (System.Exception objException)
			{
				objStringBuilder.Append(objException.Message);
			}
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append("Assembly Version:      ");
			try
			{
				objStringBuilder.Append(ParentAssembly().GetName().Version.ToString());
			}
			catch (System.Exception objException)
			{
				objStringBuilder.Append(objException.Message);
			}
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append("Assembly Build Date:   ");
			try
			{
				objStringBuilder.Append(AssemblyBuildDate(ParentAssembly(), false).ToString());
			}
			catch (System.Exception objException)
			{
				objStringBuilder.Append(objException.Message);
			}
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append(System.Environment.NewLine);


			// Build Stack Trace - Enhanced
			if (blnIncludeStackTrace)
			{
				objStringBuilder.Append(EnhancedStackTrace());
			}

			return objStringBuilder.ToString();
		}

		#endregion

		#region ExceptionToStringHelpers

		/// <summary>
		/// Returns the given details, or a default text with basic system
		/// information when no details are given.
		/// </summary>
		/// <param name="strMoreDetails"></param>
		/// <returns></returns>
		private static string GetDefaultMore(string strMoreDetails)
		{

			// Either add more to the beginning of the error
			// or just return the details that were passed in

			if (strMoreDetails == String.Empty)
			{

				// Only String.Empty triggers the default text. A null argument is returned
				// unchanged.
				System.Text.StringBuilder objStringBuilder = new System.Text.StringBuilder();

				objStringBuilder.Append(_strDefaultMore);
				objStringBuilder.Append(System.Environment.NewLine);
				objStringBuilder.Append(System.Environment.NewLine);

				objStringBuilder.Append("Basic technical information follows: " + System.Environment.NewLine);
				objStringBuilder.Append("---" + System.Environment.NewLine);
				objStringBuilder.Append(SysInfoToString(true));

				return objStringBuilder.ToString();
			}
			else
			{
				return strMoreDetails;
			}
		}

		/// <summary>
		/// Converts an exception to a string
		/// </summary>
		/// <param name="objException"></param>
		/// <returns></returns>
		private static string ExceptionToString(System.Exception objException)
		{
			System.Text.StringBuilder objStringBuilder = new System.Text.StringBuilder();

			// The innermost exception is written first, then each outer one. Every level repeats
			// the full system information block.
			if (objException.InnerException != null)
			{
				objStringBuilder.Append("(Inner Exception)");
				objStringBuilder.Append(System.Environment.NewLine);
				objStringBuilder.Append(ExceptionToString(objException.InnerException));

				objStringBuilder.Append(System.Environment.NewLine);
				objStringBuilder.Append("(Outer Exception)");
				objStringBuilder.Append(System.Environment.NewLine);

			}
			
			// false here because the current stack would show the reporting code. The exception's
			// own trace is appended below instead.
			objStringBuilder.Append(SysInfoToString(false));
	
			objStringBuilder.Append("Exception Source:      ");
			try
			{
				objStringBuilder.Append(objException.Source);
			}
			catch (System.Exception objEx)
			{
				objStringBuilder.Append(objEx.Message);
			}
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append("Exception Type:        ");
			try
			{
				objStringBuilder.Append(objException.GetType().FullName);
			}
			catch (System.Exception objEx)
			{
				objStringBuilder.Append(objEx.Message);
			}
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append("Exception Message:     ");
			try
			{
				objStringBuilder.Append(objException.Message);
			}
			catch (System.Exception objEx)
			{

				objStringBuilder.Append(objEx.Message);
			}
			objStringBuilder.Append(System.Environment.NewLine);

			objStringBuilder.Append("Exception Target Site: ");
			try
			{
				// TargetSite can be null, for example when no method is known; the resulting
				// exception's message is written in its place.
				objStringBuilder.Append(objException.TargetSite.Name);
			}
			catch (System.Exception objEx)
			{
				objStringBuilder.Append(objEx.Message);
			}
			objStringBuilder.Append(System.Environment.NewLine);

			try
			{
				string strStackTrace = EnhancedStackTrace(objException);
				objStringBuilder.Append(strStackTrace);
			}
			catch (System.Exception objEx)
			{
				objStringBuilder.Append(objEx.Message);
			}

			objStringBuilder.Append(System.Environment.NewLine);

			return objStringBuilder.ToString();
		}

		/// <summary>
		/// Converts an exception's details to a more-string.
		/// </summary>
		/// <param name="objException">The exception that is to be logged and/or displayed to the user.</param>
		/// <returns></returns>
		private static string ExceptionToMore(System.Exception objException)
		{
			System.Text.StringBuilder objStringBuilder = new System.Text.StringBuilder();

			objStringBuilder.Append("Detailed technical information follows: " + System.Environment.NewLine);
			objStringBuilder.Append("---" + System.Environment.NewLine);
			string strError = ExceptionToString(objException);
			objStringBuilder.Append(strError);

			return objStringBuilder.ToString();


		} // end function ExceptionToMore

		#endregion



		private static void ProcessStrings(ref string strWhatHappened, ref string strHowUserAffected, ref string strMoreDetails)
		{
		} // end 

		private static System.Windows.Forms.DialogResult ShowDialogInternal(string source,
			string strWhatHappened, string strWhereHappened, string strMoreDetails, 
			System.Windows.Forms.MessageBoxButtons buttons,
			System.Windows.Forms.MessageBoxIcon icon,
			UserErrorDefaultButton defaultButton)
		{

			ProcessStrings(ref strWhatHappened,
				ref strWhereHappened,
				ref strMoreDetails);

			// Access the Windows Form
			OBDELIXErrorForm objErrorForm = new OBDELIXErrorForm();

			// Push strings into the windows form
			if (source == string.Empty)
			{
				// A null source does not match string.Empty, so it reaches the else branch and
				// produces the title "Error: ".
				objErrorForm.Text = "Error";
			}
			else
			{
				objErrorForm.Text = "Error: " + source;
			}
			objErrorForm.ErrorBox.Text = strWhatHappened;
			objErrorForm.ScopeBox.Text = strWhereHappened;
			objErrorForm.txtMore.Text = strMoreDetails;

			// This switch sets AcceptButton first. The defaultButton switch below overrides it
			// unless Default is passed, so this order must stay.
			switch(buttons)
			{
				case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
					objErrorForm.btn1.Text = "&Abort";
					objErrorForm.btn2.Text = "&Retry";
					objErrorForm.btn3.Text = "&Ignore";
					objErrorForm.AcceptButton = objErrorForm.btn2;
					objErrorForm.CancelButton = objErrorForm.btn3;
					break;
				case System.Windows.Forms.MessageBoxButtons.OK:
					objErrorForm.btn3.Text = "OK";
					objErrorForm.btn2.Visible = false;
					objErrorForm.btn1.Visible = false;
					objErrorForm.AcceptButton = objErrorForm.btn3;
					break;
				case System.Windows.Forms.MessageBoxButtons.OKCancel:
					objErrorForm.btn3.Text = "Cancel";
					objErrorForm.btn2.Text = "Continue";
					objErrorForm.btn1.Visible = false;
					objErrorForm.AcceptButton = objErrorForm.btn2;
					objErrorForm.CancelButton = objErrorForm.btn3;
					break;
				case System.Windows.Forms.MessageBoxButtons.RetryCancel:
					objErrorForm.btn3.Text = "Cancel";
					objErrorForm.btn2.Text = "&Retry";
					objErrorForm.btn1.Visible = false;
					objErrorForm.AcceptButton = objErrorForm.btn2;
					objErrorForm.CancelButton = objErrorForm.btn3;
					break;
				case System.Windows.Forms.MessageBoxButtons.YesNo:
					objErrorForm.btn3.Text = "&No";
					objErrorForm.btn2.Text = "&Yes";
					objErrorForm.btn1.Visible = false;
					break;
				case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
					objErrorForm.btn3.Text = "Cancel";
					objErrorForm.btn2.Text = "&No";
					objErrorForm.btn1.Text = "&Yes";
					objErrorForm.CancelButton = objErrorForm.btn3;
					break;
			}
			switch(icon)
			{
				case System.Windows.Forms.MessageBoxIcon.Error:
					objErrorForm.PictureBox1.Image = System.Drawing.SystemIcons.Error.ToBitmap();
					break;
				case System.Windows.Forms.MessageBoxIcon.Exclamation:
					objErrorForm.PictureBox1.Image = System.Drawing.SystemIcons.Exclamation.ToBitmap();
					break;
				case System.Windows.Forms.MessageBoxIcon.Information:
					objErrorForm.PictureBox1.Image = System.Drawing.SystemIcons.Information.ToBitmap();
					break;
				case System.Windows.Forms.MessageBoxIcon.Question:
					objErrorForm.PictureBox1.Image = System.Drawing.SystemIcons.Question.ToBitmap();
					break;
				default:
					objErrorForm.PictureBox1.Image = System.Drawing.SystemIcons.Error.ToBitmap();
					break;
			}
			// Default leaves the AcceptButton chosen by the buttons switch, or none for YesNo and
			// YesNoCancel.
			switch(defaultButton)
			{
				case UserErrorDefaultButton.Button1:
					objErrorForm.AcceptButton = objErrorForm.btn1;
					objErrorForm.btn1.TabIndex = 0;
					break;
				case UserErrorDefaultButton.Button2:
					objErrorForm.AcceptButton = objErrorForm.btn2;
					objErrorForm.btn2.TabIndex = 0;
					break;
				case UserErrorDefaultButton.Button3:
					objErrorForm.AcceptButton = objErrorForm.btn3;
					objErrorForm.btn3.TabIndex = 0;
					break;
			}

			// Load the Dialog
			return (objErrorForm.ShowDialog());

		}

		/// <summary>
		/// Shows a dialog box with the error information.
		/// </summary>
		/// <param name="strWhatHappened">A string that describes what happened inside the specified class instance.</param>
		/// <param name="strWhereHappened">A string that describes the class instance of where the error happened.</param>
		/// <returns>The user's response to the error message.</returns>
		public static DialogResult ShowDialog(string strWhatHappened, string strWhereHappened)
		{

			try
			{

				// No details text, a single OK button and the exclamation icon.
				return (ShowDialogInternal(string.Empty,
					strWhatHappened,
					strWhereHappened,
					"",
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation,
					UserErrorDefaultButton.Default));

			}
			catch
			{

				// Any failure while building or showing the form is reported as Abort rather than
				// thrown.
				return (DialogResult.Abort);
			}

		}

		/// <summary>
		/// Shows a dialog box with the error information.
		/// </summary>
		/// <param name="strWhatHappened">A string that describes what happened inside the specified class instance.</param>
		/// <param name="strWhereHappened">A string that describes the class instance of where the error happened.</param>
		/// <param name="objException">The exception that is to be logged and/or displayed to the user.</param>
		/// <param name="buttons">One of the MessageBoxButtons values that specifies which buttons to display in the message box</param>
		/// <param name="icon">One of the MessageBoxIcon values that specifies which icon to display in the message box.</param>
		/// <param name="defaultButton">One of the MessageBoxDefaultButton values that specifies the default button for the message box.</param>
		/// <returns></returns>
		public static DialogResult ShowDialog(string strWhatHappened,
			string strWhereHappened,
			System.Exception objException,
			MessageBoxButtons buttons,
			MessageBoxIcon icon,
			UserErrorDefaultButton defaultButton)
		{
			try
			{

				_strExceptionType = objException.GetType().FullName;
				string strSource = String.Empty;
				// strSource is filled only from the inner exception when the outer one has no
				// source. An outer exception with its own source leaves strSource empty, so the
				// title is plain "Error".
				if (objException.Source == String.Empty || objException.Source == null)
				{
					if (objException.InnerException != null)
					{
						strSource = objException.InnerException.Source;
					}
				}

				return (ShowDialogInternal(strSource,
					strWhatHappened,
					strWhereHappened,
					ExceptionToMore(objException),
					buttons,
					icon,
					defaultButton));

			}
			catch
			{

				// Abort also covers failures in ExceptionToMore, since the details are built
				// before the form is shown.
				return (DialogResult.Abort);
			}

		}

		/// <summary>
		/// Shows a dialog box with the error information.
		/// </summary>
		/// <param name="strWhatHappened">A string that describes what happened inside the specified class instance.</param>
		/// <param name="strWhereHappened">A string that describes the class instance of where the error happened.</param>
		/// <param name="strMoreDetails"></param>
		/// <param name="buttons">One of the MessageBoxButtons values that specifies which buttons to display in the message box</param>
		/// <param name="icon">One of the MessageBoxIcon values that specifies which icon to display in the message box.</param>
		/// <param name="defaultButton">One of the MessageBoxDefaultButton values that specifies the default button for the message box.</param>
		/// <returns></returns>
		public static DialogResult ShowDialog(string strWhatHappened,
			string strWhereHappened,
			string strMoreDetails,
			MessageBoxButtons buttons,
			MessageBoxIcon icon,
			UserErrorDefaultButton defaultButton)
		{

			try
			{

				return (ShowDialogInternal(string.Empty,
					strWhatHappened,
					strWhereHappened,
					strMoreDetails,
					buttons,
					icon,
					defaultButton));

			}
			catch
			{
				// Abort on any failure, matching the other overloads.
				return (DialogResult.Abort);
			}

		}

	} // class ExceptionManager
}
