// Stand-in for the Freeware.Pdf2Png library, which no registry serves: it hands the rendering to
// poppler's pdftoppm (Debian package poppler-utils).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Freeware
{
    public static class Pdf2Png
    {
        /// <summary>
        /// Renders every page of the PDF at the given resolution; one PNG image (as bytes) a
        /// page, in page order. Throws when the PDF can't be rendered.
        /// </summary>
        public static List<byte[]> ConvertAllPages(Stream pdf, int dpi)
        {
            string folder = Path.Combine(Path.GetTempPath(), "pdf2png-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string input = Path.Combine(folder, "input.pdf");
                using (FileStream file = File.Create(input))
                {
                    pdf.CopyTo(file);
                }
                ProcessStartInfo startInfo = new ProcessStartInfo("pdftoppm", "-png -r " + dpi + " \"" + input + "\" \"" + Path.Combine(folder, "page") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(startInfo))
                {
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InvalidDataException("pdftoppm failed: " + error);
                    }
                }
                // pdftoppm numbers the pages page-1.png, page-2.png ... padded to the page count's width.
                return Directory.GetFiles(folder, "page-*.png").OrderBy(f => f.Length).ThenBy(f => f, StringComparer.Ordinal)
                    .Select(File.ReadAllBytes).ToList();
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
