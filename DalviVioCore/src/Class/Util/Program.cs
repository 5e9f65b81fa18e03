/*
 * Returns the folder of the executing assembly, the base for the file paths used in these classes.
 */
using System.IO;
using System.Reflection;

namespace DalviVio.Core.Class.Util
{
    public class Program
    {
        public static string GetDirectory() {
            string fullPath = Assembly.GetExecutingAssembly().Location;

            return Path.GetDirectoryName(fullPath);
        }
    }
}
