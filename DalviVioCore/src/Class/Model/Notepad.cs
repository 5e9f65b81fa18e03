/*
 * Keeps a free-text note in notepad.txt beside the executing assembly. Writes swallow every
 * exception, so a failed save is silent. Load returns "" when the file is missing but lets read
 * errors reach the caller.
 */
using DalviVio.Core.Class.Util;
using System;
using System.IO;

namespace DalviVio.Core.Class.Model
{
    public class Notepad
    {
        /// <summary>
        /// Truncates the file instead of deleting it, so a later Load reads "".
        /// </summary>
        public static void Clean()
        {
            try
            {
                File.WriteAllText(Program.GetDirectory() + "\\notepad.txt", "");
            }
            catch (Exception)
            {
            }
        }

        public static void Write(string content)
        {
            try
            {
                File.WriteAllText(Program.GetDirectory() + "\\notepad.txt", content);
            }
            catch (Exception)
            {
            }
        }

        public static string Load()
        {
            if (File.Exists(Program.GetDirectory() + "\\notepad.txt"))
            {
                return File.ReadAllText(Program.GetDirectory() + "\\notepad.txt");
            }
            return "";
        }
    }
}
