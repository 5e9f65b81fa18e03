/*
 * Checks and stores a registration made of an email and a key, kept as string values under a
 * current-user registry subkey. IsRegistered reads both values and derives an expected key from
 * the email with GetHash. It accepts the stored key if it equals that string, or either half of it
 * when GetHash returns two variants joined by '|'. GetHash brings the email to exactly 30
 * characters, interleaves characters from both ends, and turns ten 3-character groups into
 * numbers. convertTo256b then merges three products of those numbers into a dash-separated string.
 * Register only writes the values and checks nothing.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Linq;

namespace DalviVio.Core
{
    public class License
    {
        public static bool IsRegistered()
        {
            // readValue returns "" when the subkey is missing or reading throws, so a machine with
            // nothing stored returns false here.
            string mail = readValue("email");
            string key = readValue("key");
            if (mail == "" || key == "")
                return false;

            string hash = GetHash(mail);
            // Only the negative branch of convertTo256b produces a '|'; either of its two
            // candidate keys is accepted.
            if (hash.Contains('|'))
            {
                var tab = hash.Split('|');
                if (tab[0] == key || tab[1] == key)
                {
                    return true;
                }
            }
            if (key == hash)
                return true;
            return false;
        }

        public static void Register(string mail, string key)
        {
            // Both values are trimmed before storage. The stored key must match GetHash's
            // uppercase hex output exactly, because the comparison in IsRegistered is
            // case-sensitive.
            writeValue("email", mail.Trim());
            writeValue("key", key.Trim());
        }

        public static string GetHash(string value)
        {
            // Doubling the string and then truncating it makes the fixed offsets below valid. A
            // 7-character input grows 7→14→28→56 and is cut to 30.
            int strLength = (value.Length);
            while (strLength < 30)
            {
                value += value;
                strLength = (value.Length);
            }
            if (strLength > 30)
                value = value.Substring(0, 30);


            char[] valeur = value.ToCharArray();
            string strOut = "";
            string[] keys = new string[10];
            long[] strtmp = new long[10];
            // Pairs character i with its mirror character, so 15 iterations build a 30-character
            // string: value[0], value[29], value[1], value[28], and so on.
            for (int i = 0; i < (value.Length / 2); ++i)
                strOut += valeur[i] + "" + valeur[value.Length - 1 - i] + "";

            // The ten consecutive 3-character groups cover all 30 characters exactly.
            keys[0] = strOut.Substring(0, 3);
            keys[1] = strOut.Substring(3, 3);
            keys[2] = strOut.Substring(6, 3);
            keys[3] = strOut.Substring(9, 3);
            keys[4] = strOut.Substring(12, 3);
            keys[5] = strOut.Substring(15, 3);
            keys[6] = strOut.Substring(18, 3);
            keys[7] = strOut.Substring(21, 3);
            keys[8] = strOut.Substring(24, 3);
            keys[9] = strOut.Substring(27, 3);

            for (int i = 0; i < 10; i++)
            {
                // Groups 0, 3, 6 and 9 use the plain code sum. The other groups use the
                // multiplicative fold and reverse their hex digits before parsing, so "1A2F" is
                // parsed as "F2A1".
                if (i % 3 == 0)
                {
                    keys[i] = convertToHexString(keys[i], 1);
                    strtmp[i] = long.Parse(keys[i], NumberStyles.HexNumber);
                }
                else
                {
                    keys[i] = convertToHexString(keys[i], 2);
                    strtmp[i] = long.Parse(reverseString(keys[i]), NumberStyles.HexNumber);
                }
            }
            // Three combinations of the ten numbers are formatted as uppercase hex, using the
            // groups out of order. The first is strtmp[1]*strtmp[6]+strtmp[5].
            strOut = convertTo256b(new string[] { ((strtmp[1] * strtmp[6] + strtmp[5])).ToString("X"), ((strtmp[7] * strtmp[0] + strtmp[4])).ToString("X"), ((strtmp[8] * strtmp[3] + strtmp[9] + strtmp[2])).ToString("X") });



            return strOut;
        }


        /// <summary>
        /// Operation 1 sums the character codes. Operation 2 folds them as sum=(sum+1)*code: codes
        /// 2 and 3 give (0+1)*2=2, then (2+1)*3=9, returned as hex "9".
        /// </summary>
        static string convertToHexString(string input, int operation)
        {
            string strOut = "";
            char[] charArray = input.ToCharArray();
            int sum = 0;
            foreach (char c in charArray)
            {
                if (operation == 1)
                    sum += Convert.ToInt32(c);
                if (operation == 2)
                    sum = (sum + 1) * Convert.ToInt32(c);
            }
            strOut += sum.ToString("X");
            return strOut;
        }

        static string reverseString(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        static string convertTo256b(string[] keys)
        {
            for (int i = 0; i < keys.Length; i++)
            {

                // Each hex string is brought to exactly 8 digits. Longer strings keep their last
                // 8, and shorter ones are left-padded with zeros, so "1F" becomes "0000001F".
                if (keys[i].Length > 8)
                    keys[i] = keys[i].Substring(keys[i].Length - 8, 8);
                else if (keys[i].Length < 8)
                {
                    string s = "";
                    for (int j = 8; j > keys[i].Length; j--)
                        s += "0";
                    keys[i] = s + keys[i];
                }
            }

            // Eight hex digits parse to a non-negative long no larger than 0xFFFFFFFF.
            long t3 = long.Parse(keys[2], NumberStyles.HexNumber);
            long t2 = long.Parse(keys[1], NumberStyles.HexNumber);
            long t1 = long.Parse(keys[0], NumberStyles.HexNumber);


            // The product of two such values can pass the long range and wrap to a negative
            // number. Only that case takes this branch and returns two variants.
            if ((t1 * t2 + t3) < 00)
            {
                long ret;
                ret = (t1 * t2 + t3) % 167772157;
                var tmp = (keys[0] + "-" + ret.ToString("X") + "-" + keys[2]);
                // The second variant keeps only the last four decimal digits of t1 and t2, so
                // 305419896 becomes 9896. Here both values exceed 2^31, so each has at least four
                // digits.
                string ts = t1.ToString();
                t1 = Int32.Parse(ts.Substring(ts.Length - 4, 4));
                string ts2 = t2.ToString();
                t2 = Int32.Parse(ts2.Substring(ts2.Length - 4, 4));
                ret = (t1 * t2 + t3) % 167772157;
                tmp += "|" + keys[0] + "-" + ret.ToString("X") + "-" + keys[2];
                return tmp;
            }
            else
            {
                // The middle segment is reduced modulo 167772157 and printed in hex without
                // padding. The outer segments keep their 8-digit form.
                long ret = (t1 * t2 + t3) % 167772157;
                return keys[0] + "-" + ret.ToString("X") + "-" + keys[2];
            }
        }

        /// <summary>
        /// Opens the subkey with write access even though it only reads. Any exception is swallowed
        /// and the method returns whatever value held at that point.
        /// </summary>
        internal static string readValue(string name)
        {
            RegistryKey local = Registry.CurrentUser;
            string value = "";
            try
            {
                var registerKey = local.OpenSubKey("Software\\DalviVio\\Pad", true);
                if (registerKey == null)
                    value = "";
                else
                {
                    value = (string)registerKey.GetValue(name);
                    registerKey.Close();
                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                local.Close();
            }
            return value;
        }

        /// <summary>
        /// Creates the subkey on the first write, then reopens it writable. Exceptions are
        /// swallowed, so Register gives no sign when a write fails.
        /// </summary>
        private static void writeValue(string name, string value)
        {
            RegistryKey local = Registry.CurrentUser;
            try
            {
                var registerKey = local.OpenSubKey("Software\\DalviVio\\Pad", true);
                if (registerKey == null)
                {
                    local.CreateSubKey("Software\\DalviVio\\Pad");
                    registerKey = local.OpenSubKey("Software\\DalviVio\\Pad", true);
                }
                registerKey.SetValue(name, value);
            }
            catch (Exception ex)
            {

            }
            finally
            {
                local.Close();
            }
        }
    }
}
