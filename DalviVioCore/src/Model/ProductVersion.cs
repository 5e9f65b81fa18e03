using DalviVio.Core.Class.Model;

namespace DalviVio.Core.Model
{
    /// <summary>
    /// One entry of a product's version manifest.
    /// </summary>
    public class ProductVersion
    {
        public string Product { get; set; }
        public string Number { get; set; }
        public string Link { get; set; }
        /// <summary>MD5 of the download, lower-case hex.</summary>
        public string Checksum { get; set; }

        /// <summary>
        /// Compares major, minor and build, through PadVersion's comparison.
        /// </summary>
        public bool IsNewerThan(string installedVersion)
        {
            return new PadVersion { Version = Number }.IsNewer(installedVersion);
        }
    }
}
