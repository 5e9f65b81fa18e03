/*
 * Commands the document manager presenter sends to its window.
 */
using DalviVio.Presentation.IPresenter;

namespace DalviVio.Presentation.IView
{
    public interface IViewDocumentManager : IView<IViewDocumentManagerPresenter>
    {
        void Show();
        void RefreshFiles();
    }
}
