/*
 * Pairs each presenter with its view type through IPresenter<TView>, the mirror of
 * IView<TPresenter>. IViewMainPresenter lists what the main window may ask for: server and
 * SimConnect start-up, the document manager, and get/change pairs for each stored setting.
 */
using DalviVio.Core.Model;

namespace DalviVio.Presentation
{
    public interface IPresenter<TView>
    {
        TView View { get; }
    }

    public interface IViewMainPresenter : IPresenter<IViewMain>
    {
        void ResetTabs();
        void ToggleServer();
        void Init();
        void StartSimconnect();
        void ShowDocumentManager();
        int GetPdfQuality();
        void ChangePdfQualitySetting(int quality);
        void SetPlnFileDirectory(string selectedPath);
        string GetPlnFolder();
        void ChangeAutoStart(bool autoStart);
        bool GetAutoStart();
        string GetCommunityFolder();
        void SetCommunityDirectory(string selectedPath);
        /// <summary>
        /// Takes all five P2ATC values in one call.
        /// </summary>
        void ChangeP2AtcSettings(bool enabled, string filePath, bool atc, bool pilot, bool suggested);
        bool GetStartMinimized();
        void ChangeMinimizedStart(bool startMinimized);
        bool GetExitWithMsfs();
        void ChangeExitWithMsfs(bool exitWithMsfs);
    }
}
