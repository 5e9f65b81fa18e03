/*
 * Compares a published release version with a local version string that the caller supplies.
 */
namespace DalviVio.Core.Class.Model
{
    public class PadVersion
    {
        public string Version { get; set; }

        public string Checksum { get; set; }

        public string Link { get; set; }

        public bool IsNewer(string current)
        {
            string[] localVersion = current.Split('.');
            string[] lastVersion = this.Version.Split('.');
            if (int.Parse(lastVersion[0]) > int.Parse(localVersion[0]))
            {
                return true;
            }
            if (int.Parse(lastVersion[0]) < int.Parse(localVersion[0]))
            {
                return false;
            }
            if (int.Parse(lastVersion[1]) > int.Parse(localVersion[1]))
            {
                return true;
            }
            if (int.Parse(lastVersion[1]) < int.Parse(localVersion[1]))
            {
                return false;
            }
            if (int.Parse(lastVersion[2]) > int.Parse(localVersion[2]))
            {
                return true;
            }
            return false;
        }
    }
}
