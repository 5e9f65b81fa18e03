/*
 * Builds a borderless dark dialog in code, with a title, a body text and two flat buttons. Each
 * button's DialogResult closes the form with Yes or No when it is shown modally, and ShowDialog
 * returns that answer to the caller. The static TitleLabel and FlatButton helpers are internal so
 * that the document manager and the main window reuse the same font, colours and hover look.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DalviVio
{
    /// <summary>
    /// Modal message box in the program's look: the yes button answers DialogResult.Yes, the
    /// second button (DialogResult.No) is shown only when asked.
    /// </summary>
    public class ViewDialogue : Form
    {
        public ViewDialogue(string title, string text, string yesText, bool showNo, string noText)
        {
            Label titleLabel = TitleLabel(title);
            Label textLabel = new Label
            {
                Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0),
                ForeColor = Color.White,
                Location = new Point(13, 39),
                Size = new Size(497, 99),
                Text = text
            };
            // The yes button sits at the right edge (416 + 94 = 510, leaving 12 px inside the
            // 522-wide client area), and the no button sits 100 px to its left.
            Button yesButton = FlatButton(yesText, new Point(416, 141), Color.FromArgb(58, 185, 248));
            yesButton.DialogResult = DialogResult.Yes;
            Button noButton = FlatButton(noText, new Point(316, 141), Color.Silver);
            noButton.DialogResult = DialogResult.No;
            // The no button is hidden rather than left out, so the layout never moves. With showNo
            // false, the only button the user can press answers Yes.
            noButton.Visible = showNo;

            // AcceptButton makes the Enter key press the yes button, so Enter also returns
            // DialogResult.Yes.
            AcceptButton = yesButton;
            BackColor = Color.FromArgb(16, 16, 16);
            ClientSize = new Size(522, 187);
            Controls.AddRange(new Control[] { titleLabel, textLabel, yesButton, noButton });
            // With no border there is no title bar or close box, so the buttons are how the user
            // answers. Text still names the window where Windows lists it.
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Text = title;
        }

        /// <summary>
        /// The underlined title at the top left of the program's dialogues.
        /// </summary>
        internal static Label TitleLabel(string text)
        {
            return new Label
            {
                AutoSize = true,
                Font = new Font("Arial", 12f, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point, 0),
                ForeColor = Color.White,
                Location = new Point(12, 10),
                Text = text
            };
        }

        /// <summary>
        /// Makes a 94x35 flat button in the given colour with no border. Hover and press show the
        /// same darker blue whatever the base colour is. Callers that need another size set Size
        /// afterwards, as the document manager and the main window do.
        /// </summary>
        internal static Button FlatButton(string text, Point location, Color color)
        {
            Button button = new Button
            {
                BackColor = color,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0),
                Location = location,
                Size = new Size(94, 35),
                Text = text,
                UseVisualStyleBackColor = false
            };
            button.FlatAppearance.BorderSize = 0;
            button.FlatAppearance.MouseDownBackColor = Color.FromArgb(18, 125, 208);
            button.FlatAppearance.MouseOverBackColor = Color.FromArgb(18, 125, 208);
            return button;
        }
    }
}
