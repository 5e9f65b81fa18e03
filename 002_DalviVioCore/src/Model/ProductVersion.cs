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
        /// Compares major, minor and build, as CoreVersion and PadVersion do.
        /// </summary>
        public bool IsNewerThan(string installedVersion)
        {
            string[] installed = installedVersion.Split('.');
            string[] latest = Number.Split('.');
            for (int i = 0; i < 3; i++)
            {
                if (int.Parse(latest[i]) != int.Parse(installed[i]))
                {
                    return int.Parse(latest[i]) > int.Parse(installed[i]);
                }
            }
            return false;
        }
    }
}
