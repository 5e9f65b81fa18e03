/*
 * Drives the main window: it relays user actions to the application controller, writes settings
 * changes through the controller's Settings and P2atcSettings, and reads settings back.
 * StartSimconnect spawns a background loop that asks the view to connect every five seconds.
 * Setting readers build a new Settings rather than using the controller's copy, while writers
 * change the controller's copy and save it at once.
 */
using System.Threading;

namespace DalviVio.Presentation
{
    public class ViewMainPresenter : IViewMainPresenter
    {
        #region Private variables
        private readonly IViewMain _view;
        private readonly IApplicationController _appController;

        #endregion

        #region Constructor

        public ViewMainPresenter(IViewMain view, IApplicationController appController)
        {
            _view = view;
            _appController = appController;

            // Back-reference so the view can call this presenter; the view must be non-null.
            _view.Presenter = this;
        }

        #endregion

        public IViewMain View => _view;

        public void Init()
        {
            _appController.Init();
        }

        public void StartSimconnect()
        {
            // The reconnect loop never returns, so it runs on its own thread to keep the caller
            // free; as a background thread it ends with the program.
            Thread simconnectThread = new Thread(StartSimconnectThread);
            simconnectThread.IsBackground = true;
            simconnectThread.Start();
        }

        private void StartSimconnectThread()
        {
            // Calls Connect every 5000 ms for as long as the program runs; the loop has no exit
            // condition and does not check IsConnected first.
            while (true)
            {
                _view.Connect(_appController);
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Not part of IViewMainPresenter, so only callers holding the concrete class reach it; it
        /// passes straight to the view.
        /// </summary>
        public void PushSimConnectValue(string simvar, string unit, double value)
        {
            _view.PushScValue(simvar, unit, value);
        }

        /// <summary>
        /// Answers from the view's own IsConnected, not from the controller's
        /// IsSimconnectConnected.
        /// </summary>
        public bool IsSimconnectRunning()
        {
            return _view.IsConnected();
        }

        public void ResetTabs()
        {
            _view.ResetTabs();
        }

        public void ToggleServer()
        {
            _appController.ToggleServer();
        }

        public void ShowDocumentManager()
        {
            _appController.ShowDocumentManager();
        }

        public int GetPdfQuality()
        {
            // A fresh Settings instance, so the value is whatever that instance holds after
            // construction, not read from _appController.Settings.
            Core.Model.Settings settings = new Core.Model.Settings();
            return settings.PdfQuality;
        }

        public void ChangePdfQualitySetting(int quality)
        {
            // When the controller has no Settings the change is silently dropped; otherwise it is
            // saved at once, and the other setters below follow the same pattern.
            if(_appController.Settings != null)
            {
                _appController.Settings.PdfQuality = quality;
                _appController.Settings.Save();
            }
        }

        public void SetPlnFileDirectory(string selectedPath)
        {
            if(_appController.Settings != null)
            {
                _appController.Settings.FplFolder = selectedPath;
                _appController.Settings.Save();
            }
        }

        public string GetPlnFolder()
        {
            Core.Model.Settings settings = new Core.Model.Settings();
            return settings.FplFolder;
        }

        public void ChangeAutoStart(bool autoStart)
        {
            if(_appController.Settings != null)
            {
                _appController.Settings.AutoStartServer = autoStart;
                _appController.Settings.Save();
            }
        }

        public bool GetAutoStart()
        {
            Core.Model.Settings settings = new Core.Model.Settings();
            return settings.AutoStartServer;
        }

        public string GetCommunityFolder()
        {
            Core.Model.Settings settings = new Core.Model.Settings();
            return settings.CommunityFolder;
        }

        public void SetCommunityDirectory(string selectedPath)
        {
            if (_appController.Settings != null)
            {
                _appController.Settings.CommunityFolder = selectedPath;
                _appController.Settings.Save();
            }
        }

        public void ChangeP2AtcSettings(bool enabled, string filePath, bool atc, bool pilot, bool suggested)
        {
            // If P2atcSettings is null nothing is stored and no monitor starts.
            if(_appController.P2atcSettings != null)
            {
                bool justEnabled = false;
                // True only when transcripts go from disabled to enabled.
                if(!_appController.P2atcSettings.Enabled && enabled)
                {
                    justEnabled = true;
                }
                // Enabled must be overwritten only after justEnabled is computed; reversed, the
                // check would read the new value and the monitor would never start. Example:
                // stored false, enabled true gives justEnabled true; stored true, enabled true
                // gives false.
                _appController.P2atcSettings.Enabled = enabled;
                _appController.P2atcSettings.FilePath = filePath;
                _appController.P2atcSettings.Atc = atc;
                _appController.P2atcSettings.Pilot = pilot;
                _appController.P2atcSettings.Suggested = suggested;
                _appController.P2atcSettings.Save();
                // The monitor starts only after Save, and only on a false-to-true change; turning
                // transcripts off does not call into the monitor here.
                if (justEnabled)
                {
                    _appController.StartP2AtcMonitor();
                }
            }
        }

        /// <summary>
        /// Like the other readers, this builds a new Settings instead of asking the controller.
        /// </summary>
        public bool GetStartMinimized()
        {
            Core.Model.Settings settings = new Core.Model.Settings();
            return settings.Minimized;
        }

        public bool GetExitWithMsfs()
        {
            Core.Model.Settings settings = new Core.Model.Settings();
            return settings.ExitWithMsfs;
        }

        public void ChangeMinimizedStart(bool startMinimized)
        {
            if (_appController.Settings != null)
            {
                _appController.Settings.Minimized = startMinimized;
                _appController.Settings.Save();
            }
        }

        public void ChangeExitWithMsfs(bool exitWithMsfs)
        {
            if (_appController.Settings != null)
            {
                _appController.Settings.ExitWithMsfs = exitWithMsfs;
                _appController.Settings.Save();
            }
        }
    }
}
