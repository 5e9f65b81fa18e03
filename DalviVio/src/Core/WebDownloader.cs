/*
 * Downloads PDFs and converts each page to PNG files inside the documents folder, reporting
 * through static fields shared by all callers. Downloading is set while a download runs, Corrupted
 * marks a failed conversion, and Quality is the render setting. DownloadFile fetches the file to a
 * given path and hands it to ConvertPdfToImages. That method checks that the target folder stays
 * under documents, renders the pages, writes numbered PNGs and can report progress to an
 * IApplicationController.
 */
using Freeware;
using DalviVio.Core.Class.Util;
using DalviVio.Presentation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace DalviVio.Core
{
    public static class WebDownloader
    {
        public static bool Downloading = false;
        public static bool Corrupted = false;
        /// <summary>
        /// Passed to Pdf2Png for every render; Init overwrites it from settings.
        /// </summary>
        public static int Quality = 100;
        public static int progress = 0;
        public static bool DownloadFile(string url, string path, string filename, string folder = "")
        {
            // Conversion errors are caught inside ConvertPdfToImages, so a true return means the
            // download finished, while a failed conversion shows up only in Corrupted.
            Corrupted = false;
            if (!Directory.Exists(Program.GetDirectory() + "\\MSFSPad\\documents"))
            {
                System.IO.Directory.CreateDirectory(Program.GetDirectory() + "\\MSFSPad\\documents\\");
            }
            Downloading = true;
            WebClient client = new WebClient();
            try
            {
                client.DownloadFile(url, path);
                // delete is false, so the downloaded PDF is kept at path after conversion.
                ConvertPdfToImages(path, folder + "/" + filename, false);
                Downloading = false;
                return true;
            }
            catch (Exception)
            {
                Downloading = false;
                return false;
            }
            finally
            {
                client.Dispose();
            }
        }


        public static void ConvertPdfToImages(string filePath, string fileName, bool delete = true, IApplicationController appController = null)
        {
            // A missing input is reported through Corrupted rather than an exception.
            if (!File.Exists(filePath))
            {
                Corrupted = true;
                return;
            }

            Stream stream = File.OpenRead(filePath);
            try
            {
                if (appController != null)
                {
                    appController.SetDownloadState(27);
                }
                string documentsFolder = Program.GetDirectory() + "\\MSFSPad\\documents\\";
                string outputFolder = documentsFolder + fileName;
                // The throw lands in the catch below, so a name such as '..\x' only sets Corrupted
                // and writes no pages.
                if (!IsInsideFolder(documentsFolder, outputFolder))
                {
                    throw new ArgumentException("The document name points outside the documents folder.", nameof(fileName));
                }
                List<byte[]> pageImages = Pdf2Png.ConvertAllPages(stream, Quality);
                stream.Close();
                if (appController != null)
                {
                    appController.SetDownloadState(60);
                }
                Directory.CreateDirectory(outputFolder);
                var pageNumber = 0;
                foreach (byte[] pageImage in pageImages)
                {
                    pageNumber++;
                    // Keeps only the text after the last slash or backslash, so 'KSEA\Apron' names
                    // its pages 'Apron_001.png', 'Apron_002.png' and so on.
                    string prefixName = Regex.Replace(fileName, ".*[\\\\/]([^\\\\/]+)$", "$1");
                    // Saved through a file stream, so that the path goes through the framework's file API.
                    using (MemoryStream page = new MemoryStream(pageImage))
                    using (Image image = Image.FromStream(page))
                    using (FileStream file = File.Create(outputFolder + "\\" + prefixName + "_" + pageNumber.ToString("D3") + ".png"))
                    {
                        image.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    if (appController != null)
                    {
                        // Progress goes to 27 after opening, 60 after rendering, then 60 plus each
                        // page's share of 40; with 3 pages that gives 73, 87 and 100.
                        appController.SetDownloadState(60 + (int)Math.Round((pageNumber) * 40 / (double)pageImages.Count));
                    }
                }
                if (delete)
                {
                    File.Delete(filePath);
                }
            }
            catch
            {
                stream.Close();
                if (delete)
                {
                    File.Delete(filePath);
                }
                Corrupted = true;
                return;
            }
        }

        private static bool IsInsideFolder(string baseFolder, string target)
        {
            // Both paths are made absolute and given exactly one trailing separator, so
            // 'documents\A' counts as inside while a sibling like 'documentsX' does not; the
            // documents folder itself also passes.
            string basePath = Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string targetPath = Path.GetFullPath(target).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
