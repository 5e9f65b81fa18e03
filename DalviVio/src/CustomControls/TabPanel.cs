/*
 * A panel that acts as a clickable tab, showing its content control and shading itself darker
 * while selected or hovered. A click asks the presenter to reset the tabs and then selects this
 * one. ContentPanel must be assigned before SetPresenter, which passes the presenter on to it.
 */
using DalviVio.Class;
using System;
using System.Drawing;
using System.Windows.Forms;
using DalviVio.Presentation;

namespace DalviVio.CustomControls
{
    class TabPanel : Panel
    {
        #region Attributes
        private bool selected = false;
        private MyUserControl contentPanel = null;
        private IViewMainPresenter _presenter;
        #endregion

        #region Properties
        public bool IsSelected       {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                if (value)
                    selectTab();
                else
                    unselect();
            }
        }
        /// <summary>
        /// The Content panel of the tab.
        /// </summary>
        public MyUserControl ContentPanel
        {
            get
            {
                return contentPanel;
            }
            set
            {
                // Only the first non-null assignment sticks; later ones are ignored.
                if(contentPanel == null)
                {
                    contentPanel = value;
                }
            }
        }
        #endregion

        #region Constructor
        public TabPanel()
        {
            MouseEnter += new EventHandler(MouseEntered);
            MouseLeave += new EventHandler(MouseLeft);
            Click += new EventHandler(Clicked);
        }
        #endregion

        /// <summary>
        /// Set Tab Panels ViewMainPresenter
        /// </summary>
        /// <param name="presenter"></param>
        public void SetPresenter(IViewMainPresenter presenter)
        {
            // The presenter is set once, and contentPanel must already exist or this line throws.
            if (_presenter == null)
            {
                _presenter = presenter;
                contentPanel.Presenter = presenter;
            }
        }
        #region Methods

        private void unselect()
        {
            // Unselecting tolerates a missing content panel, but selectTab does not.
            if (contentPanel != null)
            {
                contentPanel.Visible = false;
            }
            BackColor = Color.FromArgb(50, 50, 50);
        }
        void selectTab()
        {
            contentPanel.Visible = true;
            BackColor = Color.FromArgb(30, 30, 30);
        }
        private void Clicked(object sender, EventArgs e)
        {
            // IsSelected is set after ResetTabs, so this tab ends up selected whatever the reset
            // did to it.
            _presenter.ResetTabs();
            IsSelected = true;
            contentPanel.Visible = true;
            BackColor = Color.FromArgb(30, 30, 30);
        }
        private void MouseLeft(object sender, EventArgs e)
        {
            // A selected tab keeps its dark shade when the mouse leaves.
            if (!IsSelected)
            {
                BackColor = Color.FromArgb(50, 50, 50);
            }
        }
        private void MouseEntered(object sender, EventArgs e)
        {
            // Hovering uses the same shade as selection.
            BackColor = Color.FromArgb(30, 30, 30);
        }
        #endregion
    }
}
