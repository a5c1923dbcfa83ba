// Build step of the downloader stand-in: Pack.exe <pe file> <type> <id> <data file> puts the data
// file into the PE file as the resource of that type and id (through stubs/ResourceLib).
using System;
using System.IO;
using ObroVik.Projects.Common;

static class Pack
{
	static int Main(string[] args)
	{
		GenericResource resource = new GenericResource(new ResourceId(args[1]), new ResourceId(UInt32.Parse(args[2])), ResourceUtil.NEUTRALLANGID);
		resource.Data = File.ReadAllBytes(args[3]);
		resource.SaveTo(args[0]);
		return 0;
	}
}
