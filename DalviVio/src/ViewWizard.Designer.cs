namespace DalviVio
{
    partial class ViewWizard
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewWizard));
            this.label1 = new System.Windows.Forms.Label();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.titleLabel = new System.Windows.Forms.Label();
            this.wizardTextbox = new System.Windows.Forms.TextBox();
            this.yesButton = new System.Windows.Forms.Button();
            this.apiLink = new System.Windows.Forms.LinkLabel();
            this.folderPictureBox = new System.Windows.Forms.PictureBox();
            this.apiClipboard = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.percentLabel = new System.Windows.Forms.Label();
            this.importButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.folderPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.apiClipboard)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 36F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, 0);
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(261, 50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(234, 56);
            this.label1.TabIndex = 1;
            this.label1.Text = "Welcome";
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
            this.descriptionLabel.ForeColor = System.Drawing.Color.White;
            this.descriptionLabel.Location = new System.Drawing.Point(27, 178);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(554, 108);
            this.descriptionLabel.TabIndex = 2;
            this.descriptionLabel.Text = resources.GetString("descriptionLabel.Text");
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, 0);
            this.titleLabel.ForeColor = System.Drawing.Color.White;
            this.titleLabel.Location = new System.Drawing.Point(8, 145);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(84, 22);
            this.titleLabel.TabIndex = 3;
            this.titleLabel.Text = "Bing API";
            // 
            // wizardTextbox
            // 
            this.wizardTextbox.Location = new System.Drawing.Point(31, 290);
            this.wizardTextbox.Name = "wizardTextbox";
            this.wizardTextbox.Size = new System.Drawing.Size(528, 20);
            this.wizardTextbox.TabIndex = 4;
            // 
            // yesButton
            // 
            this.yesButton.BackColor = System.Drawing.Color.FromArgb(58, 185, 248);
            this.yesButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(58, 185, 248);
            this.yesButton.FlatAppearance.BorderSize = 0;
            this.yesButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(18, 125, 208);
            this.yesButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(18, 125, 208);
            this.yesButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.yesButton.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.yesButton.Location = new System.Drawing.Point(492, 356);
            this.yesButton.Name = "yesButton";
            this.yesButton.Size = new System.Drawing.Size(94, 35);
            this.yesButton.TabIndex = 6;
            this.yesButton.Text = "Next!";
            this.yesButton.UseVisualStyleBackColor = false;
            this.yesButton.Click += new System.EventHandler(this.yesButton_Click);
            // 
            // apiLink
            // 
            this.apiLink.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.apiLink.LinkColor = System.Drawing.Color.FromArgb(0, 100, 200);
            this.apiLink.Location = new System.Drawing.Point(27, 336);
            this.apiLink.Name = "apiLink";
            this.apiLink.Size = new System.Drawing.Size(137, 26);
            this.apiLink.TabIndex = 18;
            this.apiLink.TabStop = true;
            this.apiLink.Text = "API Key Tutorial";
            this.apiLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.apiLink.VisitedLinkColor = System.Drawing.Color.FromArgb(0, 100, 200);
            this.apiLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.apiLink_LinkClicked);
            // 
            // folderPictureBox
            // 
            this.folderPictureBox.Image = global::DalviVio.Properties.Resources.folder1;
            this.folderPictureBox.Location = new System.Drawing.Point(565, 290);
            this.folderPictureBox.Name = "folderPictureBox";
            this.folderPictureBox.Size = new System.Drawing.Size(21, 20);
            this.folderPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.folderPictureBox.TabIndex = 19;
            this.folderPictureBox.TabStop = false;
            this.folderPictureBox.Visible = false;
            this.folderPictureBox.Click += new System.EventHandler(this.folderPictureBox_Click);
            // 
            // apiClipboard
            // 
            this.apiClipboard.Image = global::DalviVio.Properties.Resources.clipboard;
            this.apiClipboard.Location = new System.Drawing.Point(565, 290);
            this.apiClipboard.Name = "apiClipboard";
            this.apiClipboard.Size = new System.Drawing.Size(21, 20);
            this.apiClipboard.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.apiClipboard.TabIndex = 5;
            this.apiClipboard.TabStop = false;
            this.apiClipboard.Click += new System.EventHandler(this.apiClipboard_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::DalviVio.Properties.Resources.logo_white_big;
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(143, 94);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(31, 290);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(555, 23);
            this.progressBar1.TabIndex = 20;
            this.progressBar1.Visible = false;
            // 
            // percentLabel
            // 
            this.percentLabel.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.percentLabel.ForeColor = System.Drawing.Color.White;
            this.percentLabel.Location = new System.Drawing.Point(31, 316);
            this.percentLabel.Name = "percentLabel";
            this.percentLabel.Size = new System.Drawing.Size(555, 23);
            this.percentLabel.TabIndex = 21;
            this.percentLabel.Text = "0%";
            this.percentLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.percentLabel.Visible = false;
            // 
            // importButton
            // 
            this.importButton.BackColor = System.Drawing.Color.FromArgb(58, 185, 248);
            this.importButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(58, 185, 248);
            this.importButton.FlatAppearance.BorderSize = 0;
            this.importButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(18, 125, 208);
            this.importButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(18, 125, 208);
            this.importButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.importButton.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.importButton.Location = new System.Drawing.Point(392, 356);
            this.importButton.Name = "importButton";
            this.importButton.Size = new System.Drawing.Size(94, 35);
            this.importButton.TabIndex = 22;
            this.importButton.Text = "Import";
            this.importButton.UseVisualStyleBackColor = false;
            this.importButton.Visible = false;
            this.importButton.Click += new System.EventHandler(this.importButton_Click);
            // 
            // ViewWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.FromArgb(16, 16, 16);
            this.ClientSize = new System.Drawing.Size(610, 403);
            this.Controls.Add(this.importButton);
            this.Controls.Add(this.percentLabel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.folderPictureBox);
            this.Controls.Add(this.apiLink);
            this.Controls.Add(this.yesButton);
            this.Controls.Add(this.apiClipboard);
            this.Controls.Add(this.wizardTextbox);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "ViewWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ViewWizard";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ViewWizard_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.folderPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.apiClipboard)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.TextBox wizardTextbox;
        private System.Windows.Forms.PictureBox apiClipboard;
        private System.Windows.Forms.Button yesButton;
        private System.Windows.Forms.LinkLabel apiLink;
        private System.Windows.Forms.PictureBox folderPictureBox;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label percentLabel;
        private System.Windows.Forms.Button importButton;
    }
}
