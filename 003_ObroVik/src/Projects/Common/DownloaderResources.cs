using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

// The shapes of the resource classes with which the publish path patches the downloader (version
// information, string table, icons, the embedded setup, the manifest). They let the publish dialog
// build; reading and writing the resources of a PE file comes with the publish path itself, so
// until then LoadFrom and SaveTo report that they can't.

namespace ObroVik.Projects.Common
{
	/// <summary>The resource ids of the downloader (string table, icons, embedded setup, manifest).</summary>
	internal enum InstallerResourceIDs : ushort
	{
		IDR_MANIFEST_ID = 1,
		IDI_APP_ICON = 101,
		IDI_SMALL_ICON = 102,
		IDR_SETUP_COMPLETE = 103,
		IDS_TITLE = 201,
		IDS_PROGRESS_LABEL,
		IDS_INSTALLATION_URL,
		IDS_PROJECT_NAME,
		IDS_PRODUCT,
		IDS_PRODUCT_CODE,
		IDS_PRIVILEGES,
		IDS_LANGUAGE,
		IDS_VERSION,
		IDS_COMPONENT_ID,
		IDS_SUPPORTED_APPS,
		IDS_VISIBLE,
		IDS_CANCEL_TEXT
	}

	internal static class ResourceUtil
	{
		public const ushort NEUTRALLANGID = 0;
	}

	/// <summary>A resource type or name: a number or a string.</summary>
	internal class ResourceId
	{
		private readonly IntPtr id;
		private readonly string name;

		public ResourceId(uint value) { id = new IntPtr(value); }
		public ResourceId(ushort value) { id = new IntPtr(value); }
		public ResourceId(string value) { name = value; }

		public IntPtr Id
		{
			get { return name != null ? Marshal.StringToHGlobalUni(name) : id; }
		}

		public override string ToString()
		{
			return name ?? id.ToInt64().ToString();
		}
	}

	internal abstract class Resource
	{
		public ushort Language;
		public ResourceId Name;

		public virtual void LoadFrom(string fileName)
		{
			throw new NotSupportedException("Reading the resources of '" + fileName + "' is not supported yet.");
		}

		public virtual void SaveTo(string fileName)
		{
			throw new NotSupportedException("Writing the resources of '" + fileName + "' is not supported yet.");
		}

		public virtual void SaveTo(string fileName, ResourceId type, ResourceId name, ushort language)
		{
			SaveTo(fileName);
		}
	}

	internal class StringFileInfo
	{
		private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

		public string this[string key]
		{
			get { string value; return strings.TryGetValue(key, out value) ? value : null; }
			set { strings[key] = value; }
		}
	}

	internal class VersionResource : Resource
	{
		private readonly StringFileInfo stringFileInfo = new StringFileInfo();
		public string ProductVersion;

		public object this[string key]
		{
			get { return key == "StringFileInfo" ? stringFileInfo : null; }
		}
	}

	internal class IconFile
	{
		public readonly string FileName;

		public IconFile(string fileName)
		{
			FileName = fileName;
		}
	}

	internal class IconDirectoryResource : Resource
	{
		public readonly IconFile Icon;

		public IconDirectoryResource(IconFile icon)
		{
			Icon = icon;
		}
	}

	internal class GenericResource : Resource
	{
		public readonly ResourceId Type;
		public byte[] Data;

		public GenericResource(ResourceId type, ResourceId name, ushort language)
		{
			Type = type;
			Name = name;
			Language = language;
		}
	}

	internal class ManifestResource : Resource
	{
		public XmlDocument Manifest = new XmlDocument();
	}

	internal class StringResource : Resource
	{
		private readonly Dictionary<ushort, string> strings = new Dictionary<ushort, string>();

		/// <summary>The block (of 16 strings) that holds a string id.</summary>
		public static ushort GetBlockId(int stringId)
		{
			return (ushort)((stringId / 16) + 1);
		}

		public string this[ushort id]
		{
			get { string value; return strings.TryGetValue(id, out value) ? value : null; }
			set { strings[id] = value; }
		}
	}
}
