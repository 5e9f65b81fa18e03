/*
 * Exercises PDF page rendering, the update dialog and the community addon install against the
 * database folder that TestDatabase.Init prepares. Updates run without a user: runUpdate packs a
 * password-protected zip into a temporary file and hands its file URI and MD5 to a ViewUpdate. It
 * then presses the dialog's private continue handler through reflection and polls its private
 * updated field, and step reads the dialog's status label afterwards. Facts change static state
 * such as WebDownloader.Quality and Msfs.CommunityFolderPath, so they rely on the assembly running
 * tests one at a time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DalviVio.Core;
using DalviVio.Core.Class.Util;
using DalviVio.Core.Model;
using DalviVio.Core.Util;
using Ionic.Zip;
using Xunit;

namespace DalviVio.Tests
{
    /// <summary>
    /// PDF conversion into page images, the update check and install, and the community addon
    /// install.
    /// </summary>
    public class DocumentsAndUpdatesTests
    {
        /// <summary>
        /// Page images land under MSFSPad/documents in the test database folder, and both the PDF
        /// fact and the pad-update fact look there.
        /// </summary>
        private static readonly string documents = Path.Combine(TestDatabase.Folder, "MSFSPad", "documents");

        public DocumentsAndUpdatesTests()
        {
            // xUnit builds a new instance for each fact, so Init runs before every one.
            TestDatabase.Init();
        }

        /// <summary>
        /// A PDF of the given number of 2 x 1 inch pages.
        /// </summary>
        private static string pdf(int pages)
        {
            // Builds the file as text: object 1 is the catalog, object 2 the page tree, and
            // objects 3 onward one page each. The obj action records each object's offset before
            // appending it, which the cross-reference table needs.
            StringBuilder body = new StringBuilder("%PDF-1.4\n");
            var offsets = new System.Collections.Generic.List<int>();
            Action<string> obj = text => { offsets.Add(body.Length); body.Append(offsets.Count + " 0 obj\n" + text + "\nendobj\n"); };
            obj("<< /Type /Catalog /Pages 2 0 R >>");
            obj("<< /Type /Pages /Count " + pages + " /Kids [" + string.Join(" ", Enumerable.Range(0, pages).Select(i => (3 + i) + " 0 R")) + "] >>");
            for (int i = 0; i < pages; i++)
            {
                // A MediaBox of 144 x 72 points is 2 x 1 inch at 72 points per inch.
                obj("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 144 72] >>");
            }
            int xref = body.Length;
            // The table opens with the free entry for object 0, so Size is the object count plus
            // one. Offsets are zero-padded to ten digits to fit the format's fixed-width entries.
            body.Append("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
            offsets.ForEach(o => body.Append(o.ToString("D10") + " 00000 n \n"));
            body.Append("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            // ASCII keeps one byte per character, so the StringBuilder lengths used as offsets are
            // byte offsets.
            File.WriteAllText(file, body.ToString(), Encoding.ASCII);
            return file;
        }

        [Fact]
        public void EachPdfPageBecomesAPngOfTheQualitySet()
        {
            // At quality 200 a 2 x 1 inch page becomes 400 x 200 pixels. Pages are named after the
            // last path segment and numbered from 001.
            WebDownloader.Quality = 200;
            WebDownloader.ConvertPdfToImages(pdf(2), "charts\\ksea", false);
            Assert.False(WebDownloader.Corrupted);
            string folder = Path.Combine(documents, "charts", "ksea");
            // Backslashes become slashes before the name is taken, so the file name comes out
            // right whichever separator the path holds.
            Assert.Equal(new[] { "ksea_001.png", "ksea_002.png" }, Directory.GetFiles(folder).Select(f => Path.GetFileName(f.Replace('\\', '/'))).OrderBy(f => f));
            using (Image page = Image.FromFile(Path.Combine(folder, "ksea_002.png")))
            {
                Assert.Equal(400, page.Width);
                Assert.Equal(200, page.Height);
            }
            // Text that is not a PDF, and a target that climbs out with ..\.., must both set
            // Corrupted. The second must also create nothing outside the folder.
            string broken = Path.GetTempFileName();
            File.WriteAllText(broken, "not a pdf");
            WebDownloader.ConvertPdfToImages(broken, "charts\\broken", false);
            Assert.True(WebDownloader.Corrupted);
            WebDownloader.ConvertPdfToImages(pdf(1), "..\\..\\outside", false);
            Assert.True(WebDownloader.Corrupted);
            Assert.False(Directory.Exists(Path.Combine(TestDatabase.Folder, "outside")));
        }

        [Fact]
        public void TheUpdateCheckFindsNothingOffline()
        {
            // With no update source reachable, the check returns an empty list.
            Assert.Empty(new Updater().checkUpdates());
        }

        private static ViewUpdate runUpdate(string product, Action<ZipFile> content, bool goodChecksum = true)
        {
            string zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            using (ZipFile file = new ZipFile())
            {
                file.Password = "ZIP_PASSWORD_PLACEHOLDER";
                content(file);
                file.Save(zip);
            }
            new Updater();
            string md5;
            using (MD5 hash = MD5.Create())
            {
                // The checksum is the lowercase hex MD5 of the zip's bytes, with BitConverter's
                // dashes removed. When goodChecksum is false, 0 is sent instead.
                md5 = BitConverter.ToString(hash.ComputeHash(File.ReadAllBytes(zip))).Replace("-", "").ToLowerInvariant();
            }
            ViewUpdate view = new ViewUpdate(new ProductVersion { Product = product, Number = "2.0.0.0", Link = new Uri(zip).AbsoluteUri, Checksum = goodChecksum ? md5 : "0" });
            // Invokes the private click handler with a null sender, as a press of Continue would,
            // then polls the private updated flag until it turns true.
            typeof(ViewUpdate).GetMethod("continueButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { null, EventArgs.Empty });
            ProgramFixture.WaitFor(() => (bool)typeof(ViewUpdate).GetField("updated", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view), product + " update");
            return view;
        }

        private static string step(ViewUpdate view)
        {
            return ((Label)typeof(ViewUpdate).GetField("stepLabel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view)).Text;
        }

        [Fact]
        public void APoiUpdateInstallsItsPoisAndABadChecksumIsRefused()
        {
            // Only the Space Needle lies within 10 NM of (47.6, -122.3). Mount Rainier is 0.75
            // degrees south, about 45 NM in latitude alone.
            ViewUpdate view = runUpdate("Poi", zip => zip.AddEntry("pois.csv", "1,Mount Rainier,46.8523,-121.7603\n2,Space Needle,47.6205,-122.3493\n"));
            Assert.Equal("Done.", step(view));
            Assert.Equal(new[] { "Space Needle" }, Poi.LoadAllPois(new Location(47.6, -122.3), 10).Select(p => p.Name));

            // The wrong checksum is refused. From (47.2, -122.0) with 60 NM, Other at (47.6,
            // -122.3) would be about 27 NM away, yet still only the first two POIs are found.
            view = runUpdate("Poi", zip => zip.AddEntry("pois.csv", "3,Other,47.6,-122.3\n"), false);
            Assert.Contains("corrupted", step(view));
            Assert.Equal(2, Poi.LoadAllPois(new Location(47.2, -122.0), 60).Count);
        }

        [Fact]
        public void APadUpdateReplacesThePadFolderAndKeepsTheDocuments()
        {
            string pad = Path.Combine(TestDatabase.Folder, "MSFSPad");
            // A page written before the update must survive it: the pad folder is replaced, but
            // its documents are kept.
            Directory.CreateDirectory(Path.Combine(documents, "kept"));
            File.WriteAllText(Path.Combine(documents, "kept", "kept_001.png"), "page");
            ViewUpdate view = runUpdate("Pad", zip =>
            {
                // The demo folder is packed from the current pad, so the new pad still holds the
                // demo chart checked at the end.
                zip.AddDirectory(Path.Combine(pad, "demo"), "MSFSPad/demo");
                zip.AddEntry("MSFSPad/index.html", "<html>new pad</html>");
                zip.AddDirectoryByName("MSFSPad/documents");
            });
            Assert.Equal("Done.", step(view));
            Assert.Equal("<html>new pad</html>", File.ReadAllText(Path.Combine(pad, "index.html")));
            Assert.True(File.Exists(Path.Combine(documents, "kept", "kept_001.png")));
            Assert.True(File.Exists(Path.Combine(pad, "demo", "chart", "chart.png")));
        }

        [Fact]
        public void AFirstNavdataUpdateInstallsTheReader()
        {
            string reader = Path.Combine(TestDatabase.Folder, "navdatareader");
            // Moving the reader aside makes this a first install; the zip spells Navdatareader
            // with a capital N.
            Directory.Move(reader, reader + ".kept");
            try
            {
                ViewUpdate view = runUpdate("Navdata", zip => zip.AddEntry("Navdatareader/navdatareader.exe", "new reader"));
                Assert.Equal("Done.", step(view));
                Assert.Equal("new reader", File.ReadAllText(Path.Combine(TestDatabase.Folder, "Navdatareader", "navdatareader.exe")));
            }
            finally
            {
                // The ? matches the first letter in either case, so the installed copy is removed
                // before the kept folder moves back.
                foreach (string installed in Directory.GetDirectories(TestDatabase.Folder, "?avdatareader"))
                {
                    Directory.Delete(installed, true);
                }
                Directory.Move(reader + ".kept", reader);
            }
        }

        [Fact]
        public void ACommunityUpdateWithoutAFolderCanBeCancelled()
        {
            string community = Msfs.CommunityFolderPath;
            // With an empty path the update asks for a folder. The background task presses Cancel
            // on the folder browser, then on the Community Folder prompt.
            Msfs.CommunityFolderPath = "";
            Task.Run(() =>
            {
                ProgramFixture.Click("Cancel", "Browse For Folder");
                ProgramFixture.Click("Cancel", "Community Folder");
            });
            try
            {
                ViewUpdate view = runUpdate("Community", zip => zip.AddEntry("Community/" + Msfs.AddonFolder + "/layout.json", "{}"));
                // After both cancels the dialog reports that no folder was chosen and the path
                // stays empty; finally puts the previous path back.
                Assert.Equal("No community folder selected, try again later.", step(view));
                Assert.Equal("", Msfs.CommunityFolderPath);
            }
            finally
            {
                Msfs.CommunityFolderPath = community;
            }
        }

        [Fact]
        public void TheCommunityAddonInstallsOnlyIntoAnExistingFolder()
        {
            Msfs.CommunityFolderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // A folder that does not exist sets ErrorOccured and installs nothing. Once the folder
            // is created, the same call succeeds.
            Msfs.InstallCommunityAddon();
            Assert.True(Msfs.ErrorOccured);
            Assert.False(Msfs.AddonInstalled);
            Directory.CreateDirectory(Msfs.CommunityFolderPath);
            Msfs.InstallCommunityAddon();
            Assert.False(Msfs.ErrorOccured);
            Assert.True(Msfs.AddonInstalled);
        }
    }
}
