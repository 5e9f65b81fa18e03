/*
 * Asks an online route finder for a route between two airports as soon as the object is
 * constructed. getFlightPlan first fetches an authenticity token by matching a hidden form field
 * in a web page. It then POSTs a form with departure, destination and level, and reads the
 * response to its end. Both requests are synchronous, so the constructor blocks on the network,
 * and WebRequest failures surface as exceptions from the constructor.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace DalviVio.Core
{
    public class FlightPlan
    {
        public string Departure;
        public string Destination;
        /// <summary>
        /// Sent unchanged as the lvl form field.
        /// </summary>
        public char FlightLevel;
        private const int FLLOW = 76;  // L
        private const int FLHIGH = 72; // H

        public FlightPlan(string dep, string dest, char fl)
        {
            Departure = dep;
            Destination = dest;
            FlightLevel = fl;
            getFlightPlan();
        }

        private void getFlightPlan()
        {
            string token = getAuthenticityToken();

            var wbreq = WebRequest.Create("http://rfinder.asalink.net/free/autoroute_rtx.php");
            // Departure, Destination and FlightLevel are inserted into the form body exactly as
            // given.
            string formBody = $"id1={Departure}&ic1=&id2={Destination}&ic2=&minalt=&maxalt=&lvl={FlightLevel}&dbid=2107&usesid=Y&usestar=Y&easet=Y&rnav=Y&nats=R";
            var data = Encoding.UTF8.GetBytes(formBody);
            wbreq.Method = "POST";
            wbreq.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is the UTF-8 byte count and has to be set before the request stream is
            // opened.
            wbreq.ContentLength = data.Length;

            Stream newStream = wbreq.GetRequestStream();
            newStream.Write(data, 0, data.Length);
            newStream.Close();

            var resp = wbreq.GetResponse();
            using (newStream = resp.GetResponseStream())
            {
                StreamReader sr = new StreamReader(newStream);
                sr.ReadToEnd();
            }
        }
        private string getAuthenticityToken()
        {
            var wbreq = WebRequest.Create("http://onlineflightplanner.org/");
            var resp = wbreq.GetResponse();
            using (var newStream = resp.GetResponseStream())
            {
                StreamReader sr = new StreamReader(newStream);
                string content = sr.ReadToEnd();

                // Captures the value attribute that follows name="authenticity_token"; if there is
                // no match, null is returned.
                Regex regex = new Regex("name=\"authenticity_token\"\\s+value=\"([^\"]+)\"");
                Match match = regex.Match(content);
                if (match.Success)
                {
                    return match.Groups[1].ToString();
                }
            }
            return null;
        }

        private void getSimBriefFP()
        {
        }
    }
}
