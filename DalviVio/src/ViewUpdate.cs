/*
 * Downloads, checks, unpacks and installs one product update described by a ProductVersion. A
 * click on the continue button disables both buttons and runs startUpdate on a new thread.
 * WebClient events move the progress bar, and when the download ends the MD5 of the temporary zip
 * is compared with product.Checksum. On a match the zip is unpacked into the updates folder under
 * the program directory, and the install step chosen by product name moves files into place before
 * that folder is removed. Worker-thread UI changes go through Invoke, and the updated flag turns
 * the next continue click into Close.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using DalviVio.Core;
using DalviVio.Core.Class.Model;
using DalviVio.Core.Class.Util;
using DalviVio.Core.Model;
using DalviVio.Core.Util;
using CoreProgram = DalviVio.Core.Class.Util.Program;

namespace DalviVio
{
	public class ViewUpdate : Form
	{
		public ViewUpdate(ProductVersion productVersion)
		{
			InitializeComponent();
			// The product name picks the title and description; a name with no case here keeps the
			// designer's placeholder texts.
			switch (productVersion.Product)
			{
				case "Core":
					titleLabel.Text = "DalviVio Core Update";
					descriptionLabel.Text = "A new version of DalviVio core is available. DalviVio will now update.";
					break;
				case "Pad":
					titleLabel.Text = "DalviVio Pad Update";
					descriptionLabel.Text = "A new version of DalviVio pad client is available. The pad will now update.";
					break;
				case "Community":
					titleLabel.Text = "DalviVio Community Addon Update";
					descriptionLabel.Text = "A new version of DalviVio Community Package is available. It will now update.";
					break;
				case "Poi":
					titleLabel.Text = "DalviVio POI Update";
					descriptionLabel.Text = "New points of interest are available. DalviVio will update them now.";
					break;
				case "Bushtrip":
					titleLabel.Text = "DalviVio Bushtrip Update";
					descriptionLabel.Text = "New Bushtrips are available, DalviVio will update them now.";
					break;
				case "Navdata":
					titleLabel.Text = "Navdata extractor update";
					descriptionLabel.Text = "A new version of the Navdata extractor is available, DalviVio will update it now.";
					break;
			}
			product = productVersion;
		}

		public int ProgressState
		{
			set
			{
				// Download progress events can come in off the form's thread, so the bar is set
				// through Invoke in that case.
				if (InvokeRequired)
				{
					Invoke(new MethodInvoker(delegate()
					{
						progressBar.Value = value;
					}));
					return;
				}
				progressBar.Value = value;
			}
		}

		/// <summary>
		/// Runs on the thread started by continueButton_Click. DownloadFileAsync returns at once,
		/// and the file goes to a relative path such as "Pad_temp.zip" in the current working
		/// directory, where the completed handler looks for it.
		/// </summary>
		private void startUpdate()
		{
			updateStepLabel("Downloading...");
			WebClient webClient = new WebClient();
			webClient.DownloadProgressChanged += client_DownloadProgressChanged;
			webClient.DownloadFileCompleted += client_DownloadFileCompleted;
			webClient.DownloadFileAsync(new Uri(product.Link), product.Product + "_temp.zip");
		}

		private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			double received = e.BytesReceived;
			double total = e.TotalBytesToReceive;
			// A server that sends no length gives -1 as the total: the bar then stays where it is.
			if (total > 0)
			{
				// The percentage comes from the ratio, e.g. 512 of 2048 bytes gives 0.25 * 100 =
				// 25.
				ProgressState = (int)Math.Round(received / total * 100.0);
			}
		}

		private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			bool checksumMatches = false;
			((WebClient)sender).Dispose();
			// A failed download leaves no whole file to check: it ends as a corrupted one.
			if (e.Error == null)
			{
				using (MD5 md5 = MD5.Create())
				{
					using (FileStream fileStream = File.OpenRead(product.Product + "_temp.zip"))
					{
						// BitConverter gives uppercase pairs such as "9E-10-7D"; dropping the
						// dashes and lowercasing gives 32 lowercase hex characters, which must
						// equal Checksum exactly.
						if (BitConverter.ToString(md5.ComputeHash(fileStream)).Replace("-", "").ToLowerInvariant() == product.Checksum)
						{
							checksumMatches = true;
						}
						else
						{
							updateStepLabel("The downloaded file is corrupted, retry later");
							enableContinueButton();
						}
					}
				}
			}
			if (checksumMatches)
			{
				updateStepLabel("Extracting...");
				// extractZip replaces the whole updates folder, so the installers only see files
				// from this archive.
				extractZip(product.Product + "_temp.zip");
				try
				{
					// A failed delete of the temporary zip is ignored and installation goes on.
					File.Delete(product.Product + "_temp.zip");
				}
				catch (Exception)
				{
				}
				installProduct();
				updated = true;
				return;
			}
			updateStepLabel("File is corrupted, please try again later.");
			updated = true;
			enableContinueButton();
		}

		/// <summary>
		/// Runs on the download completion thread; the installers it calls marshal their own UI
		/// updates. A product name with no case installs nothing, but the updates folder is still
		/// removed afterwards.
		/// </summary>
		private void installProduct()
		{
			updateStepLabel("installing...");
			switch (product.Product)
			{
				case "Core":
					installCore();
					break;
				case "Pad":
					installPad();
					break;
				case "Community":
					installCommunity();
					break;
				case "Bushtrip":
					installBushtrip();
					break;
				case "Poi":
					installPoi();
					break;
				case "Navdata":
					installNavdata();
					break;
			}
			try
			{
				// Errors are swallowed here, for example when installPad has already removed the
				// folder.
				Directory.Delete(CoreProgram.GetDirectory() + "\\updates", true);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Replaces the Navdatareader folder under the program directory with the unpacked copy;
		/// any failure while deleting or copying is shown on the step label.
		/// </summary>
		private void installNavdata()
		{
			if (Directory.Exists(CoreProgram.GetDirectory() + "\\updates\\Navdatareader"))
			{
				try
				{
					// The first install finds no reader folder to replace.
					if (Directory.Exists(CoreProgram.GetDirectory() + "\\Navdatareader"))
					{
						Directory.Delete(CoreProgram.GetDirectory() + "\\Navdatareader", true);
					}
					copyDirectory(CoreProgram.GetDirectory() + "\\updates\\Navdatareader", CoreProgram.GetDirectory() + "\\Navdatareader", true);
					updateStepLabel("Done.");
				}
				catch
				{
					updateStepLabel("Something went wrong with Navdata installation, try again later.");
				}
				updated = true;
				enableContinueButton();
				return;
			}
			updateStepLabel("Missing Navdatareader folder, try again later.");
			enableContinueButton();
		}

		/// <summary>
		/// Hands the unpacked CSV and product.Number to Poi.Install; exception text is appended to
		/// debug.txt in the program directory.
		/// </summary>
		private void installPoi()
		{
			if (File.Exists(CoreProgram.GetDirectory() + "\\updates\\pois.csv"))
			{
				try
				{
					Poi.Install(CoreProgram.GetDirectory() + "\\updates\\pois.csv", product.Number);
					updateStepLabel("Done.");
				}
				catch (Exception ex)
				{
					File.AppendAllText(CoreProgram.GetDirectory() + "\\debug.txt", ex.ToString());
					updateStepLabel("Something went wrong with POI installation, try again later.");
				}
				updated = true;
				enableContinueButton();
				return;
			}
			updateStepLabel("Missing pois.csv file, try again later.");
			enableContinueButton();
		}

		/// <summary>
		/// Swaps in the new bushtrips.sqlite, runs the Bushtrip and Leg upgrade steps, refreshes
		/// the pad's bushtrips folder when both folders exist, and records the version in the
		/// update table.
		/// </summary>
		private void installBushtrip()
		{
			if (File.Exists(CoreProgram.GetDirectory() + "\\updates\\bushtrips.sqlite"))
			{
				try
				{
					if (File.Exists(CoreProgram.GetDirectory() + "\\bushtrips.sqlite"))
					{
						// The shared connection is disposed and finalizers are run to release any
						// handle on the database file before it is deleted.
						SqliteConn.GetInstance().Dispose();
						GC.Collect();
						GC.WaitForPendingFinalizers();
						File.Delete(CoreProgram.GetDirectory() + "\\bushtrips.sqlite");
					}
					// File.Move here happens only after the old file is gone; it throws if the
					// destination still exists.
					File.Move(CoreProgram.GetDirectory() + "\\updates\\bushtrips.sqlite", CoreProgram.GetDirectory() + "\\bushtrips.sqlite");
					SqliteConn.GetInstance();
					Bushtrip.Upgrade();
					Leg.Upgrade();
					// The pad copy is refreshed only when both the installed and the unpacked
					// bushtrips folders exist; otherwise only the database is replaced.
					if (Directory.Exists(CoreProgram.GetDirectory() + "\\MSFSPad\\bushtrips") && Directory.Exists(CoreProgram.GetDirectory() + "\\updates\\bushtrips"))
					{
						Directory.Delete(CoreProgram.GetDirectory() + "\\MSFSPad\\bushtrips", true);
						copyDirectory(CoreProgram.GetDirectory() + "\\updates\\bushtrips", CoreProgram.GetDirectory() + "\\MSFSPad\\bushtrips", true);
						Updater.UpdateVersion("Bushtrips", product.Number);
						updateStepLabel("Done.");
					}
					// Single quotes are doubled so the value stays inside the SQL string literal.
					string version = (product.Number + "").Replace("'", "''");
					Database.DalviVioWrite("UPDATE 'update' set version='" + version + "' WHERE product='Bushtrip'");
					updateStepLabel("Done.");
				}
				catch (Exception ex)
				{
					File.AppendAllText(CoreProgram.GetDirectory() + "\\debug.txt", ex.ToString());
					updateStepLabel("Something went wrong with Bushtrip installation, try again later.");
				}
				updated = true;
				enableContinueButton();
				return;
			}
			updateStepLabel("Missing bushtrips.sqlite file, try again later.");
			enableContinueButton();
		}

		private void installCommunity()
		{
			// The folder dialog needs the form's own thread, not the download's.
			if (Msfs.CommunityFolderPath == "" && InvokeRequired)
			{
				// The folder dialog needs the form's thread, so the whole method re-runs there
				// through Invoke, including the copy below.
				Invoke(new MethodInvoker(delegate()
				{
					installCommunity();
				}));
				return;
			}
			if (Msfs.CommunityFolderPath == "")
			{
				FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
				folderBrowserDialog.Description = "Please select your MSFS community folder";
				// Keeps asking until a folder is chosen; declining the follow-up dialog ends the
				// install without setting updated.
				while (folderBrowserDialog.ShowDialog() != DialogResult.OK)
				{
					var viewDialogue = new ViewDialogue("Community Folder", "You must select your community folder!", "OK", true, "Cancel");
					if (viewDialogue.ShowDialog() != DialogResult.Yes)
					{
						updateStepLabel("No community folder selected, try again later.");
						enableContinueButton();
						return;
					}
				}
				// The chosen path is stored both in Msfs and in saved settings.
				Msfs.CommunityFolderPath = folderBrowserDialog.SelectedPath;
				new Settings
				{
					CommunityFolder = folderBrowserDialog.SelectedPath
				}.Save();
			}
			try
			{
				// With no unpacked Community folder nothing is copied and no message is shown, yet
				// updated is still set below.
				if (Directory.Exists(CoreProgram.GetDirectory() + "\\updates\\Community"))
				{
					if (Directory.Exists(CoreProgram.GetDirectory() + "\\Community"))
					{
						Directory.Delete(CoreProgram.GetDirectory() + "\\Community", true);
					}
					copyDirectory(CoreProgram.GetDirectory() + "\\updates\\Community", CoreProgram.GetDirectory() + "\\Community", true);
					Msfs.InstallCommunityAddon();
					// InstallCommunityAddon reports failure through Msfs.ErrorOccured, which is
					// read right after the call.
					if (Msfs.ErrorOccured)
					{
						updateStepLabel("Something went wrong with the copy to your MSFS community folder, try again later.");
					}
					else
					{
						updateStepLabel("Done.");
					}
				}
			}
			catch
			{
				updateStepLabel("Something went wrong with the copy to your MSFS community folder, try again later.");
			}
			updated = true;
			enableContinueButton();
		}

		/// <summary>
		/// Keeps the user's pad data across the update: the installed documents folder and
		/// addons.js are first copied into the unpacked update, and only then is the old MSFSPad
		/// removed and replaced. If either documents folder is missing nothing is installed and no
		/// message is shown.
		/// </summary>
		private void installPad()
		{
			try
			{
				if (Directory.Exists(CoreProgram.GetDirectory() + "\\updates\\MSFSPad\\documents") && Directory.Exists(CoreProgram.GetDirectory() + "\\MSFSPad\\documents"))
				{
					// This order matters: deleting MSFSPad before copying its documents into the
					// update would lose them.
					Directory.Delete(CoreProgram.GetDirectory() + "\\updates\\MSFSPad\\documents", true);
					copyDirectory(CoreProgram.GetDirectory() + "\\MSFSPad\\documents", CoreProgram.GetDirectory() + "\\updates\\MSFSPad\\documents", true);
					if (File.Exists(CoreProgram.GetDirectory() + "\\MSFSPad\\js\\addons.js"))
					{
						File.Copy(CoreProgram.GetDirectory() + "\\MSFSPad\\js\\addons.js", CoreProgram.GetDirectory() + "\\updates\\MSFSPad\\js\\addons.js");
					}
					Directory.Delete(CoreProgram.GetDirectory() + "\\MSFSPad", true);
					copyDirectory(CoreProgram.GetDirectory() + "\\updates\\MSFSPad", CoreProgram.GetDirectory() + "\\MSFSPad\\", true);
					Directory.Delete(CoreProgram.GetDirectory() + "\\updates", true);
					updateStepLabel("Done.");
				}
			}
			catch
			{
				updateStepLabel("Something went wrong with the copy of your Pad folder, try again later.");
			}
			updated = true;
			enableContinueButton();
		}

		/// <summary>
		/// Looks for an installer named from product.Number, e.g. Number 5 gives
		/// "dalvivio-core-5.exe" in the updates folder.
		/// </summary>
		private void installCore()
		{
			if (File.Exists(CoreProgram.GetDirectory() + "\\updates\\dalvivio-core-" + product.Number + ".exe"))
			{
				var viewDialogue = new ViewDialogue("Installation.", "DalviVio will now start the new version installer and exit, please follow the instructions to install the new version.", "OK", false, "Cancel");
				// The dialog is modal on the worker thread; the installer starts only after it is
				// closed.
				viewDialogue.ShowDialog();
				Process.Start(CoreProgram.GetDirectory() + "\\updates\\dalvivio-core-" + product.Number + ".exe");
				// Ends the whole process with the current exit code, so this update never returns
				// to the caller.
				Environment.Exit(Environment.ExitCode);
			}
			updateStepLabel("Missing installer file, try again later.");
			enableContinueButton();
		}

		private void extractZip(string file)
		{
			// Removing the old updates folder first keeps leftovers of an earlier archive out of
			// this install.
			if (Directory.Exists(CoreProgram.GetDirectory() + "\\updates"))
			{
				Directory.Delete(CoreProgram.GetDirectory() + "\\updates", true);
			}
			using (ZipFile zipFile = ZipFile.Read(file))
			{
				zipFile.Password = "ZIP_PASSWORD_PLACEHOLDER";
				// Extraction overwrites any file of the same name without asking.
				zipFile.ExtractAll(CoreProgram.GetDirectory() + "\\updates\\", ExtractExistingFileAction.OverwriteSilently);
				zipFile.Dispose();
			}
		}

		/// <summary>
		/// Used on both success and failure paths, so the bar is forced to 100 either way; it
		/// marshals to the form's thread when called from a worker.
		/// </summary>
		private void enableContinueButton()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(delegate()
				{
					enableContinueButton();
				}));
				return;
			}
			progressBar.Value = 100;
			continueButton.BackColor = Color.FromArgb(58, 185, 248);
			continueButton.Enabled = true;
			continueButton.Text = "Continue";
		}

        /// <summary>
        /// Lets code outside the form enable the continue button.
        /// </summary>
        internal void UpdateEnd()
        {
			enableContinueButton();
        }

        /// <summary>
        /// Called from the download and install threads, so the label is set through Invoke in that
        /// case.
        /// </summary>
        private void updateStepLabel(string text)
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(delegate()
				{
					updateStepLabel(text);
				}));
				return;
			}
			stepLabel.Text = text;
		}

		/// <summary>
		/// The first click starts the update; once updated is set, the same button closes the form.
		/// </summary>
		private void continueButton_Click(object sender, EventArgs e)
		{
			if (updated)
			{
				Close();
				return;
			}
			// Both buttons are disabled while the worker runs, so a second download cannot start
			// and the form cannot be closed from them mid-update.
			continueButton.BackColor = Color.Silver;
			continueButton.Enabled = false;
			cancelButton.BackColor = Color.Silver;
			cancelButton.Enabled = false;
            var thread = new Thread(startUpdate);
            // The update runs on a separate thread so the form stays responsive.
            thread.Start();
		}

        private void cancelButton_Click(object sender, EventArgs e)
		{
			// cancelButton also carries DialogResult.OK, so a ShowDialog caller gets OK when it is
			// used.
			Close();
		}

		/// <summary>
		/// Creates destinationDir, copies the top-level files over any existing ones, then recurses
		/// into each subfolder when recursive is true. A missing sourceDir throws from
		/// GetDirectories before anything is created.
		/// </summary>
		private static void copyDirectory(string sourceDir, string destinationDir, bool recursive)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(sourceDir);
			DirectoryInfo[] directories = directoryInfo.GetDirectories();
			Directory.CreateDirectory(destinationDir);
			foreach (FileInfo fileInfo in directoryInfo.GetFiles())
			{
				string destFileName = Path.Combine(destinationDir, fileInfo.Name);
				fileInfo.CopyTo(destFileName, true);
			}
			if (recursive)
			{
				foreach (DirectoryInfo subDirectory in directories)
				{
					string subDestinationDir = Path.Combine(destinationDir, subDirectory.Name);
					copyDirectory(subDirectory.FullName, subDestinationDir, true);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The title and description set here are replaced in the constructor for each known
		/// product name.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ViewUpdate));
			descriptionLabel = new Label();
			titleLabel = new Label();
			continueButton = new Button();
			progressBar = new ProgressBar();
			stepLabel = new Label();
			cancelButton = new Button();
			SuspendLayout();
			descriptionLabel.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			descriptionLabel.ForeColor = Color.White;
			descriptionLabel.Location = new Point(13, 41);
			descriptionLabel.Name = "descriptionLabel";
			descriptionLabel.Size = new Size(497, 24);
			descriptionLabel.TabIndex = 21;
			descriptionLabel.Text = "Converssion in progress...";
			titleLabel.AutoSize = true;
			titleLabel.Font = new Font("Arial", 12f, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point, 0);
			titleLabel.ForeColor = Color.White;
			titleLabel.Location = new Point(12, 10);
			titleLabel.Name = "titleLabel";
			titleLabel.Size = new Size(132, 19);
			titleLabel.TabIndex = 20;
			titleLabel.Text = "PDF File Upload";
			continueButton.BackColor = Color.FromArgb(58, 185, 248);
			continueButton.FlatAppearance.BorderColor = Color.FromArgb(58, 185, 248);
			continueButton.FlatAppearance.BorderSize = 0;
			continueButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(18, 125, 208);
			continueButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(18, 125, 208);
			continueButton.FlatStyle = FlatStyle.Flat;
			continueButton.Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			continueButton.ForeColor = Color.Black;
			continueButton.Location = new Point(264, 141);
			continueButton.Name = "continueButton";
			continueButton.Size = new Size(246, 35);
			continueButton.TabIndex = 19;
			continueButton.Text = "Update";
			continueButton.UseVisualStyleBackColor = false;
			continueButton.Click += continueButton_Click;
			progressBar.Location = new Point(12, 101);
			progressBar.Name = "progressBar";
			progressBar.Size = new Size(498, 32);
			progressBar.TabIndex = 18;
			stepLabel.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			stepLabel.ForeColor = Color.White;
			stepLabel.Location = new Point(13, 65);
			stepLabel.Name = "stepLabel";
			stepLabel.Size = new Size(497, 24);
			stepLabel.TabIndex = 22;
			stepLabel.TextAlign = ContentAlignment.MiddleCenter;
			cancelButton.BackColor = Color.Silver;
			cancelButton.DialogResult = DialogResult.OK;
			cancelButton.FlatAppearance.BorderColor = Color.FromArgb(58, 185, 248);
			cancelButton.FlatAppearance.BorderSize = 0;
			cancelButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(18, 125, 208);
			cancelButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(18, 125, 208);
			cancelButton.FlatStyle = FlatStyle.Flat;
			cancelButton.Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			cancelButton.ForeColor = Color.Black;
			cancelButton.Location = new Point(12, 141);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(246, 35);
			cancelButton.TabIndex = 23;
			cancelButton.Text = "Not now";
			cancelButton.UseVisualStyleBackColor = false;
			cancelButton.Click += cancelButton_Click;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			AutoSize = true;
			BackColor = Color.FromArgb(16, 16, 16);
			ClientSize = new Size(522, 187);
			Controls.Add(cancelButton);
			Controls.Add(stepLabel);
			Controls.Add(descriptionLabel);
			Controls.Add(titleLabel);
			Controls.Add(continueButton);
			Controls.Add(progressBar);
			ForeColor = Color.White;
			FormBorderStyle = FormBorderStyle.None;
			Icon = (Icon)resources.GetObject("$this.Icon");
			Name = "ViewUpdate";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "ViewUpdate";
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// The update being installed; its Link, Checksum, Product and Number drive every step.
		/// </summary>
		private readonly ProductVersion product;

		/// <summary>
		/// Set once the download has been handled or an install has run; after that the continue
		/// button closes the form instead of starting again.
		/// </summary>
		private bool updated;

		private IContainer components;

		private Label descriptionLabel;

		private Label titleLabel;

		private Button continueButton;

		private ProgressBar progressBar;

		private Label stepLabel;

		private Button cancelButton;
	}
}
