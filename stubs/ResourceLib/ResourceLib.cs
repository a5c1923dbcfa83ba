// Stand-in for the Win32 resource library (the shape of Vestris.ResourceLib, which is not served)
// with which the publish dialog patches the downloader: its version information, string table,
// icons, embedded setup program and manifest. Only the members the product calls; reading and
// writing the resources of a PE file is handed on to AsmResolver.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using AsmResolver;
using AsmResolver.PE;
using AsmResolver.PE.File;
using AsmResolver.PE.Win32Resources;
using AsmResolver.PE.Win32Resources.Builder;
using AsmResolver.PE.Win32Resources.Version;

namespace ObroVik.Projects.Common
{
	public static class ResourceUtil
	{
		public const ushort NEUTRALLANGID = 0;
	}

	/// <summary>A resource type or name: a number or a string.</summary>
	public class ResourceId
	{
		private readonly uint id;
		private readonly string name;

		public ResourceId(uint value) { id = value; }
		public ResourceId(ushort value) { id = value; }
		public ResourceId(string value) { name = value; }

		/// <summary>The id as Win32 takes it: the number itself, or a pointer to the name.</summary>
		public IntPtr Id
		{
			get { return name != null ? Marshal.StringToHGlobalUni(name) : new IntPtr(id); }
		}

		internal IResourceEntry Find(ResourceDirectory parent)
		{
			return parent.Entries.FirstOrDefault(e => name != null ? e.Name == name : e.Name == null && e.Id == id);
		}

		internal ResourceDirectory Directory()
		{
			return name != null ? new ResourceDirectory(name) : new ResourceDirectory(id);
		}

		public override string ToString()
		{
			return name ?? id.ToString();
		}
	}

	/// <summary>One resource of a PE file: its type, name and language, read from and written into the file.</summary>
	public abstract class Resource
	{
		public ushort Language;
		public ResourceId Name;
		protected ResourceId Type;

		/// <summary>Reads the resource of this type and name from the file (the first language when none is set).</summary>
		public virtual void LoadFrom(string fileName)
		{
			ResourceDirectory root = PeResources.Read(fileName).Item2;
			ResourceData data = PeResources.Find(root, Type, Name, Language);
			if (data == null)
				throw new InvalidDataException("'" + fileName + "' has no resource " + Type + "/" + Name + ".");
			Language = (ushort)data.Id;
			Read(PeResources.Bytes(data));
		}

		/// <summary>Writes the resource into the file, replacing the one of the same type, name and language.</summary>
		public virtual void SaveTo(string fileName)
		{
			SaveTo(fileName, Type, Name, Language);
		}

		public virtual void SaveTo(string fileName, ResourceId type, ResourceId name, ushort language)
		{
			Tuple<PEFile, ResourceDirectory> pe = PeResources.Read(fileName);
			Write(pe.Item2, type, name, language);
			PeResources.Write(fileName, pe.Item1, pe.Item2);
		}

		protected virtual void Read(byte[] data) { }

		protected virtual void Write(ResourceDirectory root, ResourceId type, ResourceId name, ushort language)
		{
			PeResources.Put(root, type, name, language, GetBytes());
		}

		protected virtual byte[] GetBytes() { return new byte[0]; }
	}

	/// <summary>The PE file's resource tree, read whole into memory and written back as a new resource section.</summary>
	static class PeResources
	{
		internal static Tuple<PEFile, ResourceDirectory> Read(string fileName)
		{
			PEFile file = PEFile.FromBytes(File.ReadAllBytes(fileName));
			ResourceDirectory resources = PEImage.FromFile(file).Resources;
			return Tuple.Create(file, resources == null ? new ResourceDirectory(0u) : Copy(resources));
		}

		/// <summary>A copy with every data entry read, so that nothing still reads from the old section.</summary>
		static ResourceDirectory Copy(ResourceDirectory source)
		{
			ResourceDirectory copy = source.Name != null ? new ResourceDirectory(source.Name) : new ResourceDirectory(source.Id);
			foreach (IResourceEntry entry in source.Entries)
			{
				if (entry.IsDirectory)
					copy.Entries.Add(Copy((ResourceDirectory)entry));
				else
				{
					ResourceData data = (ResourceData)entry;
					ResourceData dataCopy = data.Name != null ? new ResourceData(data.Name, new DataSegment(Bytes(data))) : new ResourceData(data.Id, new DataSegment(Bytes(data)));
					dataCopy.CodePage = data.CodePage;
					copy.Entries.Add(dataCopy);
				}
			}
			return copy;
		}

		internal static byte[] Bytes(ResourceData data)
		{
			return data.CanRead ? data.CreateReader().ReadToEnd() : ((IReadableSegment)data.Contents).ToArray();
		}

		internal static ResourceData Find(ResourceDirectory root, ResourceId type, ResourceId name, ushort language)
		{
			ResourceDirectory typeDir = type.Find(root) as ResourceDirectory;
			ResourceDirectory nameDir = typeDir == null ? null : name.Find(typeDir) as ResourceDirectory;
			if (nameDir == null)
				return null;
			return nameDir.Entries.OfType<ResourceData>().FirstOrDefault(d => d.Id == language) ?? nameDir.Entries.OfType<ResourceData>().FirstOrDefault();
		}

		internal static void Put(ResourceDirectory root, ResourceId type, ResourceId name, ushort language, byte[] bytes)
		{
			ResourceDirectory typeDir = type.Find(root) as ResourceDirectory;
			if (typeDir == null)
				root.Entries.Add(typeDir = type.Directory());
			ResourceDirectory nameDir = name.Find(typeDir) as ResourceDirectory;
			if (nameDir == null)
				typeDir.Entries.Add(nameDir = name.Directory());
			nameDir.InsertOrReplaceEntry(new ResourceData(language, new DataSegment(bytes)));
		}

		/// <summary>Writes the file with the resource tree in its resource section, the sections after it moved along.</summary>
		internal static void Write(string fileName, PEFile file, ResourceDirectory root)
		{
			ResourceDirectoryBuffer buffer = new ResourceDirectoryBuffer();
			buffer.AddDirectory(root);
			PESection rsrc = file.Sections.FirstOrDefault(s => s.Name == ".rsrc");
			if (rsrc == null)
				file.Sections.Add(rsrc = new PESection(".rsrc", SectionFlags.MemoryRead | SectionFlags.ContentInitializedData));
			DataDirectory relocations = file.OptionalHeader.GetDataDirectory(DataDirectoryIndex.BaseRelocationDirectory);
			PESection reloc = relocations.IsPresentInPE ? file.GetSectionContainingRva(relocations.VirtualAddress) : null;
			uint relocOffset = reloc == null ? 0 : relocations.VirtualAddress - reloc.Rva;
			rsrc.Contents = buffer;
			file.UpdateHeaders();
			file.OptionalHeader.SetDataDirectory(DataDirectoryIndex.ResourceDirectory, new DataDirectory(buffer.Rva, buffer.GetPhysicalSize()));
			if (reloc != null && reloc != rsrc)
				file.OptionalHeader.SetDataDirectory(DataDirectoryIndex.BaseRelocationDirectory, new DataDirectory(reloc.Rva + relocOffset, relocations.Size));
			using (MemoryStream stream = new MemoryStream())
			{
				file.Write(stream);
				File.WriteAllBytes(fileName, stream.ToArray());
			}
		}
	}

	/// <summary>The strings of a version resource: set one by its key.</summary>
	public class StringFileInfo
	{
		internal readonly Dictionary<string, string> strings = new Dictionary<string, string>();

		public string this[string key]
		{
			set { strings[key] = value; }
		}
	}

	/// <summary>The VERSIONINFO resource (RT_VERSION, 1).</summary>
	public class VersionResource : Resource
	{
		private readonly StringFileInfo stringFileInfo = new StringFileInfo();
		public string ProductVersion;

		public VersionResource()
		{
			Type = new ResourceId(16u);
			Name = new ResourceId(1u);
		}

		public object this[string key]
		{
			get { return key == "StringFileInfo" ? stringFileInfo : null; }
		}

		/// <summary>Sets the product version and the strings that were set in the file's version resource.</summary>
		public override void SaveTo(string fileName)
		{
			Tuple<PEFile, ResourceDirectory> pe = PeResources.Read(fileName);
			VersionInfoResource version = VersionInfoResource.FromDirectory(pe.Item2) ?? new VersionInfoResource();
			if (!String.IsNullOrEmpty(ProductVersion))
				version.FixedVersionInfo.ProductVersion = new Version(ProductVersion);
			AsmResolver.PE.Win32Resources.Version.StringFileInfo info = version.GetChild<AsmResolver.PE.Win32Resources.Version.StringFileInfo>(AsmResolver.PE.Win32Resources.Version.StringFileInfo.StringFileInfoKey);
			if (info == null)
				version.AddEntry(info = new AsmResolver.PE.Win32Resources.Version.StringFileInfo());
			if (info.Tables.Count == 0)
				info.Tables.Add(new StringTable(0, 1200));
			foreach (KeyValuePair<string, string> s in stringFileInfo.strings)
				info.Tables[0][s.Key] = s.Value;
			version.InsertIntoDirectory(pe.Item2);
			PeResources.Write(fileName, pe.Item1, pe.Item2);
		}
	}

	/// <summary>A block of 16 strings of the string table (RT_STRING), named by its block id.</summary>
	public class StringResource : Resource
	{
		private readonly Dictionary<ushort, string> strings = new Dictionary<ushort, string>();

		public StringResource()
		{
			Type = new ResourceId(6u);
		}

		/// <summary>The block (of 16 strings) that holds a string id.</summary>
		public static ushort GetBlockId(int stringId)
		{
			return (ushort)((stringId / 16) + 1);
		}

		public string this[ushort id]
		{
			set { strings[id] = value; }
		}

		/// <summary>The block: for each of its 16 ids the length of the string and its UTF-16 characters.</summary>
		protected override byte[] GetBytes()
		{
			int block = Int32.Parse(Name.ToString());
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode);
			for (int i = 0; i < 16; i++)
			{
				string text;
				strings.TryGetValue((ushort)((block - 1) * 16 + i), out text);
				writer.Write((ushort)(text ?? "").Length);
				writer.Write((text ?? "").ToCharArray());
			}
			return stream.ToArray();
		}
	}

	/// <summary>Any resource by its type, name and language, as raw bytes.</summary>
	public class GenericResource : Resource
	{
		public byte[] Data;

		public GenericResource(ResourceId type, ResourceId name, ushort language)
		{
			Type = type;
			Name = name;
			Language = language;
		}

		protected override void Read(byte[] data)
		{
			Data = data;
		}

		protected override byte[] GetBytes()
		{
			return Data;
		}
	}

	/// <summary>The application manifest (RT_MANIFEST, 1).</summary>
	public class ManifestResource : Resource
	{
		public XmlDocument Manifest = new XmlDocument();

		public ManifestResource()
		{
			Type = new ResourceId(24u);
			Name = new ResourceId(1u);
		}

		protected override void Read(byte[] data)
		{
			using (MemoryStream stream = new MemoryStream(data))
				Manifest.Load(stream);
		}

		protected override byte[] GetBytes()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				Manifest.Save(stream);
				return stream.ToArray();
			}
		}
	}

	/// <summary>An .ico file: its images with their directory entries.</summary>
	public class IconFile
	{
		internal readonly List<byte[]> entries = new List<byte[]>();
		internal readonly List<byte[]> images = new List<byte[]>();

		public IconFile(string fileName)
		{
			byte[] ico = File.ReadAllBytes(fileName);
			int count = BitConverter.ToUInt16(ico, 4);
			for (int i = 0; i < count; i++)
			{
				int entry = 6 + i * 16;
				entries.Add(ico.Skip(entry).Take(12).ToArray());
				images.Add(ico.Skip((int)BitConverter.ToUInt32(ico, entry + 12)).Take((int)BitConverter.ToUInt32(ico, entry + 8)).ToArray());
			}
		}
	}

	/// <summary>An icon group (RT_GROUP_ICON) with its images (RT_ICON), from an .ico file.</summary>
	public class IconDirectoryResource : Resource
	{
		private readonly IconFile icon;

		public IconDirectoryResource(IconFile icon)
		{
			this.icon = icon;
			Type = new ResourceId(14u);
		}

		/// <summary>Adds the images under the next free RT_ICON ids and the group that lists them.</summary>
		protected override void Write(ResourceDirectory root, ResourceId type, ResourceId name, ushort language)
		{
			ResourceDirectory images = new ResourceId(3u).Find(root) as ResourceDirectory;
			uint next = images == null || images.Entries.Count == 0 ? 1 : images.Entries.Max(e => e.Id) + 1;
			MemoryStream group = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(group);
			writer.Write((ushort)0);
			writer.Write((ushort)1);
			writer.Write((ushort)icon.images.Count);
			for (int i = 0; i < icon.images.Count; i++)
			{
				PeResources.Put(root, new ResourceId(3u), new ResourceId(next + (uint)i), language, icon.images[i]);
				writer.Write(icon.entries[i]);
				writer.Write((ushort)(next + i));
			}
			PeResources.Put(root, type, name, language, group.ToArray());
		}
	}
}
