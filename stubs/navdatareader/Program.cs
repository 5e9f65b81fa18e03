// Stand-in for the navdatareader tool (which can't be had here) that builds the navdata file
// from SQL scenery scripts found in the simulator's base folder.
//
// Usage: navdatareader -f MSFS -o OUT [-b BASE]
//   -o OUT   SQLite file to fill (created if missing; the rows of the tables already in it are
//            dropped first, so a new import replaces the last one).
//   -b BASE  Simulator base folder. Without it, the InstalledPackagesPath line of UserCfg.opt
//            gives the folder (ApplicationData or LocalApplicationData + "Microsoft Flight
//            Simulator", or the Store edition's LocalCache).
// Every *.sql file under BASE (recursive, ordinal order of path) runs against OUT as one command
// text, each inside its own transaction. Progress goes to stdout as "INFO ... (N %)" lines;
// errors go to stderr with a non-zero exit code: 1 bad arguments, 2 no base folder, 3 SQL or
// file error.

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace NavdataReader
{
    public static class Program
    {
        private const int ExitUsage = 1;
        private const int ExitNoBase = 2;
        private const int ExitFailure = 3;

        public static int Main(string[] args)
        {
            // Started as "<folder>\navdatareader\navdatareader.exe" under Mono, the application
            // base is taken from the backslash path and misses this folder, so System.Data.SQLite
            // would not be found. It is loaded from beside the exe instead.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveBesideExe;

            string simulator = null;
            string output = null;
            string basePath = null;

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg != "-f" && arg != "-o" && arg != "-b")
                {
                    return Usage("unknown argument: " + arg);
                }
                if (i + 1 >= args.Length)
                {
                    return Usage("missing value for " + arg);
                }

                string value = CleanPath(args[++i]);
                switch (arg)
                {
                    case "-f":
                        simulator = value;
                        break;
                    case "-o":
                        output = value;
                        break;
                    default:
                        basePath = value;
                        break;
                }
            }

            if (simulator != null && !string.Equals(simulator, "MSFS", StringComparison.OrdinalIgnoreCase))
            {
                return Usage("unsupported simulator: " + simulator + " (only MSFS)");
            }
            if (string.IsNullOrEmpty(output))
            {
                return Usage("missing -o OUT");
            }

            if (string.IsNullOrEmpty(basePath))
            {
                basePath = FindBasePath();
                if (basePath == null)
                {
                    Console.Error.WriteLine("ERROR No base folder given and no InstalledPackagesPath found in UserCfg.opt");
                    return ExitNoBase;
                }
            }
            if (!Directory.Exists(basePath))
            {
                Console.Error.WriteLine("ERROR Base folder not found: " + basePath);
                return ExitNoBase;
            }

            try
            {
                Build(basePath, output);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERROR " + e.Message);
                return ExitFailure;
            }

            return 0;
        }

        /// <summary>
        /// Loads a missing assembly from the folder of this exe, with backslashes in its path
        /// turned into slashes on Unix.
        /// </summary>
        private static Assembly ResolveBesideExe(object sender, ResolveEventArgs e)
        {
            string folder = Path.GetDirectoryName(CleanPath(typeof(Program).Assembly.Location));
            string file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }

        /// <summary>
        /// Runs every *.sql file under the base folder against the output file, in ordinal path
        /// order, and prints a progress line before each one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Build(string basePath, string output)
        {
            string fullBase = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar);
            List<string> files = new List<string>(Directory.GetFiles(fullBase, "*.sql", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            if (files.Count == 0)
            {
                Console.Error.WriteLine("WARN No *.sql scenery files under " + fullBase);
            }

            string outputFolder = Path.GetDirectoryName(Path.GetFullPath(output));
            if (!string.IsNullOrEmpty(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }

            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + output))
            {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // The program keeps the file open; wait for its reads to end.
                    command.CommandText = "PRAGMA busy_timeout=30000";
                    command.ExecuteNonQuery();
                    List<string> tables = new List<string>();
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%'";
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tables.Add(reader.GetString(0));
                        }
                    }
                    foreach (string table in tables)
                    {
                        command.CommandText = "DELETE FROM \"" + table + "\"";
                        command.ExecuteNonQuery();
                    }
                }
                for (int i = 0; i < files.Count; i++)
                {
                    string relative = files[i].Substring(fullBase.Length).TrimStart(Path.DirectorySeparatorChar);
                    Console.WriteLine("INFO Loading " + relative + " (" + (i * 100 / files.Count) + " %)");

                    string sql = File.ReadAllText(files[i]);
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        command.CommandText = sql;
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            throw new Exception(relative + ": " + e.Message, e);
                        }
                        transaction.Commit();
                    }
                }
            }

            Console.WriteLine("INFO Done (100 %)");
        }

        /// <summary>
        /// Reads the quoted InstalledPackagesPath of the simulator's UserCfg.opt, looking in
        /// ApplicationData, then LocalApplicationData, then the Store edition's LocalCache.
        /// Returns null when none has one.
        /// </summary>
        private static string FindBasePath()
        {
            string[] folders = {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft Flight Simulator"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft Flight Simulator"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", "Microsoft.FlightSimulator_8wekyb3d8bbwe", "LocalCache")
            };
            Regex line = new Regex("^\\s*InstalledPackagesPath\\s+\"([^\"]+)\"");
            foreach (string folder in folders)
            {
                string cfg = Path.Combine(folder, "UserCfg.opt");
                if (!File.Exists(cfg))
                {
                    continue;
                }

                foreach (string text in File.ReadAllLines(cfg))
                {
                    Match m = line.Match(text);
                    if (m.Success)
                    {
                        return CleanPath(m.Groups[1].Value);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Drops a stray quote left by a Windows-style argument ending in \" and, on Unix, turns
        /// backslashes into slashes.
        /// </summary>
        private static string CleanPath(string value)
        {
            value = value.Trim().Trim('"');
            if (Path.DirectorySeparatorChar == '/')
            {
                value = value.Replace('\\', '/');
            }
            return value;
        }

        private static int Usage(string error)
        {
            Console.Error.WriteLine("ERROR " + error);
            Console.Error.WriteLine("Usage: navdatareader -f MSFS -o OUT [-b BASE]");
            return ExitUsage;
        }
    }
}
