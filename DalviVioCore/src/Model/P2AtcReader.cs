using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using DalviVio.Core.Enum;

namespace DalviVio.Core.Model
{
    /// <summary>
    /// Reads what Pilot2ATC appends to its transcript file: lines starting "ATC:", "Pilot:" or
    /// "Suggested:".
    /// </summary>
    public static class P2AtcReader
    {
        private static string readFile = null;
        private static long readLength = 0;

        /// <summary>
        /// The messages written since the last read, of the kinds switched on. The first read of a
        /// file only marks where it ends; a file that shrank is read again from its start.
        /// </summary>
        public static List<P2AtcMessage> Read(P2AtcSetting setting)
        {
            List<P2AtcMessage> messages = new List<P2AtcMessage>();
            if (!File.Exists(setting.FilePath))
            {
                return messages;
            }
            string text;
            using (FileStream stream = new FileStream(setting.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                if (readFile != setting.FilePath)
                {
                    readFile = setting.FilePath;
                    readLength = stream.Length;
                    return messages;
                }
                if (stream.Length < readLength)
                {
                    readLength = 0;
                }
                stream.Seek(readLength, SeekOrigin.Begin);
                text = new StreamReader(stream).ReadToEnd();
                readLength = stream.Position;
            }
            foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match m = Regex.Match(line, @"^\s*(ATC|Pilot|Suggested)\s*:\s*(.+)$", RegexOptions.IgnoreCase);
                if (!m.Success)
                {
                    continue;
                }
                ELogType kind = (ELogType)System.Enum.Parse(typeof(ELogType), m.Groups[1].Value, true);
                if ((kind == ELogType.ATC && setting.Atc) || (kind == ELogType.Pilot && setting.Pilot) || (kind == ELogType.Suggested && setting.Suggested))
                {
                    messages.Add(new P2AtcMessage { Kind = kind, Text = m.Groups[2].Value.Trim() });
                }
            }
            return messages;
        }
    }
}
