/*
 * Progress dialog: other code sets the file name and progress from any thread through
 * Invoke-backed setters and calls DownloadEnd to enable the continue button, which closes the
 * dialog with DialogResult.OK.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DalviVio
{
	public class ViewUpload : Form
	{
		public ViewUpload()
		{
			InitializeComponent();
			// The button starts disabled and stays so until DownloadEnd.
			continueButton.BackColor = Color.Silver;
			continueButton.Enabled = false;
		}

		public string UploadedFile
		{
			set
			{
				if (InvokeRequired)
				{
					Invoke(new MethodInvoker(delegate()
					{
						fileNameLabel.Text = value;
					}));
					return;
				}
				fileNameLabel.Text = value;
			}
		}

		/// <summary>
		/// A value outside the bar's default 0–100 range makes ProgressBar throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public int DownloadState
		{
			set
			{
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
			continueButton.BackColor = Color.FromArgb(58, 185, 248);
			continueButton.Enabled = true;
		}

        internal void DownloadEnd()
        {
			enableContinueButton();
        }

        protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ViewUpload));
			progressBar = new ProgressBar();
			continueButton = new Button();
			label8 = new Label();
			label13 = new Label();
			fileNameLabel = new Label();
			SuspendLayout();
			progressBar.Location = new Point(12, 100);
			progressBar.Name = "progressBar";
			progressBar.Size = new Size(498, 32);
			progressBar.TabIndex = 0;
			continueButton.BackColor = Color.FromArgb(58, 185, 248);
			continueButton.DialogResult = DialogResult.OK;
			continueButton.FlatAppearance.BorderColor = Color.FromArgb(58, 185, 248);
			continueButton.FlatAppearance.BorderSize = 0;
			continueButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(18, 125, 208);
			continueButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(18, 125, 208);
			continueButton.FlatStyle = FlatStyle.Flat;
			continueButton.Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			continueButton.Location = new Point(12, 140);
			continueButton.Name = "continueButton";
			continueButton.Size = new Size(498, 35);
			continueButton.TabIndex = 5;
			continueButton.Text = "Continue";
			continueButton.UseVisualStyleBackColor = false;
			label8.AutoSize = true;
			label8.Font = new Font("Arial", 12f, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point, 0);
			label8.ForeColor = Color.White;
			label8.Location = new Point(12, 9);
			label8.Name = "label8";
			label8.Size = new Size(132, 19);
			label8.TabIndex = 12;
			label8.Text = "PDF File Upload";
			label13.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			label13.ForeColor = Color.White;
			label13.Location = new Point(13, 40);
			label13.Name = "label13";
			label13.Size = new Size(497, 24);
			label13.TabIndex = 17;
			label13.Text = "Converssion in progress...";
			fileNameLabel.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			fileNameLabel.ForeColor = Color.White;
			fileNameLabel.Location = new Point(13, 64);
			fileNameLabel.Name = "fileNameLabel";
			fileNameLabel.Size = new Size(497, 24);
			fileNameLabel.TabIndex = 18;
			fileNameLabel.TextAlign = ContentAlignment.TopCenter;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			AutoSize = true;
			BackColor = Color.FromArgb(16, 16, 16);
			ClientSize = new Size(522, 187);
			Controls.Add(fileNameLabel);
			Controls.Add(label13);
			Controls.Add(label8);
			Controls.Add(continueButton);
			Controls.Add(progressBar);
			FormBorderStyle = FormBorderStyle.None;
			Icon = (Icon)resources.GetObject("$this.Icon");
			Name = "ViewUpload";
			StartPosition = FormStartPosition.CenterParent;
			Text = "UploadForm";
			ResumeLayout(false);
			PerformLayout();
		}

		private IContainer components;

		private ProgressBar progressBar;

		private Button continueButton;

		private Label label8;

		private Label label13;

		private Label fileNameLabel;
	}
}
