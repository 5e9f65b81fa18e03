using DalviVio.Core.Enum;

namespace DalviVio.Core.Model
{
    /// <summary>
    /// One line of the Pilot2ATC transcript: who spoke (ATC, Pilot or Suggested) and what.
    /// </summary>
    public class P2AtcMessage
    {
        public ELogType Kind { get; set; }
        public string Text { get; set; }

        public Log ToLog()
        {
            return new Log(Kind + ": " + Text, Kind);
        }
    }
}
