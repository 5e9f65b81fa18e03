/*
 * Loads the runway ends of one airport from navdata. Each runway is joined to both its primary and
 * its secondary end, so a runway yields a row per end. Values are read by column position and
 * lengths and widths are rounded to whole numbers. Lights is derived from two columns, and the
 * stored heading is converted with the magVar passed in. Only IlsIdent is filled here; Ils stays
 * unset.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace DalviVio.Core
{
    public class RunwayEnd
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Surface { get; set; }
        public int Length { get; set; }
        public int Width { get; set; }
        public double Heading { get; set; }
        public int PatternAltitude { get; set; }
        public string Pattern { get; set; }
        public int Altitude { get; set; }
        public bool Lights { get; set; }
        public string LVasi { get; set; }
        public double LVasiPitch { get; set; }
        public string RVasi { get; set; }
        public double RVasiPitch { get; set; }
        public string IlsIdent { get; set; }
        public Ils Ils { get; set; }

        public static List<RunwayEnd> LoadRunways(int id, double magVar)
        {
            List<RunwayEnd> runways = new List<RunwayEnd>();
            // The int id is formatted straight into the query. The OR in the join matches a
            // runway_end row once per role it plays in its runway.
            using (SQLiteDataReader reader = Database.GetNavdataReader(String.Format("SELECT runway_end_id, name, surface, length, width, runway_end.heading, pattern_altitude, is_pattern, runway.altitude, edge_light, center_light, left_vasi_type, left_vasi_pitch, right_vasi_type, right_vasi_pitch, ils_ident FROM runway JOIN runway_end on (runway.primary_end_id=runway_end.runway_end_id or runway.secondary_end_id=runway_end.runway_end_id) WHERE airport_id={0}", id)))
            {
                while (reader.Read())
                {
                    RunwayEnd runwayEnd = new RunwayEnd();
                    runwayEnd.Id = Database.SafeGetInt32(reader, 0);
                    runwayEnd.Name = Database.SafeGetString(reader, 1);
                    runwayEnd.Surface = Database.SafeGetString(reader, 2);
                    // Math.Round rounds halves to even, so 7998.6 gives 7999 and 7998.5 gives
                    // 7998.
                    runwayEnd.Length = (int)Math.Round(Database.SafeGetDouble(reader, 3));
                    runwayEnd.Width = (int)Math.Round(Database.SafeGetDouble(reader, 4));
                    runwayEnd.Heading = Database.SafeGetDouble(reader, 5);
                    runwayEnd.PatternAltitude = Database.SafeGetInt32(reader, 6);
                    runwayEnd.Pattern =Database.SafeGetString(reader, 7);
                    runwayEnd.Altitude = Database.SafeGetInt32(reader, 8);
                    // Lights is true when edge_light or center_light holds any text.
                    if(Database.SafeGetString(reader, 9).Length > 0 || Database.SafeGetString(reader, 10).Length > 0)
                    {
                        runwayEnd.Lights = true;
                    }
                    else
                    {
                        runwayEnd.Lights = false;
                    }
                    runwayEnd.LVasi = Database.SafeGetString(reader, 11);
                    runwayEnd.LVasiPitch = Database.SafeGetDouble(reader, 12);
                    runwayEnd.RVasi = Database.SafeGetString(reader, 13);
                    runwayEnd.RVasiPitch = Database.SafeGetDouble(reader, 14);
                    runwayEnd.IlsIdent = Database.SafeGetString(reader, 15);

                    // The raw heading read above is replaced by GetTrueHeading(heading, magVar)
                    // and is not kept.
                    runwayEnd.Heading = Geolocation.GetTrueHeading(runwayEnd.Heading, magVar);
                    runways.Add(runwayEnd);
                }
            }            

            return runways;
        }
    }
}
