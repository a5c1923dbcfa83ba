/*
 * Finds the installed cultures by reading each subdirectory name under Paths.Binaries as a culture
 * name, building a new list on every read.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ObroVik.Installer.Prerequisites
{
    class Engine
    {
        public List<System.Globalization.CultureInfo> InstalledCultures
        {
            get
            {
                List<System.Globalization.CultureInfo> cultures = new List<System.Globalization.CultureInfo>();
                System.Globalization.CultureInfo culture;

                foreach (DirectoryInfo dir in Paths.Binaries.GetDirectories())
                {
                    // A folder whose name is not a valid culture name makes this constructor
                    // throw, so one stray folder fails the whole property.
                    culture = new System.Globalization.CultureInfo(dir.Name);
                    cultures.Add(culture);
                }
                return cultures;
            }
        }
    }
}
