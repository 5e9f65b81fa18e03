using System;
using System.IO;
using System.Text.RegularExpressions;
using DalviVio.Core.Class.Util;
using DalviVio.Core.Model;

namespace DalviVio.Core.Util
{
    /// <summary>
    /// The simulator's folders, found from the UserCfg.opt that the simulator keeps in the user's
    /// application data (its InstalledPackagesPath line).
    /// </summary>
    public static class Msfs
    {
        public const string AddonFolder = "ingamepanels-dalvivio-ng";

        /// <summary>The folder holding UserCfg.opt, where the simulator saves flight plans.</summary>
        public static string AppdataFolderPath { get; private set; } = "";
        public static string CommunityFolderPath { get; set; } = "";
        /// <summary>The simulator's packages folder (InstalledPackagesPath).</summary>
        public static string BaseFolderPath { get; private set; } = "";
        public static bool ErrorOccured { get; private set; }

        public static bool AddonInstalled
        {
            get { return CommunityFolderPath != "" && Directory.Exists(CommunityFolderPath + "\\" + AddonFolder); }
        }

        /// <summary>
        /// Reads the simulator's UserCfg.opt (boxed or store edition); a community folder stored
        /// in the settings wins over the detected one.
        /// </summary>
        public static void Init()
        {
            string[] candidates = {
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft Flight Simulator",
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\Microsoft.FlightSimulator_8wekyb3d8bbwe\\LocalCache"
            };
            foreach (string folder in candidates)
            {
                if (File.Exists(folder + "\\UserCfg.opt"))
                {
                    AppdataFolderPath = folder + "\\";
                    Match m = Regex.Match(File.ReadAllText(folder + "\\UserCfg.opt"), "InstalledPackagesPath\\s+\"([^\"]+)\"");
                    if (m.Success)
                    {
                        BaseFolderPath = m.Groups[1].Value;
                        CommunityFolderPath = BaseFolderPath + "\\Community";
                    }
                    break;
                }
            }
            string stored = new Settings().CommunityFolder;
            if (stored != "")
            {
                CommunityFolderPath = stored;
            }
        }

        /// <summary>
        /// Copies the program's Community folder into the simulator's community folder; sets
        /// ErrorOccured when that fails (no community folder, files in use).
        /// </summary>
        public static void InstallCommunityAddon()
        {
            ErrorOccured = false;
            try
            {
                if (!Directory.Exists(CommunityFolderPath))
                {
                    throw new DirectoryNotFoundException(CommunityFolderPath);
                }
                copy(new DirectoryInfo(Program.GetDirectory() + "\\Community"), CommunityFolderPath);
            }
            catch (Exception)
            {
                ErrorOccured = true;
            }
        }

        private static void copy(DirectoryInfo source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(destination, file.Name), true);
            }
            foreach (DirectoryInfo dir in source.GetDirectories())
            {
                copy(dir, Path.Combine(destination, dir.Name));
            }
        }
    }
}
