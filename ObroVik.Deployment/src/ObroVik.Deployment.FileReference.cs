namespace ObroVik.Deployment {
	using System;
	using System.Reflection;

	/// <summary>
	/// The kind of an OutputMessage; the numbers are those of ManifestUtilities.OutputMessageType.
	/// </summary>
	internal enum OutputMessageType {
		Info = 0,
		Warning = 1,
		Error = 2
	}

	/// <summary>
	/// Wraps a ManifestUtilities FileReference, as the collection wrappers beside it do.
	/// </summary>
	internal class FileReference {

		#region private members
		private object fileReferenceObj;
		private Type fileReferenceType;
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the FileReference class.
		/// </summary>
		/// <param name="obj">The inner object.</param>
		public FileReference(object obj) {
			this.fileReferenceObj = obj;
			if (obj != null)
				this.fileReferenceType = obj.GetType();
		}
		#endregion

		#region public interface

		/// <summary>
		/// Returns the inner object.
		/// </summary>
		public object InnerObject {
			get {
				return fileReferenceObj;
			}
		}
		#endregion

		#region public members

		/// <summary/>
		public string TargetPath {
			get {
				return (string)fileReferenceType.GetProperty("TargetPath").GetValue(fileReferenceObj, null);
			}
		}

		/// <summary>
		/// Reads the COM classes and type libraries of the file into its manifest entry
		/// (ManifestUtilities' own, non-public import; it needs Windows' type library API).
		/// </summary>
		public bool ImportComComponent(string path, OutputMessageCollection outputMessages, string outputDisplayName) {
			return (bool)fileReferenceType.InvokeMember("ImportComComponent", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null, fileReferenceObj, new object[] {path, outputMessages.InnerObject, outputDisplayName});
		}
		#endregion
	}
}
