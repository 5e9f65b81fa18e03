/*
 * Tracks one flight from takeoff to landing as a state machine driven by aircraft.Status, fed
 * repeatedly with fresh aircraft and weather samples. In Ready, the aircraft must be airborne more
 * than 20 above ground and within 3 of an airport; the current log then starts and the status
 * becomes Flight. In Flight, a waypoint is sampled at most every 20 seconds. Touching ground sets
 * Ground, and near an airport the log is closed, saved and may complete the current leg. The log
 * and the last waypoint time are instance state, so one instance must see the whole flight.
 */
using DalviVio.Core.Class.Model;
using DalviVio.Core.Enum;
using System;

namespace DalviVio.Core.Class.Util
{
    public class FlightController
    {
        /// <summary>
        /// Created only at takeoff and required non-null in the Flight branch, so Flight should be
        /// reached through this class's takeoff path.
        /// </summary>
        private PilotLog log;
        private DateTime lastWaypointDate;

        public void Evaluate(Aircraft aircraft, Leg currentLeg, Weather weather)
        {
            if (aircraft.Status == EStatus.Ready)
            {
                if (!aircraft.OnGround && aircraft.AltitudeAbvGround > 20)
                {
                    var (nearestIcao, distance) = Airport.GetNearestAirport(aircraft.Location);
                    // An empty ICAO means no airport was found. Taking off farther than 3 from an
                    // airport leaves the status Ready, and no log is started.
                    if (nearestIcao != "" && distance < 3)
                    {
                        aircraft.AirportIcao = nearestIcao;
                        this.log = new PilotLog(aircraft.Model, nearestIcao);
                        aircraft.Status = EStatus.Flight;
                        this.log.Takeoff = DateTime.Now;
                        DalviVio.Core.Model.Log.AddLog(new DalviVio.Core.Model.Log("Take off from " + nearestIcao, ELogType.DalviVio));
                        this.log.AddWaypoint(aircraft.Location, aircraft.Altitude);
                        this.lastWaypointDate = DateTime.Now;
                        return;
                    }
                }
            }
            else if (aircraft.Status == EStatus.Flight)
            {
                if (aircraft.OnGround)
                {
                    // Status becomes Ground even away from an airport, so a landing off-airport
                    // ends tracking without saving the log.
                    aircraft.Status = EStatus.Ground;
                    var (nearestIcao, distance) = Airport.GetNearestAirport(aircraft.Location);
                    if (nearestIcao != "" && distance < 3)
                    {
                        this.log.Landing = DateTime.Now;
                        this.log.Smoothness = aircraft.Smoothness;
                        this.log.Speed = aircraft.AirSpeed;
                        this.log.AltMax = (int)Math.Round(aircraft.AltitudeMax);
                        this.log.Arrival = nearestIcao;
                        this.log.Heading = (int)Math.Round(aircraft.Heading);
                        this.log.Windspeed = (int)Math.Round(weather.WindVelocity);
                        this.log.Winddir = (int)Math.Round(weather.WindDirection);
                        this.log.Pressure = (int)Math.Round(weather.Pressure);
                        this.log.Temp = (int)Math.Round(weather.Temperature);
                        this.log.AddWaypoint(aircraft.Location, aircraft.Altitude);
                        // Flights of 30 seconds or less, e.g. a 25-second hop, are not saved, so
                        // the leg check below fails on Id.
                        if (this.log.Landing.Subtract(this.log.Takeoff).TotalSeconds > 30)
                        {
                            this.log.Save();
                        }
                        // The value -8000 sits below any real altitude, so the next flight's
                        // maximum is measured again from scratch.
                        aircraft.AltitudeMax = -8000;
                        DalviVio.Core.Model.Log.AddLog(new DalviVio.Core.Model.Log(string.Format("Landed at {0}. Speed: {1}Kts, VS: {2}FPM", nearestIcao, Math.Round(this.log.Speed), Math.Round(this.log.Smoothness)), ELogType.DalviVio));
                        // A leg is completed only by a saved log (Id is set by Save) whose
                        // departure and arrival both match.
                        if (currentLeg != null && this.log.Id != 0 && currentLeg.Departure == this.log.Departure && currentLeg.Arrival == this.log.Arrival)
                        {
                            currentLeg.Completed = true;
                            currentLeg.PilotBookId = this.log.Id;
                            currentLeg.update();
                            return;
                        }
                    }
                }
                else if (this.lastWaypointDate.AddSeconds(20) < DateTime.Now)
                {
                    this.log.AddWaypoint(aircraft.Location, aircraft.Altitude);
                    this.lastWaypointDate = DateTime.Now;
                }
            }
        }
    }
}
