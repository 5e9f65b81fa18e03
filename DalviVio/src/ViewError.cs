/*
 * Borderless dark dialog that says a mail or serial was not accepted; its one Ok button closes it
 * with DialogResult.Yes, and nothing else is wired to it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DalviVio
{
	public class ViewError : Form
	{
		public ViewError()
		{
			InitializeComponent();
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ViewError));
			textLabel = new Label();
			yesButton = new Button();
			titleLabel = new Label();
			SuspendLayout();
			textLabel.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			textLabel.ForeColor = Color.White;
			textLabel.Location = new Point(13, 39);
			textLabel.Name = "textLabel";
			textLabel.Size = new Size(497, 99);
			textLabel.TabIndex = 10;
			textLabel.Text = "Please double check your information. Keep in mind that both mail and serial are case sensitive. Please copy paste the information from your purchase email.";
			yesButton.BackColor = Color.FromArgb(58, 185, 248);
			yesButton.DialogResult = DialogResult.Yes;
			yesButton.FlatAppearance.BorderColor = Color.FromArgb(58, 185, 248);
			yesButton.FlatAppearance.BorderSize = 0;
			yesButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(18, 125, 208);
			yesButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(18, 125, 208);
			yesButton.FlatStyle = FlatStyle.Flat;
			yesButton.Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			yesButton.Location = new Point(416, 141);
			yesButton.Name = "yesButton";
			yesButton.Size = new Size(94, 35);
			yesButton.TabIndex = 8;
			yesButton.Text = "Ok";
			yesButton.UseVisualStyleBackColor = false;
			titleLabel.AutoSize = true;
			titleLabel.Font = new Font("Arial", 12f, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point, 0);
			titleLabel.ForeColor = Color.White;
			titleLabel.Location = new Point(12, 10);
			titleLabel.Name = "titleLabel";
			titleLabel.Size = new Size(150, 19);
			titleLabel.TabIndex = 9;
			titleLabel.Text = "Invalid information";
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			AutoSize = true;
			BackColor = Color.FromArgb(16, 16, 16);
			ClientSize = new Size(522, 187);
			Controls.Add(textLabel);
			Controls.Add(titleLabel);
			Controls.Add(yesButton);
			FormBorderStyle = FormBorderStyle.None;
			Icon = (Icon)resources.GetObject("$this.Icon");
			Name = "ViewError";
			StartPosition = FormStartPosition.CenterParent;
			Text = "ViewError";
			ResumeLayout(false);
			PerformLayout();
		}

		private IContainer components;

		private Label textLabel;

		private Button yesButton;

		private Label titleLabel;
	}
}
