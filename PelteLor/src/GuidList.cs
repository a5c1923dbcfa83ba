using System;

namespace PelteLor
{
    /// <summary>
    /// Helper class that exposes all GUIDs used across VS Package.
    /// </summary>
    internal class GuidList
    {
        /// <summary>
        /// The installer relies on these fixed values; regenerating either GUID breaks the match.
        /// </summary>
        public static readonly Guid guidOBDELIXPackagePkg = new Guid("5553163E-0342-415f-BB96-6068F4F44CA7");
        public static readonly Guid guidOBDELIXPackageCmdSet = new Guid("B52D81E6-35F6-4a0e-85A3-5C333A8933A9");
    };
}
