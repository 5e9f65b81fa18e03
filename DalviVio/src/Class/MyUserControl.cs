/*
 * Base for user controls holding a main-view presenter; only the first non-null assignment sticks,
 * and later ones are silently ignored.
 */
using DalviVio.Presentation;
using System.Windows.Forms;

namespace DalviVio.Class
{
    public class MyUserControl : System.Windows.Forms.UserControl
    {
        protected IViewMainPresenter _presenter;
        public IViewMainPresenter Presenter
        {
            get => _presenter;
            set
            {
                if (_presenter == null)
                {
                    _presenter = value;
                }
            }
        }
    }
}
