using System;
using System.Collections.Generic;
using System.Linq;
using DalviVio.Core.Enum;

namespace DalviVio.Core.Model
{
    /// <summary>
    /// A message shown in the pad's log, kept in memory while the program runs.
    /// </summary>
    public class Log
    {
        private static readonly List<Log> logs = new List<Log>();

        public string Message { get; set; }
        public ELogType Type { get; set; }
        /// <summary>Milliseconds since 1970 (UTC), the pad's clock unit.</summary>
        public long Timestamp { get; set; }

        public Log(string message, ELogType type)
        {
            Message = message;
            Type = type;
            Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static void AddLog(Log log)
        {
            lock (logs)
            {
                logs.Add(log);
            }
        }

        /// <summary>
        /// The logs added after the given timestamp; every client is shown the same logs.
        /// </summary>
        public static List<Log> GetLogs(long since, EClient client)
        {
            lock (logs)
            {
                return logs.Where(l => l.Timestamp > since).ToList();
            }
        }

        public static List<Log> GetAllLogs()
        {
            lock (logs)
            {
                return logs.ToList();
            }
        }

        public static void ClearLogs()
        {
            lock (logs)
            {
                logs.Clear();
            }
        }
    }
}
