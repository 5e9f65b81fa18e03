/*
 * Decides whether a published release is newer than the running assembly by comparing its
 * "major.minor.build" string with the assembly version.
 */
using System;
using System.Reflection;

namespace DalviVio.Core.Class.Model
{
    public class CoreVersion
    {
        public string Version { get; set; }

        public string Checksum { get; set; }

        public string Link { get; set; }

        /// <summary>
        /// Parts are compared in order and the first difference decides, e.g. published "2.3.5"
        /// against installed 2.3.4 gives true at the build part. Equal versions give false and the
        /// revision is ignored. Fewer than three parts or a non-numeric part throws.
        /// </summary>
        public bool IsNewer()
        {
            Version installedVersion = Assembly.GetExecutingAssembly().GetName().Version;
            string[] lastVersion = this.Version.Split('.');
            if (int.Parse(lastVersion[0]) > installedVersion.Major)
            {
                return true;
            }
            if (int.Parse(lastVersion[0]) < installedVersion.Major)
            {
                return false;
            }
            if (int.Parse(lastVersion[1]) > installedVersion.Minor)
            {
                return true;
            }
            if (int.Parse(lastVersion[1]) < installedVersion.Minor)
            {
                return false;
            }
            if (int.Parse(lastVersion[2]) > installedVersion.Build)
            {
                return true;
            }
            return false;
        }
    }
}
