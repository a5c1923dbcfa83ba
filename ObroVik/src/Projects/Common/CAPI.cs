using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The CryptoAPI declarations (advapi32, crypt32, kernel32) that the fallback certificate maker of
	/// the signing dialogs calls. They exist on Windows only; elsewhere the fallback fails and the
	/// dialogs report the error.
	/// </summary>
	internal class CAPIBase
	{
		public const uint CRYPT_MACHINE_KEYSET = 0x20;
		public const uint PROV_RSA_FULL = 1;
		public const uint CRYPT_MACHINE_DEFAULT = 1;
		public const uint CRYPT_NEWKEYSET = 8;
		public const uint CRYPT_EXPORTABLE = 1;
		public const uint CRYPT_DELETEKEYSET = 0x10;
		public const uint LPTR = 0x40;
		public const string szOID_ENHANCED_KEY_USAGE = "2.5.29.37";

		/// <summary>
		/// Unicode marshalling makes the two strings wide, as the native structure expects. The
		/// field order must match the native layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct CRYPT_KEY_PROV_INFO
		{
			public string pwszContainerName;
			public string pwszProvName;
			public uint dwProvType;
			public uint dwFlags;
			public uint cProvParam;
			public IntPtr rgProvParam;
			public uint dwKeySpec;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct CRYPTOAPI_BLOB
		{
			public uint cbData;
			public IntPtr pbData;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct CRYPT_ALGORITHM_IDENTIFIER
		{
			/// <summary>
			/// The native object id is an ANSI string, so LPStr is needed even though the other
			/// declarations use Unicode.
			/// </summary>
			[MarshalAs(UnmanagedType.LPStr)]
			public string pszObjId;
			public CRYPTOAPI_BLOB Parameters;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct CERT_EXTENSION
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string pszObjId;
			/// <summary>
			/// A bool in a sequential struct marshals as a 4-byte Win32 BOOL, which matches the
			/// native field.
			/// </summary>
			public bool fCritical;
			public CRYPTOAPI_BLOB Value;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct CERT_EXTENSIONS
		{
			public uint cExtensions;
			public IntPtr rgExtension;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SYSTEMTIME
		{
			public ushort wYear;
			public ushort wMonth;
			public ushort wDayOfWeek;
			public ushort wDay;
			public ushort wHour;
			public ushort wMinute;
			public ushort wSecond;
			public ushort wMilliseconds;
		}
	}

	internal class CAPISafe
	{
		/// <summary>
		/// pcbProvName counts bytes, not characters, so the StringBuilder needs half that many
		/// characters.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptGetDefaultProviderW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CryptGetDefaultProvider(uint dwProvType, IntPtr pdwReserved, uint dwFlags, StringBuilder pszProvName, ref uint pcbProvName);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptGenKey(SafeCryptProvHandle hProv, uint Algid, uint dwFlags, ref SafeCryptProvHandle phKey);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptDestroyKey(SafeCryptProvHandle hKey);

		/// <summary>
		/// Takes a raw IntPtr because ReleaseHandle has only the raw handle to give.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true)]
		internal static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

		[DllImport("crypt32.dll", SetLastError = true)]
		internal static extern bool CertFreeCertificateContext(IntPtr pCertContext);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern IntPtr LocalFree(IntPtr handle);
	}

	internal class CAPI
	{
		[DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CryptAcquireContext(ref SafeCryptProvHandle phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

		[DllImport("kernel32.dll", EntryPoint = "LocalAlloc", SetLastError = true)]
		private static extern SafeLocalAllocHandle LocalAlloc(uint uFlags, UIntPtr sizetdwBytes);

		/// <summary>
		/// Widens the byte count to UIntPtr so callers can pass a uint. With LPTR the memory is
		/// fixed and zero-filled.
		/// </summary>
		public static SafeLocalAllocHandle LocalAlloc(uint uFlags, uint sizetdwBytes)
		{
			return LocalAlloc(uFlags, new UIntPtr(sizetdwBytes));
		}
	}

	internal class CAPIUnsafe
	{
		/// <summary>
		/// A failed call returns an invalid handle, and the Win32 error can then be read because
		/// SetLastError is set. A valid context is freed by SafeCertContextHandle.
		/// </summary>
		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern SafeCertContextHandle CertCreateSelfSignCertificate(SafeCryptProvHandle hProv, IntPtr pSubjectIssuerBlob, uint dwFlags, IntPtr pKeyProvInfo, IntPtr pSignatureAlgorithm, IntPtr pStartTime, IntPtr pEndTime, IntPtr pExtensions);
	}

	internal sealed class SafeCryptProvHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// The constructor is private because the marshaller creates these handles. Handles of zero
		/// and -1 count as invalid and are never released.
		/// </summary>
		private SafeCryptProvHandle() : base(true) { }

		/// <summary>
		/// Returns a new empty handle on each access, usually as the starting value of a ref
		/// argument.
		/// </summary>
		public static SafeCryptProvHandle InvalidHandle
		{
			get { return new SafeCryptProvHandle(); }
		}

		protected override bool ReleaseHandle()
		{
			return CAPISafe.CryptReleaseContext(handle, 0);
		}
	}

	internal sealed class SafeCertContextHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeCertContextHandle() : base(true) { }

		public static SafeCertContextHandle InvalidHandle
		{
			get { return new SafeCertContextHandle(); }
		}

		protected override bool ReleaseHandle()
		{
			return CAPISafe.CertFreeCertificateContext(handle);
		}
	}

	internal sealed class SafeLocalAllocHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeLocalAllocHandle() : base(true) { }

		public static SafeLocalAllocHandle InvalidHandle
		{
			get { return new SafeLocalAllocHandle(); }
		}

		protected override bool ReleaseHandle()
		{
			// LocalFree returns NULL on success, so the comparison turns that into true.
			return CAPISafe.LocalFree(handle) == IntPtr.Zero;
		}
	}
}
