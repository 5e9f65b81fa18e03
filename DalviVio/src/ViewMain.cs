/*
 * Builds the whole main window in code: a column of clickable tab panels on the left, each paired
 * with a content panel on the right, and controls wired straight to presenter calls. The presenter
 * is assigned after construction. Its setter hands it to every tab and fills the controls from the
 * stored settings. While it does so, the loading flag stops the change handlers, so filling the
 * controls writes nothing back. The SimConnect link is opened through Connect on the UI thread
 * using this window's handle. Its replies arrive through WndProc, and a one-second timer drives
 * its requests. Status updates from other threads are moved onto the UI thread by onUi, and
 * closing the window ends the process.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalviVio.Class;
using DalviVio.Core;
using DalviVio.Core.Model;
using DalviVio.CustomControls;
using DalviVio.Presentation;

namespace DalviVio
{
    /// <summary>
    /// The main window: tabs for the pad server and simulator state, the options, Pilot2ATC and
    /// the licence registration. It also holds the SimConnect link, whose replies arrive as
    /// WM_USER_SIMCONNECT messages.
    /// </summary>
    public class ViewMain : Form, IViewMain
    {
        /// <summary>
        /// This is the same blue as the dialog's yes button and is used for every action button in
        /// this window.
        /// </summary>
        private static readonly Color Blue = Color.FromArgb(58, 185, 248);
        private static readonly Font TextFont = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);

        /// <summary>
        /// Holds the four tabs in the order they are built. A tab's index decides its vertical
        /// position.
        /// </summary>
        private readonly TabPanel[] tabs;
        /// <summary>
        /// The timer ticks once per second and does nothing until a SimConnect link exists. It is
        /// handed to SimconnectManager.Init together with the window handle.
        /// </summary>
        private readonly Timer simconnectTimer = new Timer { Interval = 1000 };
        /// <summary>
        /// Stays null until Connect succeeds, and is set back to null if opening the link throws.
        /// IsConnected also checks the link's Connected flag.
        /// </summary>
        private SimconnectManager simconnect;
        private IViewMainPresenter presenter;
        /// <summary>
        /// True while code, not the user, sets control values. The check box handlers and the PDF
        /// quality handler skip their presenter calls while it is set.
        /// </summary>
        private bool loading;

        private Label serverLabel, simconnectLabel, registrationLabel;
        private Button serverButton;
        private ComboBox pdfQualityBox;
        private TextBox plnFolderBox, communityFolderBox, p2atcFileBox, emailBox, serialBox;
        private CheckBox autoStartBox, minimizedBox, exitWithMsfsBox, p2atcEnabledBox, p2atcAtcBox, p2atcPilotBox, p2atcSuggestedBox;

        public ViewMain()
        {
            BackColor = Color.FromArgb(16, 16, 16);
            ClientSize = new Size(720, 420);
            Font = TextFont;
            ForeColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "DalviVio";

            Controls.Add(new PictureBox { Image = Properties.Resources.logo_white_big, Location = new Point(10, 10), Size = new Size(180, 60), SizeMode = PictureBoxSizeMode.Zoom });
            // The panel builders assign the control fields that loadOptions reads, so loadOptions
            // can only run after this line. That holds because the presenter is only set after
            // construction.
            tabs = new[] { tab("Pad", homePanel()), tab("Options", optionsPanel()), tab("Pilot2ATC", p2atcPanel()), tab("Registration", registrationPanel()) };
            for (int i = 0; i < tabs.Length; i++)
            {
                // Tabs stack 45 px apart starting at y=80, below the logo: 80, 125, 170 and 215.
                // Each tab is 44 px tall, which leaves a 1 px gap between them.
                tabs[i].Location = new Point(0, 80 + i * 45);
                Controls.Add(tabs[i]);
                // Content panels are added to the form itself, not inside their tab, so they can
                // sit at x=200 beside the 200-wide tab column.
                Controls.Add(tabs[i].ContentPanel);
            }
            tabs[0].IsSelected = true;

            // The null-conditional call makes each tick harmless before Connect succeeds or after
            // an attempt has failed.
            simconnectTimer.Tick += (sender, e) => simconnect?.Request();
            // Any close ends the whole process through Environment.Exit, so no thread that is
            // still running keeps the program alive.
            FormClosed += (sender, e) => ShutdownDalviVio();
            // The handle is made now, on this thread, so that the reconnect thread can Invoke on it.
            CreateHandle();
        }

        /// <summary>
        /// Set by the presenter's constructor; hands the presenter to the tabs and shows the stored
        /// options.
        /// </summary>
        public IViewMainPresenter Presenter
        {
            get => presenter;
            set
            {
                // The presenter is stored before the tabs and loadOptions use it, because
                // loadOptions reads every setting through it.
                presenter = value;
                foreach (TabPanel t in tabs)
                {
                    t.SetPresenter(value);
                }
                loadOptions();
            }
        }

        #region Layout

        /// <summary>
        /// Creates a 200x44 tab with its caption and a hidden 520x420 content panel at x=200.
        /// Showing and hiding the panel is left to TabPanel.
        /// </summary>
        private TabPanel tab(string name, MyUserControl content)
        {
            TabPanel t = new TabPanel { Size = new Size(200, 44), BackColor = Color.FromArgb(50, 50, 50), Cursor = Cursors.Hand };
            CustomLabel caption = new CustomLabel { AutoSize = true, Location = new Point(20, 14), Text = name };
            t.Controls.Add(caption);
            content.Location = new Point(200, 0);
            content.Size = new Size(520, 420);
            content.BackColor = Color.FromArgb(30, 30, 30);
            content.Visible = false;
            t.ContentPanel = content;
            return t;
        }

        /// <summary>
        /// The default width of 480 fits the 520-wide content panel with a 20 px margin on each
        /// side.
        /// </summary>
        private static Label label(Control parent, string text, int x, int y, int width = 480)
        {
            Label l = new Label { Location = new Point(x, y), Size = new Size(width, 22), Text = text };
            parent.Controls.Add(l);
            return l;
        }

        private static Label title(Control parent, string text, int y)
        {
            Label l = label(parent, text, 20, y);
            l.Font = new Font("Arial", 12f, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point, 0);
            return l;
        }

        private static Button button(Control parent, string text, int x, int y, EventHandler click)
        {
            Button b = ViewDialogue.FlatButton(text, new Point(x, y), Blue);
            b.Size = new Size(160, 35);
            b.ForeColor = Color.Black;
            b.Click += click;
            parent.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// The given handler runs only for user changes. While loading is true it is skipped, so
        /// setting Checked from code never calls the presenter.
        /// </summary>
        private CheckBox checkBox(Control parent, string text, int y, EventHandler changed)
        {
            CheckBox c = new CheckBox { Location = new Point(20, y), Size = new Size(480, 24), Text = text };
            c.CheckedChanged += (sender, e) => { if (!loading) changed(sender, e); };
            parent.Controls.Add(c);
            return c;
        }

        /// <summary>
        /// Adds a read-only text box with a Browse button 10 px to its right, raised 2 px to line
        /// up with it. It returns the text box so the pick handler can write the chosen path into
        /// it.
        /// </summary>
        private static TextBox folderBox(Control parent, int y, EventHandler pick)
        {
            TextBox t = new TextBox { Location = new Point(20, y), Size = new Size(380, 22), ReadOnly = true };
            Button b = ViewDialogue.FlatButton("Browse", new Point(410, y - 2), Blue);
            b.Size = new Size(80, 26);
            b.ForeColor = Color.Black;
            b.Image = Properties.Resources.folder;
            b.ImageAlign = ContentAlignment.MiddleLeft;
            b.Click += pick;
            parent.Controls.Add(t);
            parent.Controls.Add(b);
            return t;
        }

        private MyUserControl homePanel()
        {
            MyUserControl panel = new MyUserControl();
            title(panel, "Pad server", 20);
            serverLabel = label(panel, "Stopped", 20, 50);
            // The click only asks the presenter to toggle the server. ServerStatusChanged updates
            // this button's text afterwards.
            serverButton = button(panel, "Start server", 20, 80, (sender, e) => presenter.ToggleServer());
            title(panel, "Simulator", 140);
            simconnectLabel = label(panel, "Disconnected", 20, 170);
            title(panel, "Documents", 220);
            button(panel, "Manage documents", 20, 250, (sender, e) => presenter.ShowDocumentManager());
            return panel;
        }

        private MyUserControl optionsPanel()
        {
            MyUserControl panel = new MyUserControl();
            title(panel, "Options", 20);
            label(panel, "PDF quality (dpi)", 20, 55, 150);
            pdfQualityBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(180, 52), Size = new Size(100, 22) };
            // The items are boxed ints. The handler casts SelectedItem back to int, and
            // loadOptions selects by value, so the stored quality must be an int to match one of
            // these items.
            pdfQualityBox.Items.AddRange(new object[] { 100, 200, 300 });
            pdfQualityBox.SelectedIndexChanged += (sender, e) =>
            {
                if (!loading)
                {
                    presenter.ChangePdfQualitySetting((int)pdfQualityBox.SelectedItem);
                    // The chosen quality is saved through the presenter and is also written to the
                    // static WebDownloader.Quality.
                    WebDownloader.Quality = (int)pdfQualityBox.SelectedItem;
                }
            };
            panel.Controls.Add(pdfQualityBox);
            label(panel, "Flight plan folder", 20, 90);
            // pickFolder writes the chosen path into the box and then saves it. Cancelling the
            // dialog changes neither.
            plnFolderBox = folderBox(panel, 115, (sender, e) => pickFolder(plnFolderBox, presenter.SetPlnFileDirectory));
            label(panel, "MSFS community folder", 20, 150);
            communityFolderBox = folderBox(panel, 175, (sender, e) => pickFolder(communityFolderBox, presenter.SetCommunityDirectory));
            autoStartBox = checkBox(panel, "Start the pad server with DalviVio", 215, (sender, e) => presenter.ChangeAutoStart(autoStartBox.Checked));
            minimizedBox = checkBox(panel, "Start minimized", 245, (sender, e) => presenter.ChangeMinimizedStart(minimizedBox.Checked));
            exitWithMsfsBox = checkBox(panel, "Exit DalviVio when MSFS exits", 275, (sender, e) => presenter.ChangeExitWithMsfs(exitWithMsfsBox.Checked));
            return panel;
        }

        private MyUserControl p2atcPanel()
        {
            MyUserControl panel = new MyUserControl();
            title(panel, "Pilot2ATC", 20);
            // All five Pilot2ATC controls share changeP2Atc, so any change sends the full set of
            // options.
            p2atcEnabledBox = checkBox(panel, "Show the Pilot2ATC transcript in the pad's logs", 55, changeP2Atc);
            label(panel, "Transcript file", 20, 90);
            p2atcFileBox = folderBox(panel, 115, (sender, e) =>
            {
                OpenFileDialog dialog = new OpenFileDialog();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    p2atcFileBox.Text = dialog.FileName;
                    // Text boxes have no change handler here, so this explicit call is what saves
                    // the newly chosen file along with the other Pilot2ATC options.
                    changeP2Atc(sender, e);
                }
            });
            p2atcAtcBox = checkBox(panel, "ATC messages", 155, changeP2Atc);
            p2atcPilotBox = checkBox(panel, "Pilot messages", 185, changeP2Atc);
            p2atcSuggestedBox = checkBox(panel, "Suggested messages", 215, changeP2Atc);
            return panel;
        }

        private MyUserControl registrationPanel()
        {
            MyUserControl panel = new MyUserControl();
            title(panel, "Registration", 20);
            registrationLabel = label(panel, "", 20, 50);
            label(panel, "E-mail", 20, 85);
            emailBox = new TextBox { Location = new Point(20, 110), Size = new Size(460, 22) };
            label(panel, "Serial", 20, 145);
            serialBox = new TextBox { Location = new Point(20, 170), Size = new Size(460, 22) };
            panel.Controls.Add(emailBox);
            panel.Controls.Add(serialBox);
            button(panel, "Register", 20, 210, register);
            return panel;
        }

        #endregion

        #region Options

        /// <summary>
        /// Sets loading around every assignment, because the combo box and the check boxes raise
        /// their change events when set from code. Without the flag, each one would write its value
        /// straight back. The Pilot2ATC options are read by constructing a P2AtcSetting instead of
        /// going through the presenter.
        /// </summary>
        private void loadOptions()
        {
            loading = true;
            pdfQualityBox.SelectedItem = presenter.GetPdfQuality();
            plnFolderBox.Text = presenter.GetPlnFolder();
            communityFolderBox.Text = presenter.GetCommunityFolder();
            autoStartBox.Checked = presenter.GetAutoStart();
            minimizedBox.Checked = presenter.GetStartMinimized();
            exitWithMsfsBox.Checked = presenter.GetExitWithMsfs();
            P2AtcSetting p2atc = new P2AtcSetting();
            p2atcEnabledBox.Checked = p2atc.Enabled;
            p2atcFileBox.Text = p2atc.FilePath;
            p2atcAtcBox.Checked = p2atc.Atc;
            p2atcPilotBox.Checked = p2atc.Pilot;
            p2atcSuggestedBox.Checked = p2atc.Suggested;
            registrationLabel.Text = License.IsRegistered() ? "Registered" : "Not registered";
            loading = false;
        }

        private static void pickFolder(TextBox box, Action<string> save)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                box.Text = dialog.SelectedPath;
                save(dialog.SelectedPath);
            }
        }

        /// <summary>
        /// Stores the Pilot2ATC options; the monitor turns itself off when the file is missing,
        /// which the check box then shows.
        /// </summary>
        private void changeP2Atc(object sender, EventArgs e)
        {
            presenter.ChangeP2AtcSettings(p2atcEnabledBox.Checked, p2atcFileBox.Text, p2atcAtcBox.Checked, p2atcPilotBox.Checked, p2atcSuggestedBox.Checked);
            // Reads the stored Enabled value back under the loading guard. The check box then
            // shows whether the option was kept, and setting it does not run this handler again.
            loading = true;
            p2atcEnabledBox.Checked = new P2AtcSetting().Enabled;
            loading = false;
        }

        /// <summary>
        /// Passes the e-mail and serial to License.Register. If registration did not succeed, it
        /// shows ViewError modally. It then refreshes the status label in either case.
        /// </summary>
        private void register(object sender, EventArgs e)
        {
            License.Register(emailBox.Text, serialBox.Text);
            if (!License.IsRegistered())
            {
                new ViewError().ShowDialog(this);
            }
            registrationLabel.Text = License.IsRegistered() ? "Registered" : "Not registered";
        }

        #endregion

        #region IViewMain

        /// <summary>
        /// Clears the selection of every tab, leaving none selected.
        /// </summary>
        public void ResetTabs()
        {
            foreach (TabPanel t in tabs)
            {
                t.IsSelected = false;
            }
        }

        public void ServerStatusChanged(bool connected)
        {
            // Can be called from any thread, because onUi moves the update onto the UI thread. The
            // port in the label is fixed text and is not read from the server.
            onUi(() =>
            {
                serverLabel.Text = connected ? "Running on port 18086" : "Stopped";
                serverButton.Text = connected ? "Stop server" : "Start server";
            });
        }

        public void SimconnectStatusChanged(bool connected)
        {
            onUi(() => simconnectLabel.Text = connected ? "Connected" : "Disconnected");
        }

        /// <summary>
        /// Opens the SimConnect link unless one is open; a simulator that is not running leaves
        /// the program as it is, and the next call tries again.
        /// </summary>
        public void Connect(IApplicationController appController)
        {
            // Invoke waits until the attempt has finished on the UI thread, where this window's
            // Handle belongs. The constructor creates that handle for this purpose.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => Connect(appController)));
                return;
            }
            // A link that is still live is kept. A link whose IsNull() reports true is replaced by
            // a new one.
            if (simconnect != null && !simconnect.IsNull())
            {
                return;
            }
            try
            {
                simconnect = new SimconnectManager();
                simconnect.AppController = appController;
                simconnect.Init(Handle, simconnectTimer);
            }
            catch (Exception)
            {
                // On any exception the field is cleared, so IsConnected returns false and the next
                // call to Connect tries again.
                simconnect = null;
            }
        }

        public bool IsConnected()
        {
            return simconnect != null && simconnect.Connected;
        }

        public void PushScValue(string simvar, string unit, double value)
        {
            // When there is no link, the value is dropped without an error. Teleport behaves the
            // same way.
            if (IsConnected())
            {
                simconnect.PushValue(simvar, unit, value);
            }
        }

        public void Teleport(double lat, double lon, double alt, bool agl, double heading)
        {
            if (IsConnected())
            {
                simconnect.Teleport(lat, lon, alt, agl, heading);
            }
        }

        public void ShutdownDalviVio()
        {
            Environment.Exit(0);
        }

        #endregion

        protected override void WndProc(ref Message m)
        {
            // Only the SimConnect user message is handed to the manager, and only once a link
            // exists. Every message, including that one, still reaches base.WndProc.
            if (m.Msg == SimconnectManager.WM_USER_SIMCONNECT && simconnect != null)
            {
                simconnect.ReceiveMessage();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// BeginInvoke does not wait, so a worker thread is never blocked on the UI thread. When
        /// already on the UI thread, the action runs at once.
        /// </summary>
        private void onUi(Action action)
        {
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
