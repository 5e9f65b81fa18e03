/*
 * Runs a first-start setup wizard on one borderless form: Bing key, flight plan folder, community
 * folder, community addon install, navdata import, then a ready page. Each show method sets step
 * and, if its value is already present, calls the next show method at once, so one call can cross
 * several pages. Next goes through yesButton_Click, which switches on step to validate the page or
 * move on. The addon install and the navdata import run on worker threads, and the methods they
 * call that change this form's controls re-run themselves on the UI thread through InvokeRequired.
 */
using DalviVio.Class;
using DalviVio.Core;
using DalviVio.Core.Class.Util;
using DalviVio.Core.Model;
using DalviVio.Core.Util;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace DalviVio
{
    public partial class ViewWizard : Form
    {
        /// <summary>
        /// Declaration order is not page order: pages run Api, PlnPath, Community, Addon, Navdata,
        /// Ready, and only the named value matters to yesButton_Click and ViewWizard_FormClosing.
        /// </summary>
        private enum EWizardStep
        {
            Api,
            Navdata,
            PlnPath,
            Community,
            Addon,
            Ready
        }

        /// <summary>
        /// Shared with the caller; the folder pages and the import write their value here and call
        /// Save.
        /// </summary>
        private Settings settings;
        /// <summary>
        /// The page on screen; yesButton_Click reads it to pick the action and
        /// ViewWizard_FormClosing to block closing before Ready.
        /// </summary>
        private EWizardStep step;
        public ViewWizard(Settings settings)
        {
            // Controls must exist before showApiWizard sets their text and visibility; that call
            // may skip ahead through pages whose value is already stored.
            InitializeComponent();
            this.settings = settings;
            this.showApiWizard();
        }

        private void showApiWizard()
        {
            this.step = EWizardStep.Api;


            // A stored key that is neither null nor empty skips the page and goes on to the flight
            // plan folder.
            if (APIKeys.BingKey != null && APIKeys.BingKey != "")
            {
                showPlnWizard();
                return;
            }

            this.titleLabel.Text = "Bing API";
            this.descriptionLabel.Text = "If you have a Bing API key, dalvivio can use it to add more map backgrounds to the base map and use data like ground elevation.\r\rThis is optional but recommended if you want to enjoy more features! If you don't have an API key you can follow the link below to access our API key tutorial.";
            this.apiLink.Visible = true;
            this.apiClipboard.Visible = true;
            this.wizardTextbox.Visible = true;
        }
        private void showPlnWizard()
        {
            this.step = EWizardStep.PlnPath;

            // A stored folder that isn't the empty string skips this page; unlike the community
            // step, it is not checked on disk.
            if(settings.FplFolder != "")
            {
                showCommunityWizard();
                return;
            }

            // Prefills the box; an empty result means nothing was detected and picks the second
            // description.
            string detectedPath = Msfs.AppdataFolderPath;

            this.titleLabel.Text = "Flight plan folder";
            this.wizardTextbox.Text = detectedPath;

            if(detectedPath != "")
            {
                this.descriptionLabel.Text = "DalviVio has detected that your MSFS flight plan folder is located at the following path.\rIf this is not exact or if you want to change it you can select the folder of your choice.";
            }
            else
            {
                this.descriptionLabel.Text = "DalviVio has not been able to auto detect your MSFS Flight plan folder. \rPlease select your MSFS flight plan folder.";
            }

            this.apiLink.Visible = false;
            this.apiClipboard.Visible = false;
            this.folderPictureBox.Visible = true;
            this.wizardTextbox.Visible = true;
        }

        private void showCommunityWizard()
        {
            // installCommunityAddon calls this from a worker thread after a failed install, so it
            // re-runs itself on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate ()
                {
                    showCommunityWizard();
                }));

                return;
            }
            this.step = EWizardStep.Community;

            // A saved folder is reused only if it still exists on disk and the last install into
            // it did not fail.
            if (settings.CommunityFolder != "" && Directory.Exists(settings.CommunityFolder) && !Msfs.ErrorOccured)
            {
                showCommunityAddonWizard();
                return;
            }
            string detectedPath = Msfs.CommunityFolderPath;

            this.titleLabel.Text = "MSFS community folder";
            this.wizardTextbox.Text = detectedPath;



            if (detectedPath != "")
            {
                this.descriptionLabel.Text = "DalviVio has detected that your MSFS COMMUNITY folder is located at the following path.\rIf this is not exact you can select the correct Community Folder location";
            }
            else
            {
                this.descriptionLabel.Text = "DalviVio has not been able to auto detect your MSFS Community folder. \rPlease select your MSFS Community folder.";
            }

            // After a failed install the addon page's progress controls are still showing, so they
            // are hidden again.
            this.progressBar1.Visible = false;
            this.percentLabel.Visible = false;

            this.apiLink.Visible = false;
            this.apiClipboard.Visible = false;
            this.folderPictureBox.Visible = true;
            this.wizardTextbox.Visible = true;
        }

        private void showCommunityAddonWizard()
        {
            this.step = EWizardStep.Addon;

            // Already installed: go on to navdata without starting the install thread.
            if (Msfs.AddonInstalled)
            {
                showNavdataWizard();
                return;
            }
            this.titleLabel.Text = "DalviVio Community Addon";
            this.descriptionLabel.Text = "DalviVio is installing its community package inside your MSFS community folder.";

            this.apiLink.Visible = false;
            this.apiClipboard.Visible = false;
            this.folderPictureBox.Visible = false;
            // Next stays off until the worker calls EnableNextButton, on success or failure.
            this.yesButton.Enabled = false;

            this.importButton.Visible = false;

            this.progressBar1.Visible = true;
            this.percentLabel.Visible = true;

            this.wizardTextbox.Visible = false;

            // Reset so a second pass after a failed install starts from zero.
            progressBar1.Value = 0;
            percentLabel.Text = "0%";
            // Leaves the UI thread free while the install runs.
            Thread thread = new Thread(installCommunityAddon);
            thread.Start();

        }

        private void installCommunityAddon()
        {
            Msfs.InstallCommunityAddon();
            if (Msfs.ErrorOccured)
            {
                MessageBox.Show("It looks like your MSFS community folder doesn't exists or MSFS is started. Please ensure you entered a correct value on the previous step.");
                // Back to the folder page; EnableNextButton then re-enables Next so a corrected
                // path can be submitted.
                this.showCommunityWizard();
                EnableNextButton();
                return;
            }

            // SetPercent turns 100% into 99%; EnableNextButton right after sets the bar to 100 and
            // the label to Complete.
            SetPercent("100%");
            EnableNextButton();

        }
        private void showNavdataWizard()
        {
            this.step = EWizardStep.Navdata;

            // An import saved as done on an earlier run goes straight to the ready page.
            if(settings.NavdataImported)
            {
                showReadyWizard();
                return;
            }

            this.titleLabel.Text = "Navdata importation";

            this.wizardTextbox.Visible = false;

            this.descriptionLabel.Text = "DalviVio will now import Airports and navaids from MSFS. This operation can take several minutes. \rIf you experience any issue with importation ensure that your current windows user have full permissions on DalviVio installation folder.";
            this.apiLink.Visible = false;
            this.apiClipboard.Visible = false;
            this.folderPictureBox.Visible = false;
            // Next stays disabled and grey until importCompleted or importFailed re-enables it and
            // restores the blue colour.
            this.yesButton.Enabled = false;

            this.importButton.Visible = true;

            this.progressBar1.Visible = true;
            this.percentLabel.Visible = true;
            progressBar1.Value = 0;
            percentLabel.Text = "0%";

            yesButton.BackColor = System.Drawing.Color.Silver;
        }

        private void showReadyWizard()
        {
            this.step = EWizardStep.Ready;

            this.titleLabel.Text = "Ready!";

            this.wizardTextbox.Visible = false;

            this.descriptionLabel.Text = "DalviVio is now configured and ready! We wish you many great flights!";
            this.apiLink.Visible = false;
            this.apiClipboard.Visible = false;
            this.folderPictureBox.Visible = false;
            // Ok on this page closes the form, so Next is enabled here whichever path led to it.
            this.yesButton.Enabled = true;

            this.importButton.Visible = false;

            this.progressBar1.Visible = false;
            this.percentLabel.Visible = false;
            this.yesButton.Text = "Ok";
        }

        private void apiClipboard_Click(object sender, EventArgs e)
        {
            // The box gets whatever ClipboardContent holds after GetText, with no check on its
            // form.
            ClipboardAsync clip = new ClipboardAsync();
            clip.GetText();
            this.wizardTextbox.Text = clip.ClipboardContent;
        }

        private void apiLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("https://tutorials.example/get-your-api-keys-ready/");
        }

        private void yesButton_Click(object sender, EventArgs e)
        {
            // The action is chosen by step; the validation methods stay on the page when input is
            // missing.
            switch (this.step) 
            { 
                case EWizardStep.Api:
                    apiValidation();
                    break;
                case EWizardStep.PlnPath:
                    plnValidation();
                    break;
                case EWizardStep.Community:
                    communityValidation();
                    break;
                case EWizardStep.Navdata:
                    // On this step Next is enabled by importCompleted or importFailed.
                    showReadyWizard();
                    break;
                // Only reached after a successful install, since a failure sets step back to
                // Community before Next is re-enabled.
                case EWizardStep.Addon:
                    showNavdataWizard();
                    break;
                // ViewWizard_FormClosing lets this Close through because step is Ready.
                case EWizardStep.Ready:
                    this.Close();
                    break;

            }


        }

        private void communityValidation()
        {
            // Empty input shows a notice and keeps step at Community; the path is not checked to
            // exist here.
            if (this.wizardTextbox.Text.Length == 0)
            {
                ViewDialogue d = new ViewDialogue("MSFS Community Folder", "You have to select your MSFS community folder.", "Ok", false, "Cancel");
                d.ShowDialog();
                return;
            }
            this.settings.CommunityFolder = this.wizardTextbox.Text;
            // Msfs is given the chosen path before showCommunityAddonWizard starts the install.
            Msfs.CommunityFolderPath = this.settings.CommunityFolder;
            this.settings.Save();

            showCommunityAddonWizard();

        }
        private void plnValidation()
        {
            // Empty input shows a notice and keeps step at PlnPath.
            if (this.wizardTextbox.Text.Length == 0)
            {
                ViewDialogue d = new ViewDialogue("MSFS Flight Plan Folder", "You have to select your MSFS flight plan folder.", "Ok", false, "Cancel");
                d.ShowDialog();
                return;
            }

            this.settings.FplFolder = this.wizardTextbox.Text;
            this.settings.Save();

            showCommunityWizard();
        }
        private void apiValidation()
        {
            if (this.wizardTextbox.Text.Length == 0)
            {
                // With an empty box the user confirms skipping; only a Yes result moves on, and
                // any other result leaves the page as it is.
                ViewDialogue d = new ViewDialogue("Bing API key", "You chose to don't enter a Bing API key. You'll be able to enter one later from the Pad's setting application", "Ok", true, "Cancel");
                if (d.ShowDialog() == DialogResult.Yes)
                {
                    showPlnWizard();
                }
            }
            else
            {
                // The key is saved through APIKeys rather than the settings object.
                APIKeys.SaveBingKey(this.wizardTextbox.Text);
                showPlnWizard();
            }
        }

        private void folderPictureBox_Click(object sender, EventArgs e)
        {
            // The chosen path only fills the box; it is stored when Next runs the page's
            // validation.
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();

            if (folderDlg.ShowDialog() == DialogResult.OK)
            {
                this.wizardTextbox.Text = folderDlg.SelectedPath;
            }
        }

        private void importButton_Click(object sender, EventArgs e)
        {
            // Disabled so a second import cannot start while one runs; importFailed turns it back
            // on.
            this.importButton.Enabled = false;
            // The worker blocks in WaitForExit, so this must not run on the UI thread.
            Thread thread = new Thread(ImportNavdata);
            thread.Start();
            
        }

        private void ImportNavdata()
        {
            string entryPath = DalviVio.Core.Class.Util.Program.GetDirectory();

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
       
                if (File.Exists(entryPath + @"\navdatareader\navdatareader.exe"))
                {
                    try
                    {
                        // A failure here only warns; the import is still attempted.
                        GrantAccess(entryPath + @"\navdatareader\navdatareader.exe");
                    }
                    catch(Exception)
                    {
                        ViewDialogue d = new ViewDialogue("Error granting access on navdata reader", "It looks like there are permissions issues on your DalviVio installation directory that can lead to navdata importation failure. Try to uninstall dalvivio and install it in the default location proposed by the setup program." , "OK", false, "Cancel");
                        // ShowDialog blocks this worker thread, so the reader starts only after
                        // the dialog closes.
                        d.ShowDialog();
                    }
                    Process process = new Process();

                    
                    startInfo.FileName = entryPath + @"\navdatareader\navdatareader.exe";
                    // With directory C:\App the arguments read -f MSFS -o "C:\App\navdata.sqlite";
                    // the quotes keep a path with spaces as one argument.
                    startInfo.Arguments = "-f MSFS -o \"" + entryPath + "\\navdata.sqlite\"";

                    startInfo.Verb = "runas";
                    // Redirected streams are needed for OutputDataReceived and ErrorDataReceived,
                    // and redirection needs UseShellExecute false.
                    startInfo.RedirectStandardError = true;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;

                    
                    process.StartInfo = startInfo;
                    // Without this the Exited handler never fires and the step never ends.
                    process.EnableRaisingEvents = true;
                    // Exited fires off the UI thread, so both callbacks marshal themselves; an
                    // ExitCode of 0 is the only success.
                    process.Exited += (sender, e) =>
                    {
                        if (process.ExitCode == 0)
                        {
                            this.importCompleted();
                        }
                        else
                        {
                            this.importFailed();
                        }
                    };
                    // Both streams feed the same progress parser.
                    process.OutputDataReceived += OutputHandler;
                    process.ErrorDataReceived += OutputHandler;
                    process.Start();
                    // Asynchronous reading can begin only after Start has run.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                        
                    // Keeps the worker alive until the reader exits.
                    process.WaitForExit();
                }

            }
            catch (Exception)
            {
                // Any exception while setting up or starting the reader is reported as a failed
                // import.
                this.importFailed();
            }

        }

        /// <summary>
        /// Adds an allow rule giving the current Windows user full control, inherited by files and
        /// subfolders but one level only because of NoPropagateInherit. AddAccessRule edits the
        /// in-memory copy; nothing changes on disk until SetAccessControl writes it back.
        /// Exceptions go to the caller, which only warns.
        /// </summary>
        private void GrantAccess(string fullPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
            {
                dSecurity.AddAccessRule(new FileSystemAccessRule(
                    currentUser.User,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.NoPropagateInherit,
                    AccessControlType.Allow));
            }

            dInfo.SetAccessControl(dSecurity);
        }

        private void importCompleted()
        {
            // Called from the Exited handler off the UI thread, so it re-runs itself through
            // Invoke.
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate ()
                {
                    this.importCompleted();
                }));

                return;
            }

            // Completed is the SetPercent case that fills the bar to 100.
            SetPercent("Completed");
            // Saved so showNavdataWizard skips the import on later runs.
            settings.NavdataImported = true;
            settings.Save();
            yesButton.Enabled = true;
            yesButton.BackColor = System.Drawing.Color.FromArgb(58, 185, 248);
        }

        /// <summary>
        /// The flag is not saved: Import can be tried again, or Next goes on and the wizard asks
        /// for the import at the next start.
        /// </summary>
        private void importFailed()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate ()
                {
                    this.importFailed();
                }));

                return;
            }

            percentLabel.Text = "Failed";
            importButton.Enabled = true;
            yesButton.Enabled = true;
            yesButton.BackColor = System.Drawing.Color.FromArgb(58, 185, 248);
        }

        /// <summary>
        /// Runs on a reader thread for each line of either stream; null Data marks the end of that
        /// stream and is ignored.
        /// </summary>
        private void OutputHandler(object sendingProcess,
                DataReceivedEventArgs outLine)
        {
            if (outLine.Data != null)
            {
                // A line such as INFO Reading airports (42 %) matches, group 1 is 42, and
                // SetPercent gets 42%; lines without INFO, the parenthesis, or the space before
                // the percent sign are dropped.
                String pattern = @"INFO[^\(]+\((\d+)\s+%\)";
                Match match = Regex.Match(outLine.Data, pattern);
                if (match.Success)
                {
                    SetPercent(match.Groups[1].Value+"%");
                }


            }
        }

        /// <summary>
        /// Takes 100%, Completed, or a whole number followed by %.
        /// </summary>
        private void SetPercent(string text)
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate ()
                {
                    this.SetPercent(text);
                }));

                return;
            }
            int percent = 0;
            string label;
            // 100% is held at 99 so the full bar appears only once the caller marks the step
            // finished with Completed or EnableNextButton.
            if(text == "100%")
            {
                percent = 99;
                label = "99%";
            }else if(text == "Completed")
            {
                percent = 100;
                label = "Completed";
            }
            else
            {
                // 42% becomes 42; ProgressBar.Value throws for values outside its default 0 to 100
                // range.
                percent = int.Parse(text.Replace("%",""));
                label = text;
            }
            percentLabel.Text = label;
            progressBar1.Value = percent;
        }

        /// <summary>
        /// Ends the addon step on both outcomes: full bar, Complete label and Next back on.
        /// </summary>
        private void EnableNextButton()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate ()
                {
                    this.EnableNextButton();
                }));

                return;
            }
            progressBar1.Value = 100;
            this.yesButton.Enabled = true;
            this.percentLabel.Text = "Complete";
        }

        private void ViewWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Close requests with reason UserClosing, which includes Close called in code, are
            // refused until the Ready page; other close reasons pass.
            if(e.CloseReason == CloseReason.UserClosing && step != EWizardStep.Ready)
            {
                e.Cancel = true;
            }
        }
    }
}
