/*
 * Defines the services the presenters reach through one controller: the aircraft and its server
 * status, settings, P2ATC settings, SimConnect data such as pad, weather and route legs, plus
 * connection callbacks, PDF upload and teleporting. ViewMainPresenter and
 * ViewDocumentManagerPresenter each hold one and forward user actions to it.
 */
using System.Collections.Generic;
using DalviVio.Core;
using DalviVio.Core.Class.Model;
using DalviVio.Core.Data;
using DalviVio.Core.Model;

namespace DalviVio.Presentation
{
    public interface IApplicationController
    {
        #region Aircraft
        Aircraft Aircraft { get; }

        void ChangeServerStatus(bool running);

        bool IsSimconnectConnected();

        #endregion

        Settings Settings { get; }

        P2AtcSetting P2atcSettings { get; }

        #region SimConnect

        MSFSPad Pad { get; }
        Weather Weather { get; }

        List<Waypoint> Waypoints { get; set; }
        Leg CurrentLeg { get; set; }
        List<int> Ids { get; }
        List<Segment> Segments { get; set; }
        int CurrentSegment { get; set; }

        void Init();

        void ConnectToSimconnect();

        #endregion

        void SetDownloadState(int percent);
        void ToggleServer();
        void SimconnectConnected();
        void SimconnectUpdate(SimconnectData scData);
        void SimObjectUpdate(Location simObjectLocation);

        void SimconnectDisconnect();

        void UploadMultiplePdf(string[] fileNames, string path);
        void ShowDocumentManager();
        void PortInUse();
        void StartP2AtcMonitor();

        /// <summary>
        /// agl defaults to false and heading to null, so a caller may pass just latitude, longitude
        /// and altitude.
        /// </summary>
        bool TeleportAircraft(double latitude, double longitude, double altitude, bool agl = false,
            double? heading = null);
    }
}
