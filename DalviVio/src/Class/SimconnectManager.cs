using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DalviVio.Core.Enum;
using DalviVio.Presentation;
using Microsoft.FlightSimulator.SimConnect;
using DalviVio.Core.Data;

namespace DalviVio.Class
{
    /// <summary>
    /// Manages simconnect request and data management.
    /// </summary>
    public class SimconnectManager
    {
        /// <summary>
        /// Window message id handed to SimConnect. The form's message loop must pass this same id
        /// on to ReceiveMessage, or no SimConnect callback ever runs.
        /// </summary>
        internal const int WM_USER_SIMCONNECT = 0x0402;

        /// <summary>
        /// Every spawned-object id starts as the user aircraft id and is only replaced when
        /// SimConnect reports the assigned id for that object's spawn request.
        /// </summary>
        private uint TruckID = SimConnect.SIMCONNECT_OBJECT_ID_USER;
        private uint BannerID = SimConnect.SIMCONNECT_OBJECT_ID_USER;
        private uint Smoke1ID = SimConnect.SIMCONNECT_OBJECT_ID_USER;
        private uint Smoke2ID = SimConnect.SIMCONNECT_OBJECT_ID_USER;
        private uint Smoke3ID = SimConnect.SIMCONNECT_OBJECT_ID_USER;
        private uint Smoke4ID = SimConnect.SIMCONNECT_OBJECT_ID_USER;
        private uint Smoke5ID = SimConnect.SIMCONNECT_OBJECT_ID_USER;
        private uint WaterID = SimConnect.SIMCONNECT_OBJECT_ID_USER;
        /// <summary>
        /// Start point of the truck route. It stays at (0, 0) unless set elsewhere, and both
        /// waypoints are built relative to it.
        /// </summary>
        private DalviVio.Core.Location waypointLocation = new Core.Location(0, 0);
        /// <summary>
        /// Last known position of the truck, filled one coordinate per reply.
        /// </summary>
        private DalviVio.Core.Location truckLocation = new Core.Location(0, 0);

        /// <summary>
        /// ID that define the data set.
        /// </summary>
        public enum DATA_DEFINE_ID
        {
            /// <summary>
            /// These values are sent to SimConnect as raw ids, so they must not collide with the
            /// DEFINITIONS values, which start at 0.
            /// </summary>
            DEFINITION1 = 8888,
            DEFINITIONMOVINGOBJECTLAT = 8889,
            DEFINITIONMOVINGOBJECTLON = 8890
        }

        /// <summary>
        /// Structure list
        /// </summary>
        private enum DATA_REQUESTS
        {
            REQUEST_1,
        };

        /// <summary>
        /// ID that define the request.
        /// </summary>
        public enum DATA_REQUEST_ID
        {
            /// <summary>
            /// Compared against dwRequestID in SimConnect_OnRecvSimobjectData, so a change here
            /// must keep the two in step.
            /// </summary>
            REQUEST_1 = 10000,
            REQUEST_2 = 10001
        }

        /// <summary>
        /// Simconnect data definition
        /// </summary>
        private enum DEFINITIONS
        {
            scData,
            push,
            StructPlaneMSL,
            StructPlaneAGL
        }

        /// <summary>
        /// Pack = 1 with sequential layout makes this six FLOAT64 values back to back (48 bytes).
        /// The field order must match the StructPlaneAGL AddToDataDefinition calls in
        /// initDataRequest.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StructPlaneAGL
        {
            public double latitude, longitude, altitude, heading, bank, pitch;
        };

        /// <summary>
        /// Same 48-byte layout as StructPlaneAGL. The third field here is read as altitude above
        /// sea level, not above ground.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StructPlaneMSL
        {
            public double latitude, longitude, altitude, heading, bank, pitch;
        };

        private enum EVENTID
        {
            text
        };

        public enum SIMCONNECT_WAYPOINT_FLAGS
        {
            //! Specifies the waypoint has a requested speed value.
            /** This is required if you want the aircraft to slow down or speed up */
            SIMCONNECT_WAYPOINT_SPEED_REQUESTED = 0x04,
            //! Specifies the waypoint has a requested throttle value.
            /** This is required if you want the aircraft throttle to change */
            SIMCONNECT_WAYPOINT_THROTTLE_REQUESTED = 0x08,
            //! Specifies SimConnect needs to compute a value for the vertical speed so that the waypoint altitude is reached at the desired time
            SIMCONNECT_WAYPOINT_COMPUTE_VERTICAL_SPEED = 0x10,
            //! Specifies the Altitude coordinate is ABOVE GROUND LEVEL
            SIMCONNECT_WAYPOINT_ALTITUDE_IS_AGL = 0x20,
            //! Specifies the waypoint is on the ground.
            /** This flag is useful if you want to land or take off with the aircraft. For example if you create a flight plan with waypoints all with the SIMCONNECT_WAYPOINT_ON_GROUND flag and a final waypoint with the SIMCONNECT_WAYPOINT_ON_GROUND and SIMCONNECT_WAYPOINT_REVERSE the aircraft will land and go backwards */
            SIMCONNECT_WAYPOINT_ON_GROUND = 0x100000,
            //! Specifies the aircraft will go backwards to the waypoint until this waypoint is reached, in which case the aircraft will resume going forwards along the flight plan.
            /** \note The waypoint must be marked with the SIMCONNECT_WAYPOINT_ON_GROUND flag*/
            SIMCONNECT_WAYPOINT_REVERSE = 0x200000,
            //! Specifies that the aircraft will follow the flight plan from the waypoint it is headed towards all the way to the waypoint and then back through the flight plan to the first waypoint where it will stop.
            /** \note The waypoint may have a normal flag or a speed flag. It will not use any other flags and may not be marked as SIMCONNECT_WAYPOINT_ON_GROUND */
            SIMCONNECT_WAYPOINT_WRAP_TO_FIRST = 0x400000
        };

        public bool Connected = false;
        private Microsoft.FlightSimulator.SimConnect.SimConnect mySimConnect = null;
        private Timer timer = null;
        private IApplicationController _appController;

        /// <summary>
        /// Sets the application controller.
        /// </summary>
        public IApplicationController AppController { set { if (_appController == null) _appController = value; } }

        /// <summary>
        /// Data from simconnect
        /// </summary>
        public SimconnectData scData = new SimconnectData();

        /// <summary>
        /// Is the simconnect instantiation null or not.
        /// </summary>
        /// <returns>True or false</returns>
        public bool IsNull()
        {
            if (mySimConnect == null) return true;
            else return false;
        }

        /// <summary>
        /// Init the data request.
        /// </summary>
        private void initDataRequest()
        {
            try
            {
                mySimConnect.OnRecvOpen += new Microsoft.FlightSimulator.SimConnect.SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                mySimConnect.OnRecvQuit += new Microsoft.FlightSimulator.SimConnect.SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                mySimConnect.OnRecvException += new Microsoft.FlightSimulator.SimConnect.SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);

                // scData
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // The order and types of these entries must match the field order of
                // SimconnectData, with TITLE as a 256-byte string first. A reordered or extra line
                // shifts every later field.
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "PLANE LATITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "PLANE LONGITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "SURFACE RELATIVE GROUND SPEED", "Knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "PLANE ALT ABOVE GROUND", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "PLANE ALTITUDE", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "VERTICAL SPEED", "Feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "PLANE HEADING DEGREES MAGNETIC", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "PLANE HEADING DEGREES TRUE", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "AIRSPEED INDICATED", "Knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "AMBIENT WIND VELOCITY", "Knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "AMBIENT WIND DIRECTION", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "SEA LEVEL PRESSURE", "Millibars", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "AMBIENT VISIBILITY", "Meters", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "AMBIENT TEMPERATURE", "Celsius", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "STATIC CG TO GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                mySimConnect.AddToDataDefinition(DEFINITIONS.scData, "IS SLEW ACTIVE", "Bool", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // StructPlaneMSL
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneMSL, "PLANE LATITUDE", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneMSL, "PLANE LONGITUDE", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneMSL, "PLANE ALTITUDE", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneMSL, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneMSL, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneMSL, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // StructPlaneAGL
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneAGL, "PLANE LATITUDE", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneAGL, "PLANE LONGITUDE", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneAGL, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneAGL, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneAGL, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                mySimConnect.AddToDataDefinition(DEFINITIONS.StructPlaneAGL, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // scData
                mySimConnect.RegisterDataDefineStruct<SimconnectData>(DEFINITIONS.scData);

                // The data handlers are attached after the definitions exist. Replies only arrive
                // through ReceiveMessage, and that only runs once the timer starts in Init.
                mySimConnect.OnRecvSimobjectDataBytype += new Microsoft.FlightSimulator.SimConnect.SimConnect.RecvSimobjectDataBytypeEventHandler(simconnect_OnRecvSimobjectDataBytype);
                mySimConnect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(SimConnect_OnRecvSimobjectData);
                mySimConnect.OnRecvAssignedObjectId += new SimConnect.RecvAssignedObjectIdEventHandler(SimConnect_OnRecvAssignedObjectId);
            }
            catch (COMException ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Connect the DalviVio plugin and the simulator by running the app controller.
        /// </summary>
        /// <param name="sender">Objet recepting request.</param>
        /// <param name="data">Informations about the connection.</param>
        void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            // Connected becomes true only here, when the simulator confirms the link, not when the
            // SimConnect object is created.
            Connected = true;
            _appController.SimconnectConnected();
        }

        /// <summary>
        /// Close the connection when the simulator has quit.
        /// </summary>
        /// <param name="sender">Objet recepting request.</param>
        /// <param name="data">Informations about the connection.</param>
        void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            // closeConnection does nothing once mySimConnect is null, so the next two lines still
            // stop polling and clear the flag in that case.
            closeConnection();
            timer.Enabled = false;
            Connected = false;
        }

        /// <summary>
        /// Manage the exception that can occured after a request to simconnect.
        /// </summary>
        /// <param name="sender">Objet recepting request.</param>
        /// <param name="data">Informations about the exception.</param>
        void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
        }

        /// <summary>
        /// Manage the data requested about the simulator. 
        /// </summary>
        /// <param name="sender">Objet recepting request.</param>
        /// <param name="data">Requested data.</param>
        void simconnect_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            // DATA_REQUESTS.REQUEST_1 is 0, the same id Request uses for the user aircraft poll.
            // Any other id falls through to the log line.
            if (data.dwRequestID == (uint)DATA_REQUESTS.REQUEST_1)
            {
                var simconnectData = (SimconnectData)data.dwData[0];
                _appController.SimconnectUpdate(simconnectData);
            }
            else
            {
                System.Console.WriteLine("Unknown request ID: " + data.dwRequestID);
            }
        }

        /// <summary>
        /// Manage the data requested about objet. 
        /// </summary>
        /// <param name="sender">Objet recepting request.</param>
        /// <param name="data">Requested data.</param>
        void SimConnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            // Each reply carries only one coordinate, either latitude (request 10000) or longitude
            // (request 10001). truckLocation keeps the other one from the last reply.
            if (data.dwRequestID == (uint)DATA_REQUEST_ID.REQUEST_1)
            {
                truckLocation.Latitude = (double)data.dwData[0];
            }
            else if (data.dwRequestID == (uint)DATA_REQUEST_ID.REQUEST_2)
            {
                truckLocation.Longitude = (double)data.dwData[0];
            }

            _appController.SimObjectUpdate(truckLocation);
        }

        /// <summary>
        /// Manage the event that can occured during the simulation. 
        /// </summary>
        /// <param name="sender">Objet recepting request.</param>
        /// <param name="assignedObject">The object id given to a spawn request.</param>
        void SimConnect_OnRecvAssignedObjectId(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID assignedObject)
        {
            uint requestId = assignedObject.dwRequestID;

            // These must be the same request ids used when the objects were spawned, since the
            // assigned-object reply is matched only by its request id.
            int firefightertruckID = (int)EDATA_REQUEST_ID.FirefighterTruck;
            int firefightertruckfloatID = (int)EDATA_REQUEST_ID.FirefighterTruckFloat;
            int bannerID = (int)EDATA_REQUEST_ID.Banner;
            int smoke1ID = (int)EDATA_REQUEST_ID.Smoke1;
            int smoke2ID = (int)EDATA_REQUEST_ID.Smoke2;
            int smoke3ID = (int)EDATA_REQUEST_ID.Smoke3;
            int smoke4ID = (int)EDATA_REQUEST_ID.Smoke4;
            int smoke5ID = (int)EDATA_REQUEST_ID.Smoke5;
            int waterID = (int)EDATA_REQUEST_ID.Water;

            // At most one branch of this chain matches. The truck ids are handled separately below
            // because they also start tracking and routing.
            if (requestId == bannerID)
            {
                BannerID = assignedObject.dwObjectID;               
            }
            else if (requestId == smoke1ID)
            {
                Smoke1ID = assignedObject.dwObjectID;
            }
            else if (requestId == smoke2ID)
            {
                Smoke2ID = assignedObject.dwObjectID;
            }
            else if (requestId == smoke3ID)
            {
                Smoke3ID = assignedObject.dwObjectID;
            }
            else if (requestId == smoke4ID)
            {
                Smoke4ID = assignedObject.dwObjectID;
            }
            else if (requestId == smoke5ID)
            {
                Smoke5ID = assignedObject.dwObjectID;
            }
            else if (requestId == waterID)
            {
                WaterID = assignedObject.dwObjectID;
            }

            // Both truck kinds share tracking and route setup. Only the speeds and the second
            // waypoint's offset differ.
            if ((requestId == firefightertruckID) || (requestId == firefightertruckfloatID))
            {
                TruckID = assignedObject.dwObjectID;

                // Latitude and longitude are polled once per second as two separate requests,
                // which is why each reply fills only one coordinate.
                mySimConnect.RequestDataOnSimObject(DATA_REQUEST_ID.REQUEST_1, DATA_DEFINE_ID.DEFINITIONMOVINGOBJECTLAT, TruckID, SIMCONNECT_PERIOD.SECOND, 0, 0, 0, 0);
                mySimConnect.RequestDataOnSimObject(DATA_REQUEST_ID.REQUEST_2, DATA_DEFINE_ID.DEFINITIONMOVINGOBJECTLON, TruckID, SIMCONNECT_PERIOD.SECOND, 0, 0, 0, 0);

                // Two-waypoint route: the first waypoint is at waypointLocation, the second is
                // offset from it. All fields not set here stay at 0.
                SIMCONNECT_DATA_WAYPOINT[] waypoints = new SIMCONNECT_DATA_WAYPOINT[2];
                waypoints[0].Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.SIMCONNECT_WAYPOINT_SPEED_REQUESTED;
                waypoints[0].Altitude =  500 ;
                waypoints[0].Latitude = waypointLocation.Latitude ;
                waypoints[0].Longitude = waypointLocation.Longitude;
                waypoints[0].percentThrottle = 100;

                // WRAP_TO_FIRST, per the flag's own note, sends the object back through the plan
                // to the first waypoint, where it stops. The note also says such a waypoint may
                // not be marked ON_GROUND.
                waypoints[1].Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SIMCONNECT_WAYPOINT_SPEED_REQUESTED|SIMCONNECT_WAYPOINT_FLAGS.SIMCONNECT_WAYPOINT_WRAP_TO_FIRST);
                waypoints[1].Altitude = 3000;
                waypoints[1].ktsSpeed = 130;
                waypoints[1].percentThrottle = 100;

                if (requestId == firefightertruckID)
                {
                    waypoints[0].ktsSpeed = 75;

                    // A 0.002 degree latitude offset is roughly 0.002 × 111 km ≈ 220 m due north
                    // of the start point.
                    waypoints[1].Latitude = waypointLocation.Latitude + 0.002;
                    waypoints[1].Longitude = waypointLocation.Longitude;
                    waypoints[1].ktsSpeed = 75;

                }
                else if (requestId == firefightertruckfloatID)
                {
                    waypoints[0].ktsSpeed = 20;

                    // A 0.2 degree offset on both axes is roughly 22 km north, plus an eastward
                    // shift that shrinks with the cosine of the latitude.
                    waypoints[1].Latitude = waypointLocation.Latitude + 0.2;
                    waypoints[1].Longitude = waypointLocation.Longitude +0.2;
                    waypoints[1].ktsSpeed = 20;
                }

                waypoints[1].Altitude = 3000;
                waypoints[1].percentThrottle = 100; ;

                // SetDataOnSimObject takes the waypoint array as an object array, so each struct
                // is boxed into objData in order.
                object[] objData = new object[waypoints.Length];
                waypoints.CopyTo(objData, 0);

                // Set the waypoints for the AI object
                mySimConnect.SetDataOnSimObject(DATA_DEFINE_ID.DEFINITION1, TruckID, SIMCONNECT_DATA_SET_FLAG.DEFAULT, objData);  
            }           
        }

        /// <summary>
        /// Close connection with the simulator.
        /// </summary>
        private void closeConnection()
        {
            if (mySimConnect != null)
            {
                // mySimConnect is disposed first and then nulled, so IsNull reports true and
                // Request stops polling. A second call finds null and does nothing.
                mySimConnect.Dispose();
                mySimConnect = null;
                timer.Enabled = false;
                Connected = false;
                // The controller is notified only when a live connection was actually closed.
                _appController.SimconnectDisconnect();
            }
        }

        /// <summary>
        /// Init simconnect.
        /// </summary>
        /// <param name="windowHandle">Handle of the form whose message loop forwards WM_USER_SIMCONNECT.</param>
        /// <param name="requestTimer">Timer</param>
        public void Init(IntPtr windowHandle, Timer requestTimer)
        {
            timer = requestTimer;
            // The handle must belong to the window whose message loop forwards WM_USER_SIMCONNECT.
            // "DalviVio" is the client name shown to the simulator.
            mySimConnect = new SimConnect("DalviVio", windowHandle, WM_USER_SIMCONNECT, null, 0);
            // Definitions and handlers are registered before the timer starts, so the first
            // Request already finds DEFINITIONS.scData.
            initDataRequest();
            timer.Enabled = true;
        }

        /// <summary>
        /// Recieve message.
        /// </summary>
        public void ReceiveMessage()
        {
            try
            {
                // All registered callbacks run inside this call, on the caller's thread. Any
                // exception from them or from SimConnect is discarded here.
                mySimConnect.ReceiveMessage();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Start the request to simconnect
        /// </summary>
        public void Request()
        {
            if (mySimConnect != null)
            {
                try
                {
                    // A radius of 0 with the USER object type returns only the user aircraft. Each
                    // call is a single reply, so the timer supplies the repeated updates.
                    mySimConnect.RequestDataOnSimObjectType(DATA_REQUESTS.REQUEST_1, DEFINITIONS.scData, 0, SIMCONNECT_SIMOBJECT_TYPE.USER);
                }
                catch (Exception)
                {
                    // Any failure here drops the whole connection and tells the controller through
                    // closeConnection.
                    closeConnection();
                }
            }
        }

        /// <summary>
        /// Close simconnect connection.
        /// </summary>
        public void CloseConnection()
        {
            closeConnection();
        }

        /// <summary>
        /// Push a variable to the simconnect.
        /// </summary>
        /// <param name="simvar">Simulation variable to modify.</param>
        /// <param name="unit">Unit of the simulation variable.</param>
        /// <param name="value">New value of the variable.</param>
        public void PushValue(String simvar, String unit, Double value)
        {
            // The push definition is built, used and cleared on every call, so it always holds
            // exactly one variable that matches the single double being sent. Without the clear,
            // variables would pile up across calls.
            mySimConnect.AddToDataDefinition(DEFINITIONS.push, simvar, unit, SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
            mySimConnect.SetDataOnSimObject(DEFINITIONS.push, SimConnect.SIMCONNECT_OBJECT_ID_USER, 0, value);
            mySimConnect.ClearDataDefinition(DEFINITIONS.push);
        }

        /// <summary>
        /// Update latitude and longitude of the aircraft.
        /// </summary>
        /// <param name="lat">New latitude.</param>
        /// <param name="lon">New longitude</param>
        /// <param name="altitude">Altitude.</param>
        /// <param name="agl">Agl mesure or not.</param>
        /// <param name="heading">Heading.</param>
        public void Teleport(Double lat, Double lon, Double altitude, Boolean agl, Double heading)
        {
            // agl chooses which definition is written. The AGL one sets PLANE ALT ABOVE GROUND and
            // the MSL one sets PLANE ALTITUDE. Heading is sent in radians under both definitions.
            if (agl)
            {
                StructPlaneAGL location = new StructPlaneAGL();
                location.latitude = lat;
                location.longitude = lon;
                location.altitude = altitude;
                location.heading = heading;
                // Bank and pitch are forced to 0, so the aircraft always arrives level whatever
                // its attitude was before.
                location.bank = 0;
                location.pitch = 0;
                mySimConnect.SetDataOnSimObject(DEFINITIONS.StructPlaneAGL, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, location);
            }
            else
            {
                StructPlaneMSL location = new StructPlaneMSL();
                location.latitude = lat;
                location.longitude = lon;
                location.altitude = altitude;
                location.heading = heading;
                location.bank = 0;
                location.pitch = 0;
                mySimConnect.SetDataOnSimObject(DEFINITIONS.StructPlaneMSL, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, location);
            }
        }
    }
}
