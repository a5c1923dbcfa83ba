namespace ObroVik.Projects.Common
{
	/// <summary>The predefined registry keys; each value is the key's HKEY, so it can be passed as the handle.</summary>
	internal enum OBDELIXRegistryRootKeys
	{
		rrkClassesRoot = unchecked((int)0x80000000),
		rrkCurrentUser = unchecked((int)0x80000001),
		rrkLocalMachine = unchecked((int)0x80000002),
		rrkUsers = unchecked((int)0x80000003),
		rrkPerformanceData = unchecked((int)0x80000004),
		rrkCurrentConfig = unchecked((int)0x80000005),
		rrkDynData = unchecked((int)0x80000006)
	}

	/// <summary>The registry view that an OBDELIXRegistryKey works in.</summary>
	internal enum OBDELIXTargetRegistryHive
	{
		Key32Bit,
		Key64Bit
	}
}
