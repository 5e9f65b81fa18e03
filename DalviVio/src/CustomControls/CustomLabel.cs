/*
 * Draws its text in a settable color while disabled, as it is from construction, and paints as a
 * normal Label once enabled; ChangeColor stores the color and repaints.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DalviVio.CustomControls
{
    public class CustomLabel : Label
    {
        private Color color { get; set; } = Color.White;

        public CustomLabel()
        {
            this.Enabled = false;
            this.SetStyle(ControlStyles.UserPaint, true);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!this.Enabled)
            {
                using (SolidBrush brush = new SolidBrush(this.color))
                {
                    e.Graphics.DrawString(this.Text, this.Font, brush, 0, 0);
                }
            }
            else
            {
                base.OnPaint(e);
            }
        }
        public void ChangeColor(Color c)
        {
            this.color = c;
            // Invalidate queues a repaint so OnPaint uses the new color.
            this.Invalidate();
        }
    }
}
