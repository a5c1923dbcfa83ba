// Stand-in for DeployPluginsLib80, Visual Studio's automation library for setup (.vdproj) projects;
// part of the Visual Studio stand-in. The object model of a deployment project is a VdprojDeployable
// over the .vdproj file on disk: its "Folder" and "File" plug-ins list the items that the file's
// Deployable section holds, and setting a property rewrites that value in the file at once. Only the
// members that the add-in calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DeployPluginsLib80
{
	public interface IVsdDeployable
	{
		IVsdPlugIns PlugIns { get; }
	}

	public interface IVsdPlugIns
	{
		object Item(object index);
	}

	public interface IVsdFolderPlugIn
	{
		IEnumerable Items { get; }
	}

	public interface IVsdFilePlugIn
	{
		IEnumerable Items { get; }
	}

	public interface VsdFolder
	{
	}

	public interface IVsdTargetFolder
	{
		string DefaultLocation { set; }
	}

	public interface VsdAssembly
	{
		bool IsDependency { get; }
		string SourcePath { get; }
	}

	public interface VsdFile
	{
		bool IsDependency { get; }
		bool Exclude { set; }
		vsdRegisterFile Register { set; }
	}

	public enum vsdRegisterFile
	{
		vsdrfDoNotRegister = 0
	}

	/// <summary>The object model of one .vdproj file: what the deployment project's Object gives.</summary>
	public class VdprojDeployable : IVsdDeployable, IVsdPlugIns
	{
		internal const string AssemblyType = "{9F6F8455-1EF1-4B85-886A-4223BCC8E7F7}";
		internal const string FileType = "{1FB2D0AE-D3B9-43D4-B9DD-F88EC61E35DE}";

		private readonly string path;

		public VdprojDeployable(string path)
		{
			this.path = path;
		}

		public IVsdPlugIns PlugIns
		{
			get { return this; }
		}

		public object Item(object index)
		{
			string name = Convert.ToString(index);
			if (name == "Folder") return new ItemPlugIn(this, "Folder");
			if (name == "File") return new ItemPlugIn(this, "File");
			throw new ArgumentException("No such plug-in: " + name);
		}

		/// <summary>The items of a block in the Deployable section: header "{type}:_key" and their own values.</summary>
		internal List<VdprojItem> ReadItems(string blockName)
		{
			var items = new List<VdprojItem>();
			string[] lines = ReadLines();
			int block = FindBlock(lines, blockName);
			if (block < 0) return items;
			int depth = 0;
			VdprojItem current = null;
			for (int i = block + 1; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line == "{") { depth++; continue; }
				if (line == "}") { if (--depth == 0) break; continue; }
				if (depth == 1 && line.StartsWith("\"{") && line.IndexOf("}:", StringComparison.Ordinal) > 0)
				{
					string header = line.Trim('"');
					int colon = header.IndexOf("}:", StringComparison.Ordinal);
					current = new VdprojItem(this, blockName, header.Substring(0, colon + 1), header.Substring(colon + 2));
					items.Add(current);
				}
				else if (depth == 2 && current != null)
				{
					string name, value;
					if (ParseValue(line, out name, out value)) current.Values[name] = value;
				}
			}
			return items;
		}

		/// <summary>Rewrites one value of an item in the file, e.g. "Exclude" = "11:TRUE".</summary>
		internal void WriteValue(string blockName, string key, string name, string value)
		{
			string[] lines = ReadLines();
			int block = FindBlock(lines, blockName);
			int depth = 0;
			bool inItem = false;
			for (int i = block + 1; block >= 0 && i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line == "{") { depth++; continue; }
				if (line == "}") { if (--depth == 0) break; if (depth == 1) inItem = false; continue; }
				if (depth == 1) inItem = line.EndsWith("}:" + key + "\"", StringComparison.Ordinal);
				string n, v;
				if (inItem && depth == 2 && ParseValue(line, out n, out v) && n == name)
				{
					string indent = lines[i].Substring(0, lines[i].Length - lines[i].TrimStart().Length);
					lines[i] = indent + "\"" + name + "\" = \"" + value + "\"";
					WriteLines(lines);
					return;
				}
			}
			throw new InvalidOperationException("The item " + key + " has no value " + name + " in " + path);
		}

		private static int FindBlock(string[] lines, string blockName)
		{
			int deployable = Array.FindIndex(lines, l => l.Trim() == "\"Deployable\"");
			if (deployable < 0) return -1;
			for (int i = deployable + 1; i < lines.Length; i++)
				if (lines[i].Trim() == "\"" + blockName + "\"") return i;
			return -1;
		}

		private static bool ParseValue(string line, out string name, out string value)
		{
			name = value = null;
			int eq = line.IndexOf("\" = \"", StringComparison.Ordinal);
			if (!line.StartsWith("\"") || eq < 0 || !line.EndsWith("\"")) return false;
			name = line.Substring(1, eq - 1);
			value = line.Substring(eq + 5, line.Length - eq - 6);
			return true;
		}

		private string[] ReadLines()
		{
			return File.ReadAllText(path).Replace("\r\n", "\n").Split('\n');
		}

		private void WriteLines(string[] lines)
		{
			File.WriteAllText(path, string.Join("\r\n", lines), new UTF8Encoding(true));
		}
	}

	/// <summary>The "Folder" or "File" plug-in: its items as folders, assemblies and files.</summary>
	internal class ItemPlugIn : IVsdFolderPlugIn, IVsdFilePlugIn
	{
		private readonly VdprojDeployable owner;
		private readonly string blockName;

		public ItemPlugIn(VdprojDeployable owner, string blockName)
		{
			this.owner = owner;
			this.blockName = blockName;
		}

		public IEnumerable Items
		{
			get
			{
				var result = new ArrayList();
				foreach (VdprojItem item in owner.ReadItems(blockName))
				{
					if (blockName == "Folder")
						result.Add(item.Values.ContainsKey("DefaultLocation") ? new TargetFolder(item) : new Folder(item));
					else if (item.Type == VdprojDeployable.AssemblyType)
						result.Add(new AssemblyItem(item));
					else if (item.Type == VdprojDeployable.FileType)
						result.Add(new FileItem(item));
				}
				return result;
			}
		}
	}

	internal class VdprojItem
	{
		public readonly VdprojDeployable Owner;
		public readonly string Block, Type, Key;
		public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

		public VdprojItem(VdprojDeployable owner, string block, string type, string key)
		{
			Owner = owner; Block = block; Type = type; Key = key;
		}

		public string Get(string name)
		{
			string v;
			if (!Values.TryGetValue(name, out v)) return string.Empty;
			// "8:C:\\a\\b.dll": the type prefix goes, doubled backslashes become single ones.
			return v.Substring(v.IndexOf(':') + 1).Replace("\\\\", "\\");
		}

		public void Set(string name, string value)
		{
			Owner.WriteValue(Block, Key, name, value);
			Values[name] = value;
		}
	}

	internal class Folder : VsdFolder
	{
		protected readonly VdprojItem item;
		public Folder(VdprojItem item) { this.item = item; }
	}

	internal class TargetFolder : Folder, IVsdTargetFolder
	{
		public TargetFolder(VdprojItem item) : base(item) { }
		public string DefaultLocation { set { item.Set("DefaultLocation", "8:" + value.Replace("\\", "\\\\")); } }
	}

	internal class AssemblyItem : VsdAssembly
	{
		private readonly VdprojItem item;
		public AssemblyItem(VdprojItem item) { this.item = item; }
		public bool IsDependency { get { return item.Get("IsDependency") == "TRUE"; } }
		public string SourcePath { get { return item.Get("SourcePath"); } }
	}

	internal class FileItem : VsdFile
	{
		private readonly VdprojItem item;
		public FileItem(VdprojItem item) { this.item = item; }
		public bool IsDependency { get { return item.Get("IsDependency") == "TRUE"; } }
		public bool Exclude { set { item.Set("Exclude", value ? "11:TRUE" : "11:FALSE"); } }
		public vsdRegisterFile Register { set { item.Set("Register", "3:" + (int)value); } }
	}
}
