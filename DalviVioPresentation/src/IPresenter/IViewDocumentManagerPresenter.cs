/*
 * Lets the document manager view upload PDF files and refresh its file list.
 */
using DalviVio.Presentation.IView;

namespace DalviVio.Presentation.IPresenter
{
    public interface IViewDocumentManagerPresenter : IPresenter<IViewDocumentManager>
    {
        void UploadMultiplePdf(string[] files, string path);
        void Refresh();
    }
}
