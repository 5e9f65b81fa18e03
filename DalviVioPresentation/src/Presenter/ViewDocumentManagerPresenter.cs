/*
 * Connects a document manager view to the application controller: refresh goes back to the view,
 * and uploads go to the controller.
 */
using DalviVio.Presentation.IPresenter;
using DalviVio.Presentation.IView;

namespace DalviVio.Presentation.Presenter
{
    public class ViewDocumentManagerPresenter : IViewDocumentManagerPresenter
    {
        #region Private variables
        private readonly IViewDocumentManager _view;
        private readonly IApplicationController _appController;

        #endregion

        #region Constructor

        public ViewDocumentManagerPresenter(IViewDocumentManager view, IApplicationController appController)
        {
            _view = view;
            _appController = appController;

            // Gives the view its Presenter back-reference so view actions can reach this class;
            // view must be non-null here.
            _view.Presenter = this;
        }

        #endregion


        public IViewDocumentManager View => _view;

        public void Refresh()
        {
            _view.RefreshFiles();
        }

        public void UploadMultiplePdf(string[] files, string path)
        {
            _appController.UploadMultiplePdf(files, path);
        }
    }
}
