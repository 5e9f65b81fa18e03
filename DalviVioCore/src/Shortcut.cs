/*
 * Keyboard shortcuts stored in the shortcuts table as ident, modifier code and key code. The
 * strings lctrl, lshift, lalt, rctrl, rshift and ralt map to codes 1 to 6, and anything else
 * becomes 0. GetShortcuts loads the table into a dictionary keyed by ident. SaveShortcuts updates
 * existing rows and CreateShortcut inserts new ones, so a row must exist before saved values take
 * effect.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DalviVio.Core
{
    public class Shortcut
    {
        public int Modifier { get; set; }
        public int Keycode { get; set; }
        /// <summary>
        /// These constants are the ident keys in the table. Reset gives defaults only to the first
        /// three.
        /// </summary>
        public const string SHOWHIDE = "showhide";
        public const string SWPLAY = "swplay";
        public const string SWRESET = "swreset";
        public const string FSLEFT = "fsleft";
        public const string FSRIGHT = "fsright";

        /// <summary>
        /// An unknown or null modifier string falls to the default case and becomes 0.
        /// </summary>
        public Shortcut(string modifier, string keycode)
        {
            switch (modifier)
            {
                case "lctrl":
                    Modifier = 1;
                    break;
                case "lshift":
                    Modifier = 2;
                    break;
                case "lalt":
                    Modifier = 3;
                    break;
                case "rctrl":
                    Modifier = 4;
                    break;
                case "rshift":
                    Modifier = 5;
                    break;
                case "ralt":
                    Modifier = 6;
                    break;
                default:
                    Modifier = 0;
                    break;
            }
            // A non-numeric keycode throws FormatException.
            Keycode = Int32.Parse(keycode);
        }

        public Shortcut(int modifier, int keycode)
        {
            Modifier = modifier;
            Keycode = keycode;
        }

        /// <summary>
        /// Uses the same mapping as the string constructor; the two switches must stay in step.
        /// </summary>
        public void SetModifier(string modifier)
        {
            switch (modifier)
            {
                case "lctrl":
                    Modifier = 1;
                    break;
                case "lshift":
                    Modifier = 2;
                    break;
                case "lalt":
                    Modifier = 3;
                    break;
                case "rctrl":
                    Modifier = 4;
                    break;
                case "rshift":
                    Modifier = 5;
                    break;
                case "ralt":
                    Modifier = 6;
                    break;
                default:
                    Modifier = 0;
                    break;
            }
        }

        /// <summary>
        /// A non-numeric string throws FormatException.
        /// </summary>
        public void SetKeycode(string k)
        {
            Keycode = Int32.Parse(k);
        }

        public static Dictionary<string, Shortcut> GetShortcuts()
        {
            Dictionary<string, Shortcut> result = new Dictionary<string, Shortcut>();
            Shortcut shortcut = null;

            using(var reader = Database.GetDalviVioReader("SELECT * FROM shortcuts"))
            {
                while (reader.Read())
                {
                    // Column 0 is the ident, 1 the modifier and 2 the keycode, in table order. The
                    // first row for an ident wins and later duplicates are skipped.
                    shortcut = new Shortcut(Database.SafeGetInt32(reader, 1), Database.SafeGetInt32(reader, 2));
                    if (!result.ContainsKey(Database.SafeGetString(reader, 0)))
                        result.Add(Database.SafeGetString(reader, 0), shortcut);
                }
                // Returning inside the using block still disposes the reader.
                return result;
            }            
        }

        public static bool SaveShortcuts(Dictionary<string, Shortcut> shortcuts)
        {
            // Returns true whenever the loop completes without throwing.
            foreach (KeyValuePair<string, Shortcut> sc in shortcuts)
            {
                saveShortcut(sc.Key, sc.Value);
            }
            return true;
        }

        private static bool saveShortcut(string ident, Shortcut sc)
        {
            // An UPDATE touches only existing rows; an ident with no row changes nothing and
            // reports nothing.
            Database.DalviVioWrite(string.Format("UPDATE shortcuts SET sc_modifier={0}, sc_keycode={1} WHERE ident='{2}'", sc.Modifier, sc.Keycode, (ident ?? "").Replace("'", "''")));
            return true;
        }

        public static bool CreateShortcut(string ident, Shortcut sc)
        {
            // The VALUES order must match the table's column order: ident, modifier, keycode.
            Database.DalviVioWrite(string.Format("INSERT INTO shortcuts VALUES('{0}', {1}, {2})", (ident ?? "").Replace("'", "''"), sc.Modifier, sc.Keycode));
            return true;
        }

        /// <summary>
        /// Restores three defaults through UPDATE, so only rows already present change; the fsleft
        /// and fsright rows are left as they are.
        /// </summary>
        public static void Reset()
        {
            Dictionary<string, Shortcut> scs = new Dictionary<string, Shortcut>()
            {
                { SHOWHIDE, new Shortcut(0, 86) },
                { SWPLAY, new Shortcut(0, 87) },
                { SWRESET, new Shortcut(2, 87) }
            };

            SaveShortcuts(scs);
        }
    }
}
