using Newtonsoft.Json;
using DalviVio.Core.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using static DalviVio.Core.Util.Msfs;

namespace DalviVio.Core.Class.Util
{
    public class Updater
    {
        private enum Product
        {
            Core,
            Pad,
            Community,
            Poi,
            Bushtrip
        }

        public string CoreVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// This getter and the ones after it recompute on every read. The Poi and Bushtrip getters
        /// can also write to a database.
        /// </summary>
        public string PadVersion
        {
            get
            {
                return getPadVersion();
            }
        }

        public string CommunityVersion
        {
            get
            {
                return getCommunityVersion();
            }
        }

        public string PoiVersion
        {
            get
            {
                return getPoiVersion();
            }
        }

        public string BushtripVersion
        {
            get
            {
                return getBushtripVersion();
            }
        }

        public string NavdataVersion
        {
            get
            {
                return getNavdataVersion();
            }
        }

        /// <summary>
        /// Maps a list URL to the local version captured when the Updater was constructed. Add
        /// throws on a duplicate key, so each URL may appear only once.
        /// </summary>
        public Dictionary<string, string> products = new Dictionary<string, string>();

        public Updater()
        {
            products.Add("https://updates.example/upgrades/ng_core_version.json", CoreVersion);
            products.Add("https://updates.example/upgrades/pad_version.json", PadVersion);
            products.Add("https://updates.example/upgrades/community_version.json", CommunityVersion);
            products.Add("https://updates.example/upgrades/poi_version.json", PoiVersion);
            products.Add("https://updates.example/upgrades/bushtrip_version.json", BushtripVersion);
            products.Add("https://updates.example/upgrades/navdata_version.json", NavdataVersion);
        }

        /// <summary>
        /// Lists are fetched one after another on the calling thread. A failing list yields null
        /// and is skipped, so it does not stop the others. The result is empty when nothing is
        /// newer.
        /// </summary>
        public List<ProductVersion> checkUpdates()
        {
            List<ProductVersion> product_update = new List<ProductVersion>();

            foreach (KeyValuePair<string, string> kvp in products)
            {
                var productVersion = getNewerVersion(kvp.Key, kvp.Value);
                if (productVersion != null)
                {
                    product_update.Add(productVersion);
                }
            }

            return product_update;
        }

        private ProductVersion getNewerVersion(string link, string version)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(link);

            try
            {
                using (var response = req.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // Only the first entry is compared, so the published list must put the latest
                    // release first.
                    List<ProductVersion> versions = JsonConvert.DeserializeObject<List<ProductVersion>>(reader.ReadToEnd());
                    if (versions[0].IsNewerThan(version))
                    {
                        return versions[0];
                    }
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        private string getPadVersion()
        {
            if(File.Exists(Program.GetDirectory() + "\\MSFSPad\\version"))
            {
                try
                {
                    string[] lines = System.IO.File.ReadAllLines(Program.GetDirectory() + "\\MSFSPad\\version");
                    var m = Regex.Match(lines[0], @"^\d+\.\d+\.\d+\.\d+$");
                    if(m.Success)
                    {
                        return lines[0];
                    }
                    else
                    {
                        return "0.0.0.0";
                    }
                }
                catch
                {
                    return "0.0.0.0";
                }
                
            }
            else
            {
                return "0.0.0.0";
            }
        }

        private string getCommunityVersion()
        {
            if(CommunityFolderPath != "" && File.Exists(CommunityFolderPath + "\\" + AddonFolder + "\\version"))
            {
                try
                {
                    string[] lines = System.IO.File.ReadAllLines(CommunityFolderPath + "\\" + AddonFolder + "\\version");
                    var m = Regex.Match(lines[0], @"^\d+\.\d+\.\d+\.\d+$");
                    if (m.Success)
                    {
                        return lines[0];
                    }
                    else
                    {
                        return "0.0.0.0";
                    }
                }
                catch
                {
                    return "0.0.0.0";
                }
            }
            else
            {
                return "0.0.0.0";
            }
        }

        private string getPoiVersion()
        {
            string version = "1.0.0.0";
            using (var reader = Database.GetPoisReader("SELECT name FROM sqlite_master WHERE type='table' AND name='version';"))
            {
                if (reader.HasRows)
                {
                    using (var readerVersion = Database.GetPoisReader("SELECT version FROM version"))
                    {
                        if (readerVersion.HasRows)
                        {
                            readerVersion.Read();
                            version = Database.SafeGetString(readerVersion, 0);
                        }
                        else
                        {
                            Database.PoisWrite("INSERT INTO version VALUES('1.0.0.0')");
                        }
                    }
                }
                else
                {
                    Database.PoisWrite("CREATE TABLE IF NOT EXISTS version (version varchar(10) not null); INSERT INTO version VALUES('1.0.0.0')");
                }
            }

            return version;
        }

        private string getBushtripVersion()
        {
            using (var reader = Database.GetDalviVioReader("SELECT version FROM 'update' WHERE product='Bushtrip'"))
            {
                if (reader.HasRows)
                {
                    reader.Read();

                    return Database.SafeGetString(reader, 0);
                }
                else
                {
                    Database.DalviVioWrite("INSERT INTO 'update' VALUES('Bushtrip', '1.0.0.0');");

                    return "1.0.0.0";
                }
            }
        }

        private string getNavdataVersion()
        {
            if (File.Exists(Program.GetDirectory() + "\\Navdatareader\\version"))
            {
                try
                {
                    string[] lines = System.IO.File.ReadAllLines(Program.GetDirectory() + "\\Navdatareader\\version");
                    var m = Regex.Match(lines[0], @"^\d+\.\d+\.\d+\.\d+$");
                    if (m.Success)
                    {
                        return lines[0];
                    }
                    else
                    {
                        return "0.0.0.0";
                    }
                }
                catch
                {
                    return "0.0.0.0";
                }

            }
            else
            {
                return "0.0.0.0";
            }
        }

        public static void UpdateVersion(string product, string version)
        {
            // Updates only the row whose product matches; when no such row exists nothing changes,
            // so for Bushtrip the row seeded by getBushtripVersion must already be there.
            Database.DalviVioWrite("UPDATE 'update' SET version='" + version?.Replace("'", "''") + "' WHERE product='" + product?.Replace("'", "''") + "'");
        }
    }
}
