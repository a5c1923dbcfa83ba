/*
 * Wrappers that hold an object of any type and reach its members by name through reflection:
 * properties through GetProperty, indexers through the type's default member, and methods through
 * InvokeMember. The two collection wrappers wrap each item they return in an OutputMessage or
 * FileReference, and Add and Remove unwrap their argument before passing it on. Enumeration copies
 * every item into an ArrayList first, using counts read from the inner object.
 */
namespace ObroVik.Deployment {
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Xml.Serialization;
	using System.Collections;
	using System.Xml.Schema;
	using System.Reflection;
	using System.ComponentModel.Design;
	using System.Collections.Generic;

	/// <summary/>
	internal class OutputMessageCollection: IEnumerable {

		#region private members
		/// <summary>
		/// The wrapped object; every public member reads it through outputMessageCollectionType.
		/// </summary>
		private object outputMessageCollectionObj;
		private Type outputMessageCollectionType;
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the OutputMessageCollection class.
		/// </summary>
		/// <param name="obj">Thes inner object.</param>
		public OutputMessageCollection(object obj) {
			this.outputMessageCollectionObj = obj;
			// With a null obj the Type stays null, so every member except InnerObject throws
			// NullReferenceException.
			if (obj != null)
				this.outputMessageCollectionType = obj.GetType();
		}
		#endregion

		#region public interface

		/// <summary>
		/// Returns the inner object.
		/// </summary>
		public object InnerObject {
			get {
				return outputMessageCollectionObj;
			}
		}
		#endregion

		#region private methods

		private object GetValue(string name) {
			// GetProperty returns null when no public property has that name, so GetValue then
			// throws NullReferenceException.
			return outputMessageCollectionType.GetProperty(name).GetValue(outputMessageCollectionObj, null);
		}

		private void SetValue(string name, object value) {
			outputMessageCollectionType.GetProperty(name).SetValue(outputMessageCollectionObj, value, null);
		}
		#endregion

		#region public members

		/// <summary/>
		public int WarningCount {
			get {
				// Convert.ToInt32 accepts any convertible value the inner property returns, not
				// only an int.
				return Convert.ToInt32(GetValue("WarningCount"));
			}
		}

		/// <summary/>
		public int ErrorCount {
			get {
				return Convert.ToInt32(GetValue("ErrorCount"));
			}
		}

		/// <summary/>
		public OutputMessage this[int index]
		{
			get
			{
				// An empty member name with GetProperty targets the type's default member, its
				// indexer; the index goes in the argument array.
				object item = outputMessageCollectionType.InvokeMember("", BindingFlags.GetProperty, null, outputMessageCollectionObj, new object[] {index});
				// A null item gives null, not a wrapper around null.
				if (item != null)
					return new OutputMessage(item);

				return null;
			}
		}
		#endregion

		#region public methods

		/// <summary/>
		public void Clear() {
			// Calls the inner object's public parameterless Clear method by name.
			outputMessageCollectionType.InvokeMember("Clear", BindingFlags.InvokeMethod, null, outputMessageCollectionObj, null);
		}
		#endregion

		#region IEnumerable Members

		/// <summary/>
		public IEnumerator GetEnumerator() {
			// Items are copied before enumeration, so changes to the inner collection afterwards
			// do not reach this enumerator.
			ArrayList list = new ArrayList();
			// The bound is WarningCount plus ErrorCount, both read again on each pass; 2 warnings
			// and 3 errors read indices 0 to 4.
			for (int i = 0; i < WarningCount + ErrorCount; i ++)
				list.Add(this[i]);

			return list.GetEnumerator();
		}
		#endregion
	}

	/// <summary/>
	internal class OutputMessage {

		#region private members
		private object outputMessageObj;
		private Type outputMessageType;
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the OutputMessage class.
		/// </summary>
		/// <param name="obj">The inner object.</param>
		public OutputMessage(object obj) {
			this.outputMessageObj = obj;
			if (obj != null)
				this.outputMessageType = obj.GetType();
		}
		#endregion

		#region public interface

		/// <summary>
		/// Returns the inner object.
		/// </summary>
		public object InnerObject {
			get {
				return outputMessageObj;
			}
		}

		#endregion

		#region private methods

		private object GetValue(string name) {
			return outputMessageType.GetProperty(name).GetValue(outputMessageObj, null);
		}

		private void SetValue(string name, object value) {
			outputMessageType.GetProperty(name).SetValue(outputMessageObj, value, null);
		}
		#endregion

		#region public members

		/// <summary/>
		public OutputMessageType Type {
			get {
				// The integer is cast to OutputMessageType without checking that it names a
				// defined value.
				return (OutputMessageType)Convert.ToInt32(GetValue("Type"));
			}
		}

		/// <summary/>
		public string Text {
			get {
				// A direct cast: a non-string value throws InvalidCastException, while null passes
				// through.
				return (string)GetValue("Text");
			}
		}
		#endregion
	}

	/// <summary/>
	internal class FileReferenceCollection: IEnumerable {

		#region private members
		private object fileReferenceCollectionObj;
		private Type fileReferenceCollectionType;
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the FileReferenceCollection class.
		/// </summary>
		/// <param name="obj">Thes inner object.</param>
		public FileReferenceCollection(object obj) {
			this.fileReferenceCollectionObj = obj;
			// With a null obj the Type stays null, so every member except InnerObject throws
			// NullReferenceException.
			if (obj != null)
				this.fileReferenceCollectionType = obj.GetType();
		}
		#endregion

		#region public interface

		/// <summary>
		/// Returns the inner object.
		/// </summary>
		public object InnerObject {
			get {
				return fileReferenceCollectionObj;
			}
		}
		#endregion

		#region private methods
		private object GetValue(string name) {
			return fileReferenceCollectionType.GetProperty(name).GetValue(fileReferenceCollectionObj, null);
		}

		private void SetValue(string name, object value) {
			fileReferenceCollectionType.GetProperty(name).SetValue(fileReferenceCollectionObj, value, null);
		}
		#endregion

		#region public members

		/// <summary/>
		public int Count {
			get {
				return Convert.ToInt32(GetValue("Count"));
			}
		}

		/// <summary/>
		public FileReference this[int index]
		{
			get
			{
				// An empty member name with GetProperty targets the inner collection's indexer.
				object item = fileReferenceCollectionType.InvokeMember("", BindingFlags.GetProperty, null, fileReferenceCollectionObj, new object[] {index});
				if (item != null)
					return new FileReference(item);

				return null;
			}
		}
		#endregion

		#region public methods

		/// <summary/>
		public FileReference Add(FileReference file) {
			// The argument's inner object is passed, so a null file throws NullReferenceException;
			// what comes back is a new wrapper around the inner collection's result, not the
			// argument.
			object item = fileReferenceCollectionType.InvokeMember("Add", BindingFlags.InvokeMethod, null, fileReferenceCollectionObj, new object[] {file.InnerObject});
			if (item != null)
				return new FileReference(item);

			return null;
		}

		/// <summary/>
		public void Clear() {
			// Calls the inner collection's public parameterless Clear method by name.
			fileReferenceCollectionType.InvokeMember("Clear", BindingFlags.InvokeMethod, null, fileReferenceCollectionObj, null);
		}
		#endregion

		#region IEnumerable Members

		/// <summary/>
		public IEnumerator GetEnumerator() {
			ArrayList list = new ArrayList();
			// Count is read through reflection on every pass, and the items are copied into the
			// list before enumeration.
			for (int i = 0; i < Count; i ++)
				list.Add(this[i]);

			return list.GetEnumerator();
		}

		/// <summary/>
		public void Remove(FileReference fileReference) {
			// Passes the wrapped object, so the inner collection matches by its own rules on inner
			// objects, not on wrappers.
			fileReferenceCollectionType.InvokeMember("Remove", BindingFlags.InvokeMethod, null, fileReferenceCollectionObj, new object[] {fileReference.InnerObject});
		}

		#endregion
	}
}
