using System.Threading;
using System.Windows.Forms;

namespace DalviVio.Class
{
    /// <summary>
    /// Reads the clipboard's text from any thread: WinForms only reaches the clipboard from an
    /// STA thread, so the read runs on one.
    /// </summary>
    public class ClipboardAsync
    {
        public string ClipboardContent { get; private set; } = "";

        public void GetText()
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    ClipboardContent = Clipboard.GetText();
                }
                catch
                {
                    ClipboardContent = "";
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }
}
