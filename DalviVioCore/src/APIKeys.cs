/*
 * Reads and stores per-provider API keys in the api_keys table through the Database helper, one
 * row per provider. The getters query that provider's row: the Bing getter returns null when the
 * row is missing, and the AVWX getter returns an empty string. Each save checks whether the row
 * exists, then issues an INSERT or an UPDATE, with single quotes in the key doubled so the value
 * stays inside its SQL string literal.
 */
using System;
using System.Data.SQLite;

namespace DalviVio.Core
{
    public static class APIKeys
    {
        /// <summary>
        /// Each read of these properties runs a new query, and nothing is cached.
        /// </summary>
        public static string BingKey { get { return GetBingKey(); } }
        public static string AvwxKey { get { return GetAvwxKey(); } }

        public static string GetBingKey()
        {
            using (var reader = Database.GetDalviVioReader("SELECT key FROM api_keys WHERE provider='bing'"))
            {
                if (!reader.HasRows) return null;
                reader.Read();
                return Database.SafeGetString(reader, 0);
            }
        }

        public static string GetAvwxKey()
        {
            using (var reader = Database.GetDalviVioReader("SELECT key FROM api_keys WHERE provider='avwx'"))
            {
                if (!reader.HasRows) return "";
                reader.Read();
                return Database.SafeGetString(reader, 0);
            }
        }

        public static bool SaveBingKey(string key)
        {
            string sql;
            // The key must be non-null because Replace is called on it; a missing row is detected
            // through GetBingKey's null result.
            if (GetBingKey() == null) sql = "INSERT INTO api_keys VALUES('bing', '" + key.Replace("'", "''") + "')";
            else sql = "UPDATE api_keys SET key='" + key.Replace("'", "''") + "' WHERE provider='bing'";
            Database.DalviVioWrite(sql);
            return true;
        }

        public static bool SaveAvwxKey(string key)
        {
            string sql;
            bool exists;
            // Existence is tested on HasRows here because GetAvwxKey returns "" for a missing row,
            // so the null check used by SaveBingKey would never see the row as missing.
            using (var reader = Database.GetDalviVioReader("SELECT key FROM api_keys WHERE provider='avwx'"))
            {
                exists = reader.HasRows;
            }
            if (!exists) sql = "INSERT INTO api_keys VALUES('avwx', '" + key.Replace("'", "''") + "')";
            else sql = "UPDATE api_keys SET key='" + key.Replace("'", "''") + "' WHERE provider='avwx'";
            Database.DalviVioWrite(sql);
            return true;
        }
    }
}
