/*
 * Central controller that the main window hands itself to. Init checks for a second running copy,
 * loads settings, shows the setup wizard and any update dialogs, then builds the presenters and
 * the web server and starts SimConnect. SimConnect callbacks feed aircraft and weather state into
 * a FlightController, which exists only after the connected callback has run. The controller also
 * toggles the local HTTP server and shows a modal progress dialog while PDFs are converted on a
 * background task. It polls P2ATC messages on a worker thread and checks teleport requests before
 * passing them to the view.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using DalviVio.Core;
using DalviVio.Core.Class.Model;
using DalviVio.Core.Class.Util;
using DalviVio.Core.Data;
using DalviVio.Core.Enum;
using DalviVio.Core.Model;
using DalviVio.Core.Util;
using DalviVio.Presentation.IPresenter;
using DalviVio.Presentation;
using DalviVio.Presentation.IView;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DalviVio.Class
{
    class ApplicationController : IApplicationController
    {

        private IViewMain _view;
        private IViewMainPresenter _presenter;
        private IViewDocumentManager _docManagerView;
        private IViewDocumentManagerPresenter _docManagerPresenter;
        /// <summary>
        /// Replaced on each multi-file upload; SetDownloadState writes to whichever dialog is
        /// current, so conversion progress lands in the newest dialog.
        /// </summary>
        private ViewUpload _uploadView;
        private HTTPServer webServer;
        private Leg currentLeg = null;
        private int currentSegment = 0;
        private Settings settings = null;
        private P2AtcSetting p2atcSettings = null;
        private FlightController flightController = null;
        public Aircraft aircraft = new Aircraft();
        private MSFSPad pad = new MSFSPad();
        private Weather weather = new Weather();
        private List<Waypoint> waypoints = new List<Waypoint>();
        private List<Segment> segments = new List<Segment>();
        private List<int> ids = new List<int>();
        /// <summary>
        /// Kept so that StartP2AtcMonitor starts a new poller only when none is alive.
        /// </summary>
        private Thread p2atcThread = null;

        public ApplicationController(ViewMain view)
        {
            _view = view;
            _docManagerView = new ViewDocumentManager();
            _uploadView = new ViewUpload();
        }

        public Aircraft Aircraft { get => aircraft; }
        public MSFSPad Pad { get => pad; }
        public Weather Weather { get => weather; }
        public List<Waypoint> Waypoints { get => waypoints; set => waypoints = value; }
        public List<Segment> Segments { get => segments; set => segments = value; }
        public Leg CurrentLeg { get => currentLeg; set => currentLeg = value; }
        public int CurrentSegment { get => currentSegment; set => currentSegment = value; }
        public Settings Settings => settings;
        public P2AtcSetting P2atcSettings => p2atcSettings;
        public List<int> Ids => ids;

        public void Init()
        {
            // GetProcessesByName counts this process too, so a count above one means another copy
            // is running.
            int numberOfProcesses = Process.GetProcessesByName("DalviVio").Count();
            if (numberOfProcesses > 1)
            {
                ViewDialogue viewDialogue = new ViewDialogue("Already running", "Another DalviVio Instance is running, DalviVio.exe will exit now.", "OK", false, "Cancel");
                viewDialogue.ShowDialog();
                _view.ShutdownDalviVio();
            }
            Msfs.Init();
            settings = new Settings();
            p2atcSettings = new P2AtcSetting();

            // Start the P2ATC FP file monitor
            if (p2atcSettings.Enabled)
            {
                StartP2AtcMonitor();
            }
            // The wizard opens when either folder setting is empty, navdata has not been imported,
            // or the simulator add-on is missing.
            if (settings.CommunityFolder == "" || settings.FplFolder == "" || !settings.NavdataImported || !Msfs.AddonInstalled)
            {
                ViewWizard viewWizard = new ViewWizard(settings);
                viewWizard.ShowDialog();
            }

            Updater updater = new Updater();

            // Each available update gets its own modal dialog, shown one after another before the
            // main presenter exists.
            List<ProductVersion> availableUpdates = updater.checkUpdates();

            foreach (ProductVersion pv in availableUpdates)
            {
                ViewUpdate viewUpdate = new ViewUpdate(pv);
                viewUpdate.ShowDialog();
            }
            _presenter = new ViewMainPresenter(_view, this);
            _docManagerPresenter = new Presentation.Presenter.ViewDocumentManagerPresenter(_docManagerView, this);
            webServer = new HTTPServer(this);
            // The pad counts as configured only once navdata is imported, and the PDF render
            // quality set here applies to all later conversions.
            pad.Configured = settings.NavdataImported;
            WebDownloader.Quality = settings.PdfQuality;
            _presenter.StartSimconnect();
            aircraft = new Aircraft();
        }

        public void ToggleServer()
        {


            // Status is reported only when ServerRunning actually changed, so a failed Start or
            // Stop leaves the view's indicator as it was.
            if (webServer.ServerRunning == false)
            {
                webServer.Start(18086);
                if (webServer.ServerRunning == true)
                {
                    _view.ServerStatusChanged(true);
                }
            }
            else
            {
                webServer.Stop();
                if (webServer.ServerRunning == false)
                {
                    _view.ServerStatusChanged(false);
                }
            }
        }

        public void ChangeServerStatus(bool running)
        {
            _view.ServerStatusChanged(running);
        }
        public void SetDownloadState(int percent)
        {
            _uploadView.DownloadState = percent;
        }

        public void ConnectToSimconnect()
        {
            _view.Connect(this);
        }

        public bool IsSimconnectConnected()
        {
            return _view.IsConnected();
        }

        public void SimconnectConnected()
        {
            _view.SimconnectStatusChanged(true);
            Log.AddLog(new Log("Connected to Simconnect", ELogType.ALERT));
            // Now that we're connected do anything we need
            flightController = new FlightController();

        }

        /// <summary>
        /// Relies on SimconnectConnected having created flightController first; the leg evaluated
        /// is whatever CurrentLeg was last set to.
        /// </summary>
        public void SimconnectUpdate(SimconnectData scData)
        {
            aircraft.Update(scData);
            weather.Update(scData);
            flightController.Evaluate(aircraft, currentLeg, weather);
        }

        public void SimObjectUpdate(Location simObjectLocation)
        {

        }

        public void SimconnectDisconnect()
        {
            _view.SimconnectStatusChanged(false);
            // Fresh Aircraft and Weather objects drop the last simulator values, so nothing from
            // the old session is evaluated after a reconnect.
            aircraft = new Aircraft();
            weather = new Weather();
            Log.AddLog(new Log("Simconnect Disconnected", ELogType.ALERT));
            if (settings.ExitWithMsfs)
            {
                // Runs on its own thread because ExitDalviVio loops with sleeps until SimConnect
                // reconnects or the simulator is gone.
                Thread thread = new Thread(ExitDalviVio);
                thread.Start();
            }
        }

        /// <summary>
        /// Polls every 100 ms while disconnected and asks the view to shut down once neither
        /// simulator process name is found; a reconnect ends the loop without exiting.
        /// </summary>
        public void ExitDalviVio()
        {
            while (_view.IsConnected() == false)
            {
                if (Process.GetProcessesByName("FlightSimulator").Length == 0 && Process.GetProcessesByName("Microsoft Flight Simulator").Length == 0)
                {

                    _view.ShutdownDalviVio();
                }
                Thread.Sleep(100);
            }
        }
        public void UploadMultiplePdf(string[] fileNames, string path)
        {
            _uploadView = new ViewUpload();
            // Conversion runs on a task so the modal ShowDialog below can show progress; the
            // private overload calls DownloadEnd on the form once every file is done.
            Task task = new Task(() => UploadMultiplePdf(fileNames, _uploadView, path));
            task.Start();
            // On OK the dialog is closed and the document manager list is refreshed so that the
            // new documents appear.
            if (_uploadView.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _uploadView.Close();
                _docManagerPresenter.Refresh();
            }

        }

        private void UploadMultiplePdf(string[] fileNames, ViewUpload form, string path = null)
        {
            for (int i = 0; i < fileNames.Length; i++)
            {
                string fileName = fileNames[i];
                // Strips folders and a '.pdf' in any letter case, e.g. 'C:\charts\Apron.PDF' with
                // path 'KSEA' becomes 'KSEA\Apron', the subfolder created under documents.
                string title = System.Text.RegularExpressions.Regex.Replace(fileName.Split('\\', '/').Last(), "\\.pdf", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (path != null)
                {
                    title = path + "\\" + title;
                }
                form.UploadedFile = title;
                // delete is false, so the user's source PDF stays in place; passing this routes
                // progress through SetDownloadState.
                WebDownloader.ConvertPdfToImages(fileName, title, false, this);
                // Corrupted is a shared static flag, so it is reset after reporting to keep one
                // bad file from marking the files after it.
                if (WebDownloader.Corrupted == true)
                {
                    _uploadView.UploadedFile = "The file is corrupted";
                    _uploadView.DownloadState = 0;
                    WebDownloader.Corrupted = false;
                }
            }
            form.DownloadEnd();
        }

        public void ShowDocumentManager()
        {
            _docManagerView = new ViewDocumentManager();
            _docManagerPresenter = new Presentation.Presenter.ViewDocumentManagerPresenter(_docManagerView, this);
            _docManagerView.Show();
        }

        public void PortInUse()
        {
            ViewDialogue viewDialogue = new ViewDialogue("Network error", "Another application is running on port 18086. Check you don't have any other instance of dalvivio already running.", "OK", false, "Cancel");
            viewDialogue.ShowDialog();
        }

        public void StartP2AtcMonitor()
        {
            // A missing P2ATC file turns the feature off and saves that choice, instead of
            // starting a thread with nothing to read.
            if (File.Exists(p2atcSettings.FilePath))
            {
                // A new thread starts only when none exists or the previous one has ended, so no
                // second poller runs alongside a live one.
                if (p2atcThread == null)
                {
                    p2atcThread = new Thread(getAtcMessages);
                    p2atcThread.Start();
                }
                else if (p2atcThread.IsAlive == false)
                {
                    p2atcThread = new Thread(getAtcMessages);
                    p2atcThread.Start();
                }
            }
            else
            {
                p2atcSettings.Enabled = false;
                p2atcSettings.Save();
            }
        }

        void getAtcMessages()
        {
            // Reads and logs messages every 5 seconds; setting Enabled to false stops the loop
            // after the current sleep.
            while (p2atcSettings.Enabled)
            {
                List<P2AtcMessage> p2atcMessages = P2AtcReader.Read(p2atcSettings);
                foreach (P2AtcMessage atcMessage in p2atcMessages)
                {
                    Log.AddLog(atcMessage.ToLog());
                }
                Thread.Sleep(5000);
            }
        }
        /// <summary>
        /// Returns false without moving the aircraft in two cases: an AGL target of exactly 0 ft
        /// while slew is off, or any positive altitude while slew is on and the aircraft is on the
        /// ground. Otherwise the altitude is raised by CgAlt, a missing heading falls back to the
        /// current one, and the heading is sent in radians. For example, alt 500 with agl false and
        /// slew off goes to the view as 500 + CgAlt.
        /// </summary>
        public bool TeleportAircraft(double lat, double lon, double alt, bool agl = false, double? heading = null)
        {
            // Check if we're trying to go agl without slew mode enabled and with 0ft
            if (!aircraft.SlewActive && agl == true && alt == 0)
            {
                return false;
            }
            // Check if we're trying to go above 0 ft with slew mode enabled while on the ground.
            if (alt > 0 && aircraft.SlewActive && aircraft.OnGround)
            {
                return false;
            }
            if (heading == null)
            {
                heading = aircraft.Heading;
            }
            _view.Teleport(lat, lon, alt + aircraft.CgAlt, agl, Geolocation.ToRadians((double)heading));
            return true;
        }
    }
}
